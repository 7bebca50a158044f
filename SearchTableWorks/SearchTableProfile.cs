/*
 * Holds serializable settings for building a search table: the language ids, the product part and
 * category pairs to include, and a table type. Profiles are loaded from bytes or a file through
 * the Dial utility deserializers and saved with the file serializer. The table-type field is
 * optional in the serialized form. A deserializing callback sets it to TYP1 before stored fields
 * are applied, so data lacking the field still loads with that default.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SearchTableWorksEnums;
using Dial.IO;

namespace SearchTableWorks
{
    [Serializable]
    public class SearchTableProfile
    {
        #region MEMBERS

        /// <summary>
        /// Starts as [0]; the setter accepts any list, including null.
        /// </summary>
        private List<int> m_Languages;
        /// <summary>
        /// Each pair names one product part and one search category; the list may hold duplicates.
        /// </summary>
        private List<KeyValuePair<ProductParts, SearchCategories>> m_Criteria;

        [OptionalField]
        private SearchTableType _searchTableType;
        #endregion


        #region CONSTRUCTORS

        public SearchTableProfile( )
        {
            m_Criteria = new List<KeyValuePair<ProductParts, SearchCategories>>( );
            m_Languages = new List<int>( );
            m_Languages.Add( 0 );
        }

        #endregion


        #region INTERFACE

        public List<int> Languages
        {
            get { return m_Languages; }
            set { m_Languages = value; }
        }

        public SearchTableType SearchTableType
        {
            get { return _searchTableType; }
            set { _searchTableType = value; }
        }

        public List<KeyValuePair<ProductParts, SearchCategories>> Criteria
        {
            get { return m_Criteria; }
            set { m_Criteria = value; }
        }

        #endregion


        #region STATIC

        public static SearchTableProfile CreateFromBinary( byte[ ] binaryContent )
        {
            // The deserialized object is cast, so content holding any other type throws
            // InvalidCastException.
            return ( SearchTableProfile ) DataStreamUtilities.Deserialize( binaryContent );
        }

        public static SearchTableProfile CreateFromFile( string fileName )
        {
            // Checked first, so a missing file throws FileNotFoundException without a file name.
            if ( File.Exists( fileName ) == false )
                throw new FileNotFoundException( );
            return ( SearchTableProfile ) FileUtilities.Deserialize( fileName );
        }

        #endregion


        #region METHODS

        /// <summary>
        /// When the file exists, overwrite deletes it first; otherwise IOException is thrown.
        /// Language 0 is re-added only on that overwrite path, so saving to a new path keeps the
        /// list as it is.
        /// </summary>
        public void SaveToFile( string fileName, bool overwrite )
        {
            if ( File.Exists( fileName ) )
            {
                if ( overwrite )
                    File.Delete( fileName );
                else
                    throw new IOException( "File already exists." );

                if ( m_Languages.Contains( 0 ) == false )
                    m_Languages.Add( 0 );
            }
            FileUtilities.Serialize( this, fileName );
        }

        /// <summary>
        /// Runs before stored fields are applied, so a stream with _searchTableType overwrites TYP1
        /// and one without it keeps TYP1.
        /// </summary>
        [OnDeserializing]
        private void SetSearchTableTypeDefault(StreamingContext sc)
        {
            _searchTableType = SearchTableType.TYP1;
        }

        #endregion
    }
}
