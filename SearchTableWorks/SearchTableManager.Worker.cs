/*
 * Runs the search-table update on a BackgroundWorker and reads a language's rows back from the
 * table. m_BW_DoWork checks the argument and languages, then opens a structure database and the
 * shared OLE connection. It writes article or lamp rows for each id, reporting progress and
 * stopping on cancellation. e.Result carries a NonQueryResult to m_BW_RunWorkerCompleted, which
 * logs errors, closes the OLE connection and passes the outcome to OnFinished or shows a message
 * box. Static helpers pick a file id for a search entry by internal name, preferring the entry's
 * language over language-neutral files.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using Dial.Infrastructure.Logging;
using SearchTableWorksEnums;
using SearchContextFieldType = Structure.SearchContextFieldType;

#endregion

namespace SearchTableWorks
{
    public partial class SearchTableManager : IDisposable
    {
        #region Fields
        /// <summary>
        /// Compared with File.NodeSubType by the basic and group lookups; the lamp lookup compares
        /// against SearchContextFieldType.LampFileIdFromInternalName instead.
        /// </summary>
        private const int FileIdFromInternalNameNodeSubType = 28;
        #endregion Fields

        #region Private Methods


        /// <summary>
        /// Returns true if at least one lamp was written with Ok; a null or empty id list gives
        /// false, and a cancelled run returns what was reached so far.
        /// </summary>
        private bool WriteLamps(ICollection<int> ids, IEnumerable<int> languageIds,
            IEnumerable<KeyValuePair<ProductParts, SearchCategories>> criteria, Structure.DBA structDba,
            DoWorkEventArgs e, bool nagMode)
        {
            if (ids == null)
                return false;

            // Held as double so the percentage division is not integer division; with 3 ids the
            // first report is (int)(1*100/3.0) = 33.
            double rowCount = ids.Count;
            int i = 0;

            bool result = false;


            foreach (int id in ids)
            {
                Structure.LampGeometry lamp;
                // Cancellation is checked before each id, so a request takes effect only between
                // lamps.
                if (_backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return result;
                }

                lamp = structDba.GetLampUsingFileCache(id);
                if (lamp != null)
                {
                    NonQueryResult writeResult = WriteLampInSearchTable(-1, lamp,
                        languageIds, criteria, SearchCategories.NugzUndAdditionalFileIds, nagMode, structDba);

                    if (writeResult == NonQueryResult.Ok)
                        result = true;
                    // Each write overwrites e.Result, except that an Exception result is kept and
                    // can only be replaced by MsgError; e.g. Ok, Exception, Ok leaves Exception.
                    if (e.Result is NonQueryResult)
                    {
                        if ((NonQueryResult) e.Result != NonQueryResult.Exception ||
                            writeResult == NonQueryResult.MsgError)
                            e.Result = writeResult;
                    }

                    // i counts only lamps that were found, so missing lamps keep progress below
                    // 100.
                    _backgroundWorker.ReportProgress((int) ((++i)*100/rowCount));
                }
            }
            return result;
        }

        private void m_BW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Preset to NotOk so every early return below reports failure.
            e.Result = NonQueryResult.NotOk;
            BwArgument args = e.Argument as BwArgument;
            if (args == null)
                return;
            List<int> acceptedLanguages;
            // On MsgError the method returns with e.Result still NotOk, not MsgError.
            NonQueryResult result = CheckIfLanguagesOK(args.LangIdList, out acceptedLanguages, args.NagMode);
            if (result == NonQueryResult.MsgError)
                return;

            _unimplementedCombinations.Clear();

            // A null or empty id list is reported as MsgError before any connection is opened.
            if (args.IDList == null || args.IDList.Count == 0)
            {
                e.Result = NonQueryResult.MsgError;
                return;
            }

            string databasePath = _databasePath;
            Structure.DBA structDba = new Structure.DBA(databasePath);
            structDba.OpenDBConnection();
            StructureCacheSettings.SetDbaCache(structDba);
            // Records whether the shared connection was already open so the finally block closes
            // only a connection this method opened.
            bool openConnection = _oleDatabaseAccess.State == ConnectionState.Open;
            if (!openConnection)
                _oleDatabaseAccess.OpenDBConnection();
            bool success;
            try
            {
                switch (_searchTableType)
                {
                    case SearchTableType.Articles:
                        success = WriteArticles(args.IDList, acceptedLanguages, args.InfoList, structDba, e, args.NagMode);
                        break;
                    case SearchTableType.Luminaries:
                        success = WriteLamps(args.IDList, acceptedLanguages, args.InfoList, structDba, e, args.NagMode);
                        break;
                    default:
                        // Both connections are still closed by the finally block, and
                        // BackgroundWorker hands the exception to RunWorkerCompleted as e.Error.
                        throw new NotImplementedException(_searchTableType.ToString());
                }
            }
            finally
            {
                structDba.CloseDBConnection();
                if (!openConnection)
                    _oleDatabaseAccess.CloseDBConnection();
            }

            // XML tables are rewritten only if some item was written; a failed language is logged
            // and the loop goes on to the next one.
            if (success)
            {
                SetDatabaseStatus();

                foreach (int languageId in acceptedLanguages)
                {
                    bool erros = WriteLanguageDependendXmlTable(languageId, true);
                    if (!erros)
                    {
                        string msg = string.Format("Die XML-Searchtables für Lcid '{0}' konnten nicht geschrieben werden", languageId);
                        _logger.Error(msg);
                    }
                }
            }
        }

        private void m_BW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (OnProgressChanged != null)
                OnProgressChanged(sender, e);
        }

        private void m_BW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e != null && e.Error != null)
                _logger.Error(e.Error);

            // Closes the shared connection even if it was open before the worker started.
            _oleDatabaseAccess.CloseDBConnection();
            if (OnFinished != null)
                OnFinished(sender, e);
            else
            {
                string msg = "Error during SearchTable update";
                // "SearchTable updated" needs a non-null e with no error, no cancellation and a
                // NonQueryResult of Ok; anything else keeps the error text.
                if (e != null && e.Error == null && !e.Cancelled && e.Result is NonQueryResult)
                {
                    if ((NonQueryResult) e.Result == NonQueryResult.Ok)
                        msg = "SearchTable updated";
                }
                System.Windows.Forms.MessageBox.Show(msg, "No Finished Eventhandler implemented");
            }
        }

        /// <summary>
        /// Makes two passes over lamp.Files: first a file in the entry's language, then one with
        /// LanguageID 0. Names match case-insensitively through ToLower, and the first match in
        /// list order wins. If nothing matches it returns false and leaves entry.Value unchanged.
        /// </summary>
        private static bool AddLampAdditionalFileIdToEntry(ref Structure.LampGeometry lamp, string internalName, ref SearchTableEntry entry)
        {
            foreach (Structure.File file in lamp.Files)
            {
                if (file.NodeSubType == (int)SearchContextFieldType.LampFileIdFromInternalName 
                    && file.LanguageID == entry.LangId 
                    && file.InternalName.ToLower() == internalName.ToLower())
                {
                    entry.Value = file.ID;
                    return true;
                }
            }

            foreach (Structure.File file in lamp.Files)
            {
                if (file.NodeSubType == (int)SearchContextFieldType.LampFileIdFromInternalName 
                    && file.LanguageID == 0 
                    && file.InternalName.ToLower() == internalName.ToLower())
                {
                    entry.Value = file.ID;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like the lamp lookup, but the second pass ignores LanguageID entirely. If no file is in
        /// the entry's language, the first file with a matching name in any language is used.
        /// </summary>
        private static bool AddBasicAdditionalFileIdToEntry(Structure.BasicFilesObject basicFilesObject, string internalName, ref SearchTableEntry entry)
        {
            foreach (Structure.File file in basicFilesObject.Files)
            {
                if (file.NodeSubType == FileIdFromInternalNameNodeSubType
                    && file.InternalName.ToLower() == internalName.ToLower() 
                    && file.LanguageID == entry.LangId)
                {
                    entry.Value = file.ID;
                    return true;
                }
            }


            foreach (Structure.File file in basicFilesObject.Files)
            {
                if (file.NodeSubType == FileIdFromInternalNameNodeSubType
                    && file.InternalName.ToLower() == internalName.ToLower())
                {
                    entry.Value = file.ID;
                    return true;
                }
            }


            return false;
        }

        /// <summary>
        /// Uses a single pass. A match in the entry's language returns at once, while a LanguageID
        /// 0 match is only remembered, and a later neutral match replaces an earlier one.
        /// </summary>
        private static bool AddGroupAdditionalFileIdToEntry(ref Structure.Group group, string internalName, ref SearchTableEntry entry)
        {
            int neutralId = -1;
            foreach (Structure.NumberedObject numberedObject in group.ContentList)
            {
                if (numberedObject.Content is Structure.File &&
                    ((Structure.File)numberedObject.Content).NodeSubType == FileIdFromInternalNameNodeSubType &&
                    ((Structure.File)numberedObject.Content).LanguageID == entry.LangId &&
                    ((Structure.File)numberedObject.Content).InternalName.ToLower() == internalName.ToLower())
                {
                    entry.Value = ((Structure.File)numberedObject.Content).ID;
                    return true;
                }
                if (numberedObject.Content is Structure.File && ((Structure.File) numberedObject.Content).NodeSubType == FileIdFromInternalNameNodeSubType &&
                    ((Structure.File) numberedObject.Content).LanguageID == 0 &&
                    ((Structure.File) numberedObject.Content).InternalName.ToLower() == internalName.ToLower())
                {
                    neutralId = ((Structure.File) numberedObject.Content).ID;
                }
            }
            // The neutral id is used only when it is greater than zero; a neutral file with ID 0
            // or less counts as not found.
            if (neutralId > 0)
            {
                entry.Value = neutralId;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the rows for langId into _table and sets LangId. If rows come back, the result is
        /// Ok and the XML table is written with false. Zero rows or any exception give Empty and
        /// LangId -1. If the connection is still not open, the result stays ExceptionThrown.
        /// </summary>
        private QueryResult PreFilterDbTable(int langId)
        {
            QueryResult result = QueryResult.ExceptionThrown;
            bool openConnection = _oleDatabaseAccess.State == ConnectionState.Open;
            if (!openConnection)
                _oleDatabaseAccess.OpenDBConnection();
            try
            {
                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> cmdParams =
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    {
                        cmdParams.Add(new OleDatabaseCommandParameter("LangId:", OleDbType.Integer, langId));
                    }
                    // Replaces _table on every call, including calls that then return Empty.
                    _table = _oleDatabaseAccess.ExecuteDBQuery(SqlCommands.PreFilterLangIdString, cmdParams, false);
                    if (_table.Rows.Count != 0)
                    {
                        result = QueryResult.Ok;
                        LangId = langId;
                        WriteLanguageDependendXmlTable(langId, false);
                    }
                    else
                    {
                        LangId = -1;
                        result = QueryResult.Empty;
                    }
                }
            }
            catch
            {
                LangId = -1;
                result = QueryResult.Empty;
            }
            finally
            {
                if (!openConnection)
                    _oleDatabaseAccess.CloseDBConnection();
            }
            return result;
        }

        #endregion Private Methods
    }
}
