/*
 * Checks, fills and prunes per-language rows of the LanguageDependentInfo table through a DBA, and
 * writes translated search-criterion names taken from semicolon-separated text. Each method that
 * talks to the database first records whether the connection was open. It opens the connection
 * only if it was closed, and its finally block closes it only in that case, so a caller can keep
 * one connection open across several calls. The language checks run one parameterized count query
 * per language id and collect the ids whose count is above zero. The text import reads lines,
 * parses each one and updates one search criterion per accepted line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using Dial.Data.OleDatabases;

namespace Structure
{
    public static class LdiTableHelper
    {
        public enum LanguageDependentTable
        {
            LanguageDependentInformation = 0,
            SearchTable = 1,
            /// <summary>
            /// Country has the same value as LanguageDependentInformation (0), so the switch in
            /// GetIncompleteLanguages treats both alike.
            /// </summary>
            Country = LanguageDependentInformation
        }

        // helper function
        private static int GetIncompleteLanguages(string selectString,
                                                  IEnumerable<int> languageIds,
                                                  DBA databaseAccess,
                                                  out List<int> incompleteLanguages)
        {
            // Runs selectString once per language id, binding the id to the LangIdToCheck:
            // parameter, and keeps the id when the first row's IdCount is above zero; the returned
            // number always equals the length of the out list, and an empty id list gives 0 and an
            // empty list.
            bool wasOpen = (databaseAccess.State == ConnectionState.Open);
            incompleteLanguages = new List<int>();
            try
            {
                // The connection is opened only when the caller left it closed; finally uses the
                // same wasOpen flag, so a connection the caller opened stays open.
                if (!wasOpen && (databaseAccess.State != ConnectionState.Open))
                {
                    databaseAccess.OpenDBConnection();
                }
                foreach (int languageId in languageIds)
                {
                    var opCollection =
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    opCollection.Add(new OleDatabaseCommandParameter("LangIdToCheck:", OleDbType.Integer, languageId));

                    using (DataTable data =
                        databaseAccess.ExecuteDBQuery(selectString, opCollection, false))
                    {
                        // A COUNT query yields exactly one row, so Rows[0] exists; for example,
                        // three language-0 IDs with no row for language 7 give IdCount 3 and add
                        // 7.
                        if (Convert.ToInt32(data.Rows[0]["IdCount"]) > 0)
                            incompleteLanguages.Add(languageId);
                    } //DataTable
                }     //foreach language in languages
            }         //try
            finally
            {
                if (!wasOpen && (databaseAccess.State != ConnectionState.Closed))
                {
                    databaseAccess.CloseDBConnection();
                }
            }
            return incompleteLanguages.Count;
        }

        /// <summary>
        /// Reports the languages whose translations are missing or empty for some language-0 entry
        /// that has content, returning how many there are.
        /// </summary>
        public static int HasTableEmptyTranslations(List<int> languageIds,
                                                    DBA database,
                                                    out List<int> incompleteLanguages)
        {
            bool wasOpen = (database.State == ConnectionState.Open);
            incompleteLanguages = new List<int>();

            // Counts language-0 rows with non-empty Content whose ID has no non-empty row in the
            // checked language; for example, ID 12 with text in language 0 and an empty row in
            // language 3 still counts, so 3 is reported.
            string query = "SELECT COUNT(ID) AS IdCount " +
                           "FROM LanguageDependentInfo " +
                           "WHERE LanguageID=0 " +
                           "AND ID NOT IN (SELECT ID FROM LanguageDependentInfo " +
                           "WHERE LanguageID=[LangIdToCheck:] AND Content<>'') " +
                           "AND Content<>''";

            // The open sits outside try, so if it throws, finally is not reached and nothing is
            // closed.
            if (!wasOpen)
                database.OpenDBConnection();
            try
            {
                foreach (int languageId in languageIds)
                {
                    var opCollection =
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    opCollection.Add(new OleDatabaseCommandParameter("LangIdToCheck:", OleDbType.Integer, languageId));

                    using (DataTable data = database.ExecuteDBQuery(query, opCollection, false))
                    {
                        if (Convert.ToInt32(data.Rows[0]["IdCount"]) > 0)
                            incompleteLanguages.Add(languageId);
                    } //DataTable
                }     //foreach language in languages
            }
            finally
            {
                // close if connection was closed before
                if (!wasOpen && (database.State != ConnectionState.Closed))
                    database.CloseDBConnection();
            }
            return incompleteLanguages.Count;
        }

        /// <summary>
        /// Deletes the rows with empty Content for each listed language and returns the sum of the
        /// values ExecuteDBNonQuery reports.
        /// </summary>
        public static int DeleteEmptyTranslations(List<int> languages, DBA database)
        {
            bool wasOpen = (database.State == ConnectionState.Open);
            int count = 0;
            try
            {
                // make sure the connection is open
                if (!wasOpen)
                    database.OpenDBConnection();

                string query = "DELETE FROM LanguageDependentInfo " +
                               "WHERE LanguageID = [LangID:] " +
                               "AND Content = ''";

                foreach (int language in languages)
                {
                    char languageId = (char)language;
                    var opCollection =
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    opCollection.Add(new OleDatabaseCommandParameter("LangId", OleDbType.Integer, languageId));
                    // The statement runs once per language, and its results add up in count.
                    count += database.ExecuteDBNonQuery(query, opCollection, false);
                }
            } //try
            finally
            {
                if (!wasOpen && (database.State != ConnectionState.Closed))
                    database.CloseDBConnection();
            }

            return count;
        }

        /// <summary>
        /// Uses language 0 as the template language.
        /// </summary>
        public static int FillLanguageDependentInfos(List<int> languageIds, DBA databaseAccess)
        {
            return FillLanguageDependentInfos(languageIds, 0, databaseAccess);
        }

        /// <summary>
        /// For each target language, copies every template-language row whose ID has no row at all
        /// in the target language, and stamps CopiedFrom with the template id.
        /// </summary>
        public static int FillLanguageDependentInfos(List<int> languageIds,
                                                     int templateLangId,
                                                     DBA databaseAccess)
        {
            bool wasOpen = (databaseAccess.State == ConnectionState.Open);
            int count = 0;
            try
            {
                if (!wasOpen && (databaseAccess.State != ConnectionState.Open))
                {
                    databaseAccess.OpenDBConnection();
                }
                foreach (int lang in languageIds)
                {
                    var opCollection =
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    // Each placeholder appears twice in the SQL, and each occurrence gets its own
                    // parameter with the same value.
                    opCollection.Add(new OleDatabaseCommandParameter("MissingLanguageID1:", OleDbType.Integer, lang));
                    opCollection.Add(new OleDatabaseCommandParameter("MissingLanguageID2:", OleDbType.Integer, lang));
                    opCollection.Add(new OleDatabaseCommandParameter("TemplateLangID1:", OleDbType.Integer,
                                                                     templateLangId));
                    opCollection.Add(new OleDatabaseCommandParameter("TemplateLangID2:", OleDbType.Integer,
                                                                     templateLangId));
                    // With template 0 holding IDs 1, 2 and 3 and language 5 holding only ID 2,
                    // rows for IDs 1 and 3 are inserted; a second run inserts nothing because
                    // those IDs then exist.
                    int result =
                        databaseAccess.ExecuteDBNonQuery("INSERT INTO LanguageDependentInfo (ID, " +
                                                         "LanguageID, DialDefined, SortNo, LanguageDependentInfoTypeID, Content, CopiedFrom) " +
                                                         "SELECT LanguageDependentInfo.ID, " +
                                                         "[MissingLanguageID1:] AS LanguageID, " +
                                                         "LanguageDependentInfo.DialDefined, " +
                                                         "LanguageDependentInfo.SortNo, " +
                                                         "LanguageDependentInfo.LanguageDependentInfoTypeID, " +
                                                         "LanguageDependentInfo.[Content], " +
                                                         "[TemplateLangID1:] As CopiedFrom " +
                                                         "FROM LanguageDependentInfo " +
                                                         "WHERE LanguageDependentInfo.LanguageID=[TemplateLangID2:] " +
                                                         "AND ID NOT IN (SELECT DISTINCT LanguageDependentInfo.ID FROM LanguageDependentInfo " +
                                                         "WHERE LanguageDependentInfo.LanguageID=[MissingLanguageID2:]);", opCollection, false);
                    count += result;
                } // foreach lang in languages
            }     //try
            finally
            {
                // close if connection was closed before
                if (!wasOpen && (databaseAccess.State != ConnectionState.Closed))
                    databaseAccess.CloseDBConnection();
            }
            return count;
        }

        /// <summary>
        /// Chooses the count query for the given table and delegates to the private overload; these
        /// queries check only whether a row exists, not whether its Content is empty.
        /// </summary>
        public static int GetIncompleteLanguages(LanguageDependentTable languageDependentTable,
                                                 List<int> languageIds,
                                                 DBA databaseAccess,
                                                 out List<int> incompleteLanguages)
        {
            string queryString;
            switch (languageDependentTable)
            {
                case LanguageDependentTable.LanguageDependentInformation:
                    queryString = "SELECT COUNT(ID) AS IdCount FROM LanguageDependentInfo " +
                                  "WHERE LanguageID=0 " +
                                  "AND ID NOT IN (SELECT ID FROM LanguageDependentInfo " +
                                  "WHERE LanguageID=[LangIdToCheck:])";
                    break;
                case LanguageDependentTable.SearchTable:
                    queryString = "SELECT COUNT(ArticleNodeID) AS IdCount FROM SearchTable " +
                                  "WHERE LanguageID=0 " +
                                  "AND ID NOT IN (SELECT ID FROM SearchTable " +
                                  "WHERE LanguageID=[LangIdToCheck:])";
                    break;
                default:
                    // Any value other than the two defined table values is rejected.
                    throw new ArgumentException();
            }
            return GetIncompleteLanguages(queryString, languageIds, databaseAccess, out incompleteLanguages);
        }

        /// <summary>
        /// Sets the translation of one search criterion's name for one language; returns false for
        /// a negative language id or when both save attempts fail.
        /// </summary>
        private static bool UpdateSearchCriterion(DBA database,
                                                  string dcName,
                                                  string dcValueDefault,
                                                  string dcValueTranslation,
                                                  int languageId)
        {
            // Returns before any connection work, so a rejected id never opens the database.
            if (languageId < 0)
                return false;

            bool wasOpen = database.State == ConnectionState.Open;
            if (!wasOpen)
                database.OpenDBConnection();
            try
            {
                DesignCategory dc;
                // When no criterion matches, the block is skipped and the method still returns
                // true.
                if (database.GetSearchCriterion(dcName, dcValueDefault, 0, false, out dc))
                {
                    var nameLDI = dc.GetNameLDI();
                    // Overwrites an existing translation for the language, otherwise adds one.
                    if (nameLDI.Translations.ContainsKey(languageId))
                        nameLDI.Translations[languageId] = dcValueTranslation;
                    else
                        nameLDI.Translations.Add(languageId, dcValueTranslation);
                    nameLDI.SaveTranslations = true;
                    // SaveLanguageDependentInformation runs only when UpdateLanguageDependentInfo
                    // returns false; false is returned only if both fail.
                    if (!database.UpdateLanguageDependentInfo(nameLDI, false) &&
                        !database.SaveLanguageDependentInformation(nameLDI))
                        return false;
                }
            }
            finally
            {
                if (!wasOpen && (database.State != ConnectionState.Closed))
                    database.CloseDBConnection();
            }
            return true;
        }

        /// <summary>
        /// Expects the fields name;default value;language id;translation, for example "Color; Red
        /// ;2; Rot" gives name Color, value Red, language 2, translation Rot; columns past the
        /// fourth are ignored.
        /// </summary>
        private static bool UpdateSearchCriterionFromTextLine(DBA database, string textLine)
        {
            // RemoveEmptyEntries drops empty fields, so "A;;3;X" leaves three columns and is
            // rejected.
            string[] columns = textLine.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (columns.Length < 4)
                return false;
            int languageId;
            string dcName = columns[0].Trim();
            string dcValueDefault = columns[1].Trim();
            string dcValueTranslation = columns[3].Trim();
            if (String.IsNullOrEmpty(dcValueTranslation))
                return false;
            // The untrimmed column still parses, because Int32.TryParse allows leading and
            // trailing white space by default.
            if (!Int32.TryParse(columns[2], out languageId))
                return false;

            return UpdateSearchCriterion(database, dcName, dcValueDefault,
                                         dcValueTranslation, languageId);
        }

        /// <summary>
        /// Returns the number of lines that were accepted and stored; the connection is opened once
        /// for the whole file, so the per-line updates find it open and leave it open.
        /// </summary>
        public static int UpdateSearchCriteriaFromFile(string templateFilePath, DBA database, Encoding encoding)
        {
            // Despite its name, wasCloesd is true when the connection is already open.
            bool wasCloesd = database.State == ConnectionState.Open;
            int count = 0;
            if (!wasCloesd)
                database.OpenDBConnection();

            try
            {
                string textLine;
                using (var searchCriteriaTranslations = new StreamReader(templateFilePath, encoding))
                {
                    while ((textLine = searchCriteriaTranslations.ReadLine()) != null)
                    {
                        if (UpdateSearchCriterionFromTextLine(database, textLine))
                            count++;
                    }
                }
            }
            finally
            {
                if (!wasCloesd && (database.State != ConnectionState.Closed))
                    database.CloseDBConnection();
            }
            return count;
        }

        public static int UpdateSearchCriteriaFromFile(string templateFilePath, DBA database)
        {
            // Reads the file with Encoding.Default.
            Encoding windows1252Encoding = Encoding.Default;
            return UpdateSearchCriteriaFromFile(templateFilePath, database, windows1252Encoding);
        }

        /// <summary>
        /// Opens no connection itself, so when the caller's connection is closed, each line opens
        /// and closes its own.
        /// </summary>
        public static int UpdateSearchCriteriaFromText(string textBlock, DBA database)
        {
            int count = 0;
            // Splitting on each character of Environment.NewLine leaves empty strings between "\r"
            // and "\n"; those have no fields, are rejected and are not counted.
            string[] textLines = textBlock.Split(Environment.NewLine.ToCharArray());
            foreach (string textLine in textLines)
            {
                if (UpdateSearchCriterionFromTextLine(database, textLine))
                    count++;
            }
            return count;
        }
    }
}
