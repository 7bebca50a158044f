/*
 * Streams the rows of one search table, filtered by language, out of a database file as an
 * observable sequence of row groups, one group per ArticleNodeId. The constructor only checks the
 * file and builds the connection. ReadDbAsync defers the work, so each subscription runs Read on a
 * task-pool task that opens the connection, runs the query and converts each record with
 * CreateSearchRow. Because the query sorts by ArticleNodeId, consecutive rows with the same id
 * form one group, which is pushed once the next id appears.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using SearchTableWorksEnums;

namespace Dial.Catalogues.SearchTableRx
{
    public class SearchTableDbReader
    {
        /// <summary>
        /// One connection serves every read; Read opens it per call, and the reader's
        /// CloseConnection behavior closes it again.
        /// </summary>
        private readonly OleDbConnection _con;

        public SearchTableDbReader(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                throw new ArgumentException("File not found");
            }

            string constr = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Persist Security Info=False;", filePath);
            _con = new OleDbConnection(constr);
        }

        public IObservable<SearchRowGroup> ReadDbAsync(int langId, SearchTableType type)
        {
            // Nothing is read until subscription; disposing the subscription cancels the token,
            // which stops the task start and the read loop.
            return Observable.Create<SearchRowGroup>((obs, token) => Task.Factory.StartNew(() => Read(obs, langId, type, token), token));
        }

        private void Read(IObserver<SearchRowGroup> observer, int langId, SearchTableType type, CancellationToken token)
        {
            // Any type other than Standard reads LampSearchTable.
            var tableName = (type == SearchTableType.Standard) ? "SearchTable" : "LampSearchTable";

            string query =
                string.Format("SELECT ArticleNodeId, LanguageId, ProductPart, Category, Value, NumericValue, Id, ParentId FROM {0} WHERE LanguageId = {1} ORDER BY ArticleNodeId",
                    tableName, langId);

            IDataReader dataReader = null;
            // Records whether Open succeeded, so finally closes the connection directly only when
            // no reader exists to close it.
            bool opened = false;

            try
            {
                _con.Open();
                opened = true;
                var command = new OleDbCommand(query, _con);
                dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
                SearchRowGroup newRowGroup = null;

                // Cancellation is checked before each record; the pending group is still pushed
                // after the loop.
                while (token.IsCancellationRequested == false && dataReader.Read())
                {
                    var newRow = CreateSearchRow(dataReader);

                    if (newRowGroup == null)
                    {
                        newRowGroup = new SearchRowGroup() {ArticleNodeId = newRow.ArticleNodeId};
                    }
                    // Example: ids 5, 5, 7 put the first two rows in group 5; at 7, group 5 is
                    // pushed and a new group starts with that row.
                    if (newRowGroup.ArticleNodeId == newRow.ArticleNodeId)
                    {
                        newRowGroup.ArticleSearchRows.Add(newRow);
                        continue;
                    }

                    observer.OnNext(newRowGroup);
                    newRowGroup = new SearchRowGroup() {ArticleNodeId = newRow.ArticleNodeId, ArticleSearchRows = {newRow}};
                }

                // Pushes the last group, which no later id triggered; with zero rows no group is
                // pushed.
                if (newRowGroup != null)
                {
                    observer.OnNext(newRowGroup);
                }
                observer.OnCompleted();
            }
            catch (Exception ex)
            {
                observer.OnError(ex);
            }
            finally
            {
                observer.OnCompleted();
                if (dataReader != null)
                {
                    dataReader.Close();                    
                }
                else if (opened)
                {
                    _con.Close();
                }
            }
        }

        private static SearchRow CreateSearchRow(IDataReader dataReader)
        {
            // DBNull in columns 4 to 6 becomes None rather than a failed Get call.
            Option<string> strVal = dataReader.IsDBNull(4) ? Option<string>.None : new Option<string>(dataReader.GetString(4));
            Option<double> dblVal = dataReader.IsDBNull(5) ? Option<double>.None : new Option<double>(dataReader.GetDouble(5));
            Option<int> intVal = dataReader.IsDBNull(6) ? Option<int>.None : new Option<int>(dataReader.GetInt32(6));

            string categoryName = dataReader.GetString(3);
            // Names containing AdditionalText that are not enum members collapse to
            // AdditionalText, keeping the raw name in CategoryString; other unknown names make
            // Enum.Parse throw, reported through OnError.
            var category = categoryName.Contains("AdditionalText") && !Enum.IsDefined(typeof (SearchCategories), categoryName)
                ? SearchCategories.AdditionalText
                : (SearchCategories) Enum.Parse(typeof (SearchCategories), categoryName);
            var categoryType = CategoryType.Value;

            // A numeric value takes precedence over NodeId; with neither present, the row keeps
            // CategoryType.Value.
            if (dblVal.HasValue)
            {
                categoryType = CategoryType.Numeric;
            }
            else if (intVal.HasValue)
            {
                categoryType = CategoryType.NodeId;
            }

            return new SearchRow
                   {
                       ArticleNodeId = dataReader.GetInt32(0),
                       ProductPart = (ProductParts) Enum.Parse(typeof (ProductParts), dataReader.GetString(2)),
                       Category = category,
                       CategoryString = category == SearchCategories.AdditionalText ? categoryName : null,
                       CategoryType = categoryType,
                       Value = strVal,
                       Numeric = dblVal,
                       NodeId = intVal,
                       ParentId = dataReader.GetInt32(7)
                   };
        }
    }
}
