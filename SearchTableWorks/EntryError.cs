/*
 * Holds one error record for an article: its id, language, search category, product part, the
 * caught exception, a message for the user and an internal identifier, all set once by the
 * constructor and exposed read-only.
 */
using System;
using SearchTableWorksEnums;

namespace SearchTableWorks
{
    public class EntryError
    {
        #region Fields
        private readonly int m_ArticleId;
        private readonly SearchCategories m_Category;
        private readonly ProductParts m_ProductPart;
        private readonly Exception m_Exception;
        private readonly string m_UserMessage;
        private readonly int m_LanguageId;
        #endregion

        #region Properties
        public SearchCategories Category
        {
            get { return m_Category; }
        }
        public ProductParts ProductPart
        {
            get { return m_ProductPart; }
        }
        public Exception Exception
        {
            get { return m_Exception; }
        }
        public string UserMessage
        {
            get { return m_UserMessage; }
        }
        public int LanguageId
        {
            get { return m_LanguageId; }
        }
        public int ArticleId
        {
            get { return m_ArticleId; }
        }
        /// <summary>
        /// Unlike the other values, this one sits in an auto-property with a private setter rather
        /// than a readonly field, so code inside the class can still change it.
        /// </summary>
        public string InternalIdentifier { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Stores every argument as given without checks, so a null exception or message stays
        /// null.
        /// </summary>
        public EntryError(int articleId, int languageId, SearchCategories category, ProductParts productPart, Exception ex, string userMessage, string internalIdentifier)
        {
            m_ArticleId = articleId;
            m_LanguageId = languageId;
            m_Category = category;
            m_ProductPart = productPart;
            m_Exception = ex;
            m_UserMessage = userMessage;
            InternalIdentifier = internalIdentifier;


        }
        #endregion
    } 
}
