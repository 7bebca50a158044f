/*
 * Represents one search-table record: article node id, language, product part, a category given as
 * an enum or as free text, a parent id, and a value held in a string, double or int slot. The many
 * constructors chain into the two four-argument ones, then fill the value slots and ParentId.
 * Value reads the first filled slot in string, double, int order and writes by runtime type.
 * ToDBInsertString, ToParamCollection and ToString emit the same eight fields in one order, using
 * CategoryString when it is non-empty and Category otherwise.
 */
using System;
using SearchTableWorksEnums;
using Dial.Data.OleDatabases;
using System.Data.OleDb;
using System.Text;

namespace SearchTableWorks
{
    public class SearchTableEntry : IEquatable<SearchTableEntry>
    {
        #region MEMBER

        /// <summary>
        /// Set only by the two four-argument constructors; the parameterless constructor passes -1.
        /// </summary>
        private readonly int m_ArticleNodeId;
        /// <summary>
        /// More than one slot can be filled, since nothing clears the others; Value and
        /// IsNullOrEmpty give a non-empty m_Value precedence over m_NumericValue, then m_IdValue.
        /// </summary>
        private int? m_IdValue;
        private double? m_NumericValue;
        private string m_Value;

        #endregion


        #region CONSTRUCTOR

        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, string value, double? numValue, int? idValue ) :
            this( id, langId, part, cat )
        {
            m_Value = value;
            m_NumericValue = numValue;
            m_IdValue = idValue;
        }

        /// <summary>
        /// The value and parentId chain runs first and sets both nullable slots to null, then this
        /// body overwrites them with numValue and idValue.
        /// </summary>
        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, string value, double? numValue, int? idValue, int parentId ) :
            this( id, langId, part, cat, value, parentId )
        {
            m_NumericValue = numValue;
            m_IdValue = idValue;
        }

        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, string value, int parentId ) :
            this( id, langId, part, cat, value, null, null )
        {
            ParentId = parentId;
        }

        /// <summary>
        /// dxID goes into the int slot and artObjId becomes ParentId.
        /// </summary>
        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, string value, int dxID, int artObjId ) :
            this( id, langId, part, cat, value, null, dxID, artObjId )
        { }

        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, double? value, int parentId ) :
            this( id, langId, part, cat, null, value, null )
        {
            ParentId = parentId;
        }

        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, int? value, int parentId ) :
            this( id, langId, part, cat, null, null, value )
        {
            ParentId = parentId;
        }

        /// <summary>
        /// The Value setter stores the object by its runtime type; null leaves every slot empty,
        /// and any type other than string, double or int throws NotSupportedException.
        /// </summary>
        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat, object value, int parentId ) :
            this( id, langId, part, cat )
        {
            ParentId = parentId;
            Value = value;
        }

        public SearchTableEntry( int id, int langId, ProductParts part, string catString, object value, int parentId ) :
            this( id, langId, part, catString )
        {
            ParentId = parentId;
            Value = value;
        }

        public SearchTableEntry( int id, int langId, ProductParts part, SearchCategories cat )
        {
            m_ArticleNodeId = id;
            LangId = langId;
            Part = part;
            Category = cat;
        }

        /// <summary>
        /// Category keeps its default enum value here; the output methods fall back to it only when
        /// catString is null or empty.
        /// </summary>
        public SearchTableEntry( int id, int langId, ProductParts part, string catString )
        {
            m_ArticleNodeId = id;
            LangId = langId;
            Part = part;
            CategoryString = catString;
        }

        public SearchTableEntry( ) :
            this( -1, -1, ProductParts.NONE, SearchCategories.NONE, null, null, null )
        { }

        #endregion


        #region PROPERTIES

        public SearchCategories Category { get; set; }

        public string CategoryString { get; set; }

        public bool IsNullOrEmpty
        {
            get { return m_IdValue == null && m_NumericValue == null && String.IsNullOrEmpty( m_Value ); }
        }

        public ProductParts Part { get; set; }

        public object Value
        {
            // An empty string counts as unset, so Value falls through to the double and then the
            // int; with all slots unset it returns null.
            get { return String.IsNullOrEmpty( m_Value ) == false ? ( object ) m_Value : m_NumericValue != null ? ( object ) m_NumericValue : ( object ) m_IdValue; }
            set
            {
                // Fills one slot without clearing the others, so a string set after a double hides
                // the double.
                if ( value != null )
                {
                    Type type = value.GetType( );

                    if ( type == typeof( int ) )
                    {
                        m_IdValue = ( int ) value;
                    }
                    else if ( type == typeof( string ) )
                    {
                        m_Value = value.ToString( );
                    }
                    else if ( type == typeof( double ) )
                    {
                        m_NumericValue = ( double ) value;
                    }
                    else
                        throw new NotSupportedException(
                            "The Type of the parameter is not supported.\nPlease make sure that the parameter is of System.String, System.Int32 or System.Double!" );
                }
            }
        }

        /// <summary>
        /// Empty string when no slot is filled.
        /// </summary>
        public string ValueAsString
        {
            get
            {
                if ( Value == null )
                    return String.Empty;
                return Value.ToString( );
            }
        }

        public int ParentId { get; set; }

        public int LangId { get; private set; }

        #endregion


        #region METHODS

        /// <summary>
        /// Compares the raw slots, not Value, so entries that differ only in a hidden slot are
        /// unequal; other must not be null.
        /// </summary>
        public bool Equals( SearchTableEntry other )
        {
            return m_ArticleNodeId == other.m_ArticleNodeId &&
                 LangId == other.LangId &&
                 Part == other.Part &&
                 Category == other.Category &&
                 CategoryString == other.CategoryString &&
                 m_Value == other.m_Value &&
                 m_NumericValue == other.m_NumericValue &&
                 m_IdValue == other.m_IdValue &&
                 ParentId == other.ParentId;
        }

        /// <summary>
        /// Example: article 12, language 1, ARTICLE, NAME, value "Box", no number or id, parent 0
        /// gives "12, 1, ARTICLE, NAME, Box, DBNULL, DBNULL, 0". Text is written unquoted, only a
        /// null string (not an empty one) prints DBNULL, and the double uses the current culture.
        /// </summary>
        public string ToDBInsertString( )
        {
            return String.Format(
                "{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}",
                m_ArticleNodeId,
                LangId,
                Part,
                String.IsNullOrEmpty( CategoryString ) ? Category.ToString( ) : CategoryString,
                m_Value == null ? "DBNULL" : m_Value,
                m_NumericValue == null ? "DBNULL" : m_NumericValue.ToString( ),
                m_IdValue == null ? "DBNULL" : m_IdValue.ToString( ),
                ParentId );
        }

        /// <summary>
        /// Parameters come in the same order as the fields of ToDBInsertString; null slots become
        /// DBNull.Value, and Part is passed as the enum object.
        /// </summary>
        public OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> ToParamCollection( )
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>( );
            parameters.Add( new OleDatabaseCommandParameter( "ArtID", OleDbType.Integer, m_ArticleNodeId ) );
            parameters.Add( new OleDatabaseCommandParameter( "LangId", OleDbType.Integer, LangId ) );
            parameters.Add( new OleDatabaseCommandParameter( "ProdPart", OleDbType.VarChar, Part ) );
            parameters.Add( new OleDatabaseCommandParameter( "Cat", OleDbType.VarChar, String.IsNullOrEmpty( CategoryString ) ? Category.ToString( ) : CategoryString ) );
            parameters.Add( new OleDatabaseCommandParameter( "Val", OleDbType.VarChar, m_Value == null ? ( object ) System.DBNull.Value : m_Value ) );
            parameters.Add( new OleDatabaseCommandParameter( "NumVal", OleDbType.Double, m_NumericValue == null ? ( object ) System.DBNull.Value : m_NumericValue ) );
            parameters.Add( new OleDatabaseCommandParameter( "IdVal", OleDbType.Integer, m_IdValue == null ? ( object ) System.DBNull.Value : m_IdValue ) );
            parameters.Add( new OleDatabaseCommandParameter( "Parent", OleDbType.Integer, ParentId ) );
            return parameters;
        }

        /// <summary>
        /// Null slots append nothing, leaving e.g. "numval:  idval:".
        /// </summary>
        public override string ToString( )
        {
            StringBuilder builder = new StringBuilder( );
            builder.Append( "id: " );
            builder.Append( m_ArticleNodeId );
            builder.Append( " langid: " );
            builder.Append( LangId );
            builder.Append( " part: " );
            builder.Append( Part );
            builder.Append( " cat: " );
            builder.Append( String.IsNullOrEmpty( CategoryString ) ? Category.ToString( ) : CategoryString );
            builder.Append( " val: " );
            builder.Append( m_Value );
            builder.Append( " numval: " );
            builder.Append( m_NumericValue );
            builder.Append( " idval: " );
            builder.Append( m_IdValue );
            builder.Append( " parentid: " );
            builder.Append( ParentId );
            return builder.ToString( );
        }

        #endregion
    }
}
