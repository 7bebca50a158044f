/*
 * Keeps search rows (article node id, product part, category and a text, numeric or id value) in a
 * DataTable, with a per-language id, and answers queries over them. Rows enter through Add and
 * AddRange, which record each cell array in a side Hashtable; Remove and Contains then find rows
 * by comparing cell contents through FindKey. The query methods build DataTable filter
 * expressions, either from a part, category and typed value or from an IN list of article ids.
 * They copy matching rows into new tables, typed entry lists or distinct id lists, and report the
 * outcome as a QueryResult rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using SearchTableWorksEnums;
using Dial.Data.OleDatabases;
using System.Data.OleDb;

namespace SearchTableWorks
{
    /// <summary>
    /// A DataTable whose equality is decided by its language id and the cell contents of its rows,
    /// not by the row objects.
    /// </summary>
    public class SearchDataTable : DataTable, IEquatable<SearchDataTable>
    {
        /// <summary>
        /// Fixed at construction and copied into every SearchTableEntry built by
        /// GetSearchTableEntries.
        /// </summary>
        private readonly int m_LanguageId;
        /// <summary>
        /// Maps each added cell array to itself; the key is the array instance, so lookups by
        /// content go through the linear scan in FindKey.
        /// </summary>
        private readonly Hashtable m_Hashes;


        public int LanguageId
        {
            get { return m_LanguageId; }
        }



        public SearchDataTable( int languageId )
        {
            m_LanguageId = languageId;
            // Starts with no columns; callers must add the columns before Add, or use the copying
            // constructor.
            m_Hashes = new Hashtable( );
        }


        /// <summary>
        /// Copies only column names and types from the source, then adds each source row through
        /// Add, so the side Hashtable is filled as well.
        /// </summary>
        public SearchDataTable( int languageId, DataTable table ) :
            this ( languageId )
        {
            CopyColumns( table, this );
            foreach ( DataRow row in table.Rows )
                Add( row );
        }


        /// <summary>
        /// Only names and data types are copied; keys, constraints and expressions of the source
        /// columns are not carried over.
        /// </summary>
        private static void CopyColumns( DataTable source, DataTable target )
        {
            foreach ( DataColumn column in source.Columns )
                target.Columns.Add( column.ColumnName, column.DataType );
        }


        public bool Add( DataRow row )
        {
            // ItemArray yields an array of the row's current cell values, so the stored key holds
            // values, not a reference to the source row.
            return Add( row.ItemArray );
        }


        /// <summary>
        /// Returns false for null cells or when any exception occurs, for example when Rows.Add
        /// rejects the cell count or a cell type; the exception is swallowed.
        /// </summary>
        public bool Add( object[ ] cells )
        {
            try
            {
                if ( cells != null )
                {
                    // Entered before Rows.Add, so the Hashtable entry exists even when Rows.Add
                    // then throws.
                    m_Hashes.Add( cells, cells );
                    Rows.Add( cells );
                    return true;
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Keeps adding after a failure, and returns true only when every row was added; an empty
        /// sequence gives 0 == 0 and so true.
        /// </summary>
        public bool AddRange( IEnumerable<DataRow> rows )
        {
            int total = 0;
            int success = 0;

            foreach ( DataRow row in rows )
            {
                total++;
                if ( Add( row.ItemArray ) )
                    success++;
            }

            if ( success == total ) return true;
            return false;
        }


        /// <summary>
        /// Same all-or-false rule as the row overload: three arrays with one null add two and
        /// return false.
        /// </summary>
        public bool AddRange( IEnumerable<object[ ]> itemArrays )
        {
            int total = 0;
            int success = 0;

            foreach ( object[ ] cells in itemArrays )
            {
                total++;
                if ( Add( cells ) )
                    success++;
            }

            if ( success == total ) return true;
            return false;
        }


        /// <summary>
        /// Adds each row of another table by value; the source table is left unchanged.
        /// </summary>
        public bool AddRange( DataTable table )
        {
            int total = 0;
            int success = 0;

            foreach ( DataRow row in table.Rows )
            {
                total++;
                if ( Add( row.ItemArray ) )
                    success++;
            }

            if ( success == total ) return true;
            return false;
        }


        /// <summary>
        /// Declared with new, so a call made through a DataTable-typed reference reaches only
        /// base.Clear and leaves m_Hashes filled.
        /// </summary>
        public new void Clear( )
        {
            base.Clear( );
            m_Hashes.Clear( );
        }


        /// <summary>
        /// Content lookup decides the result; when a matching key exists, the given row object
        /// itself is removed from Rows and the matching key from the Hashtable.
        /// </summary>
        public bool Remove( DataRow row )
        {
            object key = FindKey( row.ItemArray );
            if ( key != null )
            {
                Rows.Remove( row );
                m_Hashes.Remove( key );
                return true;
            }
            return false;
        }


        public bool Contains( DataRow row )
        {
            return FindKey( row.ItemArray ) != null;
        }


        /// <summary>
        /// Returns the first stored array with the same length whose cells are equal by
        /// object.Equals; boxed values compare by value, so a stored {5, "lamp"} matches new cells
        /// {5, "lamp"}. Cost grows with the number of stored rows.
        /// </summary>
        private object FindKey( object[ ] cells )
        {
            foreach ( object[ ] key in m_Hashes.Keys )
            {
                if ( key.Length != cells.Length ) continue;
                int i = 0;
                while ( i < key.Length && object.Equals( key[ i ], cells[ i ] ) ) i++;
                if ( i == key.Length ) return key;
            }
            return null;
        }


        #region IEquatable<SearchDataTable> Members

        /// <summary>
        /// Only this table's rows are checked against other, so other may hold extra rows and still
        /// compare equal; other must not be null because its field is read directly.
        /// </summary>
        public bool Equals( SearchDataTable other )
        {
            if ( m_LanguageId != other.m_LanguageId )
                return false;

            foreach ( DataRow row in Rows )
            {
                if ( other.Contains( row ) == false )
                    return false;
            }
            return true;
        }

        #endregion


        #region Selection

        /// <summary>
        /// Result table gets a copy of this table's column names and types, then copies of the
        /// matching rows sorted by the value column chosen in CreateSearchSortString; Succeeded is
        /// returned whenever no exception escapes.
        /// </summary>
        public QueryResult Select( ProductParts part, SearchCategories cat, object value, out DataTable table )
        {
            QueryResult result = QueryResult.Undefined;
            table = new DataTable( );
            CopyColumns( this, table );

            string searchString;
            string sortString;
            CreateSearchSortString( part, cat, value, out searchString, out sortString );

            DataRow [] rows = Select( searchString, sortString );
            foreach ( DataRow row in rows )
                table.Rows.Add( row.ItemArray );
            result = QueryResult.Succeeded;
            return result;
        }

        /// <summary>
        /// With no value the filter covers only part and category, and the sort string stays empty,
        /// so DataTable.Select returns rows in its default order.
        /// </summary>
        public QueryResult Select( ProductParts part, SearchCategories cat, out DataTable table )
        {
            return Select( part, cat, null, out table );
        }


        /// <summary>
        /// Unknown column names are ignored; an empty table gives InnerSort(0, -1), which does
        /// nothing.
        /// </summary>
        public void Sort( string column )
        {
            if ( Columns.Contains( column ) )
                InnerSort( 0, Rows.Count - 1, column );
        }

        /// <summary>
        /// Recursive quicksort over row positions: Divide places the pivot at its final index, then
        /// each side is sorted on its own.
        /// </summary>
        private void InnerSort( int left, int right, string column )
        {
            if ( left < right )
            {
                int count = Divide( left, right, column );
                InnerSort( left, count - 1, column );
                InnerSort( count + 1, right, column );
            }
        }

        /// <summary>
        /// Uses the last row as pivot and compares values as text with String.Compare, so numbers
        /// sort by their digits (10 before 9). For values b, a, c the pivot c stays at index 2; the
        /// next call on b, a swaps them, giving a, b, c.
        /// </summary>
        private int Divide( int left, int right, string column )
        {
            int i = left;
            int j = right - 1;
            int pivot = right;
            string pivotString = Rows[ pivot ][ column ].ToString( );

            while ( i < j )
            {
                while ( String.Compare( Rows[ i ][ column ].ToString( ), pivotString ) <= 0 && i < right ) i++;
                while ( String.Compare( Rows[ j ][ column ].ToString( ), pivotString ) >= 0 && j > left ) j--;
                if ( i < j )
                    Swap( i, j );
            }
            // After the scans, i is the first position whose value may exceed the pivot; swapping
            // there puts the pivot between the smaller and the larger part.
            if ( String.Compare( Rows[ i ][ column ].ToString( ), pivotString ) > 0 )
                Swap( i, pivot );
            return i;
        }

        /// <summary>
        /// Swaps cell contents, not row objects, through a detached row from NewRow; DataRow
        /// references held elsewhere then show the other row's values.
        /// </summary>
        private void Swap( int i, int j )
        {
            DataRow tmpRow = NewRow( );
            tmpRow.ItemArray = Rows[ i ].ItemArray;
            Rows[ i ].ItemArray = Rows[ j ].ItemArray;
            Rows[ j ].ItemArray = tmpRow.ItemArray;
        }

        #endregion


        /// <summary>
        /// Builds a DataTable filter on the ProductPart and Category columns using the enum names,
        /// plus a condition chosen by the runtime type of value. For ProductParts.ARTICLE,
        /// SearchCategories.NAME and "it's" the filter is ProductPart = 'ARTICLE' AND Category =
        /// 'NAME' AND Value = 'it''s', sorted by "Value ASC".
        /// </summary>
        private static void CreateSearchSortString( ProductParts part, SearchCategories cat, object value, out string searchString, out string sortString )
        {
            sortString = "";
            StringBuilder builder = new StringBuilder( );
            builder.Append( "ProductPart = '" );
            builder.Append( part );
            builder.Append( "' " );
            builder.Append( "AND " );
            builder.Append( "Category = '" );
            builder.Append( cat );
            builder.Append( "' " );
            if ( value != null )
                builder.Append( "AND " );

            // A null value selects the empty-string case, which matches no label, so no value
            // condition and no sort are added.
            switch ( value == null ? "" : value.GetType( ).ToString( ) )
            {
                case "System.Double":
                    builder.Append( "NumericValue = " );
                    // Invariant culture keeps the decimal point a period, as the filter syntax
                    // needs, whatever the current culture is.
                    builder.Append( ( ( double ) value ).ToString( CultureInfo.InvariantCulture ) );
                    sortString = "NumericValue ASC";
                    break;
                case "System.String":
                    builder.Append( "Value = '" );
                    // Single quotes are doubled so the text stays one string literal inside the
                    // filter expression.
                    builder.Append( value.ToString( ).Replace( "'", "''" ) );
                    builder.Append( "'" );
                    sortString = "Value ASC";
                    break;
                case "System.Int32":
                    builder.Append( "Id = " );
                    builder.Append( value );
                    sortString = "Id ASC";
                    break;
            }
            searchString = builder.ToString( );
        }

        /// <summary>
        /// A null value ignores part and category and returns every distinct article id in the
        /// table. Otherwise ids come in the sorted order of the matching rows, each listed once.
        /// </summary>
        public QueryResult GetArticleNodeIdList( ProductParts part, SearchCategories cat, object value, out List<int> articleIds )
        {
            if ( value == null )
                return GetArticleNodeIdList( out articleIds );

            articleIds = new List<int>( );
            try
            {
                string searchString;
                string sortString;
                CreateSearchSortString( part, cat, value, out searchString, out sortString );

                DataRow [] rows = Select( searchString, sortString );
                foreach ( DataRow row in rows )
                {
                    // The cast needs ArticleNodeId to hold boxed Int32 values; anything else
                    // throws, and Failure is returned with the ids gathered so far left in the
                    // list.
                    int id = ( int ) row[ "ArticleNodeId" ];
                    if ( articleIds.Contains( id ) == false )
                        articleIds.Add( id );
                }
                return QueryResult.Succeeded;
            }
            catch
            {
                return QueryResult.Failure;
            }
        }

        /// <summary>
        /// Visits rows in table order and keeps each id's first appearance; List.Contains makes
        /// this a linear check per row.
        /// </summary>
        public QueryResult GetArticleNodeIdList( out List<int> articleIds )
        {
            articleIds = new List<int>( );
            try
            {
                foreach ( DataRow row in Rows )
                {
                    int id = ( int ) row[ "ArticleNodeId" ];
                    if ( articleIds.Contains( id ) == false )
                        articleIds.Add( id );
                }
                return QueryResult.Succeeded;
            }
            catch
            {
                return QueryResult.Failure;
            }
        }


        /// <summary>
        /// Returns one SearchTableEntry per matching row. A row with an unknown part or category
        /// text stops the loop with Failure, leaving the entries built so far in the list.
        /// </summary>
        public QueryResult GetSearchTableEntries( IList<int> articleIds, out List<SearchTableEntry> entries )
        {
            QueryResult result = QueryResult.Undefined;
            entries = null;

            try
            {
                #region Build WHERE Statement
                // For ids 3 and 7 the loop yields ArticleNodeId IN ( 3, 7 ); an empty list leaves
                // the parenthesis unclosed, Select throws and Failure is returned with entries
                // still null.
                StringBuilder builder = new StringBuilder( "ArticleNodeId IN ( " );
                int count = articleIds.Count;
                for ( int i = 0 ; i < count ; i++ )
                {
                    builder.Append( articleIds[ i ] );
                    if ( i < count - 1 )
                        builder.Append( ", " );
                    else builder.Append( " )" );
                }
                #endregion

                DataRow [] rows = Select( builder.ToString( ) );
                entries = new List<SearchTableEntry>( rows.Length );

                foreach ( DataRow row in rows )
                {
                    int artID = ( int ) row[ "ArticleNodeId" ];
                    ProductParts part;
                    SearchCategories cat;

                    if ( GetPartCategoryFromRow( row, out part, out cat ) == false )
                        return QueryResult.Failure;

                    int id = ( int ) row[ "ParentId" ];
                    object value;

                    // Value precedence is non-empty Value text, then NumericValue unless it is
                    // DBNull, then Id, so the entry's value is a string, double or int to match
                    // the three filter cases.
                    if ( String.IsNullOrEmpty( row[ "Value" ].ToString( ) ) == false )
                        value = row[ "Value" ].ToString( );
                    else if ( row[ "NumericValue" ] != null && row[ "NumericValue" ] != DBNull.Value )
                        value = ( double ) row[ "NumericValue" ];
                    else
                        value = ( int ) row[ "Id" ];

                    entries.Add( new SearchTableEntry( artID, m_LanguageId, part, cat, value, id ) );
                }
                result = QueryResult.Succeeded;
            }
            catch
            {
                result = QueryResult.Failure;
            }

            return result;
        }

        /// <summary>
        /// Same id filter as the entry overload, but returns the rows copied into Clone(), which
        /// has this table's schema and no rows.
        /// </summary>
        public QueryResult GetSearchTableEntries( IList<int> articleIds, out DataTable table )
        {
            QueryResult result = QueryResult.Undefined;
            table = null;
            try
            {
                #region Build WHERE Statement
                StringBuilder builder = new StringBuilder( "ArticleNodeId IN ( " );
                int count = articleIds.Count;
                for ( int i = 0 ; i < count ; i++ )
                {
                    builder.Append( articleIds[ i ] );
                    if ( i < count - 1 )
                        builder.Append( ", " );
                    else builder.Append( " )" );
                }
                #endregion

                DataRow [] rows = Select( builder.ToString( ) );
                table = Clone( );
                foreach ( DataRow row in rows )
                    table.Rows.Add( row.ItemArray );
                result = QueryResult.Succeeded;
            }
            catch
            {
                result = QueryResult.Failure;
            }
            return result;
        }


        /// <summary>
        /// Maps the stored part and category texts, compared in lower case, to enum values. Returns
        /// false when either text is unknown, leaving that enum at NONE.
        /// </summary>
        private static bool GetPartCategoryFromRow( DataRow row, out ProductParts part, out SearchCategories cat )
        {
            bool worked = false;

            part = ProductParts.NONE;
            cat = SearchCategories.NONE;

            try
            {
                string partString = row[ "ProductPart" ].ToString( ).ToLower( );
                // Set once the part text is read; later only an unknown text clears it.
                worked = true;

                switch ( partString )
                {
                    case "article": part = ProductParts.ARTICLE;
                        break;
                    case "luminairecase": part = ProductParts.LUMINAIRECASE;
                        break;
                    case "leo": part = ProductParts.LEO;
                        break;
                    case "equipment": part = ProductParts.EQUIPMENT;
                        break;
                    case "lamp": part = ProductParts.LAMP;
                        break;
                    case "group1": part = ProductParts.GROUP1;
                        break;
                    case "group2": part = ProductParts.GROUP2;
                        break;
                    case "group3": part = ProductParts.GROUP3;
                        break;
                    case "group4": part = ProductParts.GROUP4;
                        break;
                    case "group5": part = ProductParts.GROUP5;
                        break;
                    case "group6": part = ProductParts.GROUP6;
                        break;
                    case "group7": part = ProductParts.GROUP7;
                        break;
                    case "group8": part = ProductParts.GROUP8;
                        break;
                    case "group9": part = ProductParts.GROUP9;
                        break;
                    case "group10": part = ProductParts.GROUP10;
                        break;
                    case "none": part = ProductParts.NONE;
                        break;

                    default:
                        part = ProductParts.NONE;
                        worked = false;
                        break;
                }

                string catString = row[ "Category" ].ToString( ).ToLower( );

                switch ( catString )
                {
                    case "id": cat = SearchCategories.ID;
                        break;
                    case "name": cat = SearchCategories.NAME;
                        break;
                    case "number": cat = SearchCategories.NUMBER;
                        break;
                    case "picture": cat = SearchCategories.PICTURE;
                        break;
                    case "descriptiontext": cat = SearchCategories.DESCRIPTIONTEXT;
                        break;
                    case "tendertext": cat = SearchCategories.TENDERTEXT;
                        break;
                    case "flux": cat = SearchCategories.FLUX;
                        break;
                    case "power": cat = SearchCategories.POWER;
                        break;
                    case "nrlamps": cat = SearchCategories.NRLAMPS;
                        break;
                    case "dcmountingplace": cat = SearchCategories.DCMOUNTINGPLACE;
                        break;
                    // Some stored texts differ from the enum names: dcmountingtype maps to
                    // DCMOUNTINGTYP, color to COLORTEMPERATURE and colorindex to
                    // COLORRENDERINGINDEX.
                    case "dcmountingtype": cat = SearchCategories.DCMOUNTINGTYP;
                        break;
                    case "dcadjustability": cat = SearchCategories.DCADJUSTABILITY;
                        break;
                    case "dcdesign": cat = SearchCategories.DCDESIGN;
                        break;
                    case "dcprotection": cat = SearchCategories.DCPROTECTION;
                        break;
                    case "dcmaxdimension": cat = SearchCategories.DCMAXDIMENSION;
                        break;
                    case "dclamptype": cat = SearchCategories.DCLAMPTYPE;
                        break;
                    case "dccontrolable": cat = SearchCategories.DCCONTROLABLE;
                        break;
                    case "ilcos": cat = SearchCategories.ILCOS;
                        break;
                    case "socket": cat = SearchCategories.SOCKET;
                        break;
                    case "color" : cat = SearchCategories.COLORTEMPERATURE;
                        break;
                    case "colorindex" : cat = SearchCategories.COLORRENDERINGINDEX;
                        break;
                    case "none": cat = SearchCategories.NONE;
                        break;

                    default:
                        cat = SearchCategories.NONE;
                        worked = false;
                        break;
                }
            }
            catch { }

            return worked;
        }


        /// <summary>
        /// Pivots the entries into one row per article id, with one column per stored part_category
        /// text pair, such as ARTICLE_NAME. A null list means every distinct article id in the
        /// table; an empty list returns Succeeded with table still null.
        /// </summary>
        public QueryResult GetArticleInfoTable( List<int> articleIds, out DataTable table )
        {
            QueryResult result = QueryResult.Undefined;
            table = null;

            List<int> ids;
            if ( articleIds != null )
            {
                ids = articleIds;
                result = QueryResult.Succeeded;
            }
            else result = GetArticleNodeIdList( out ids );

            if ( result == QueryResult.Succeeded )
            {
                foreach ( int id in ids )
                {
                    // Runs one filter query per id, so the cost grows with the number of ids times
                    // the table size.
                    DataRow [ ] rows = Select( "ArticleNodeId = " + id );
                    if ( table == null )
                    {
                        table = new DataTable( );
                        // Columns added with a name only are string columns, so numeric and id
                        // values are stored as text; rows added earlier hold DBNull in columns
                        // created later.
                        table.Columns.Add( "ArticleNodeId" );
                    }
                    DataRow row = table.NewRow( );
                    foreach ( DataRow entryRow in rows )
                    {
                        // Set inside the loop, so an id with no matching rows still adds a row,
                        // but its ArticleNodeId stays DBNull.
                        row[ "ArticleNodeId" ] = entryRow[ "ArticleNodeId" ];
                        StringBuilder builder = new StringBuilder( entryRow[ "ProductPart" ].ToString( ) );
                        builder.Append( "_" );
                        builder.Append( entryRow[ "Category" ].ToString( ) );
                        // The column name is the stored part and category texts joined by an
                        // underscore; a second entry with the same pair for one article overwrites
                        // the first.
                        if ( table.Columns.Contains( builder.ToString( ) ) == false )
                            table.Columns.Add( builder.ToString( ) );

                        // Same precedence as GetSearchTableEntries: non-empty Value text, then
                        // NumericValue unless DBNull, then Id.
                        if ( entryRow[ "Value" ] != null && entryRow[ "Value" ].ToString( ) != "" )
                            row[ builder.ToString( ) ] = entryRow[ "Value" ];
                        else if ( entryRow[ "NumericValue" ] != null && entryRow[ "NumericValue" ] != DBNull.Value )
                            row[ builder.ToString( ) ] = entryRow[ "NumericValue" ];
                        else
                            row[ builder.ToString( ) ] = entryRow[ "Id" ];
                    }
                    table.Rows.Add( row );
                }
                result = QueryResult.Succeeded;
            }
            return result;
        }
    }
}
