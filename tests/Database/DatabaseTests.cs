using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dial.Data.OleDatabases;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>The catalogue database: a file made from the catalogue schema, run with Access SQL through DBI.</summary>
    public class DatabaseTests : IDisposable
    {
        private readonly string _path = Path.Combine(Path.GetTempPath(), "catalogue-" + Guid.NewGuid().ToString("N") + ".dxb");
        private readonly DBI.DBI _dbi;

        public DatabaseTests()
        {
            File.WriteAllBytes(_path, new byte[0]);
            _dbi = new DBI.DBI(_path);
            _dbi.OpenDBConnection();
            var schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", "Catalogue.sql"));
            foreach (var statement in Regex.Split(schema, @";\s*$", RegexOptions.Multiline).Where(s => s.Contains("CREATE")))
                _dbi.ExecuteDBNonQuery(statement, null);

            // node 1 holds nodes 2 and 3; node 4 stands alone
            foreach (var node in new[] { "1,1,0,'Root'", "2,2,0,'Lamp'", "3,3,0,'lamp'", "4,2,0,'Spare'" })
                _dbi.ExecuteDBNonQuery("INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID, Label) VALUES (" + node + ")", null);
            _dbi.ExecuteDBNonQuery("INSERT INTO NodeLink (ParentID, ChildID, SortNo) VALUES (1, 2, 1)", null);
            _dbi.ExecuteDBNonQuery("INSERT INTO NodeLink (ParentID, ChildID, SortNo) VALUES (1, 3, 2)", null);
        }

        public void Dispose()
        {
            _dbi.CloseDBConnection();
            File.Delete(_path);
        }

        private static OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> Parameters(params object[] nameTypeValue)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            for (var i = 0; i < nameTypeValue.Length; i += 3)
                parameters.Add(new OleDatabaseCommandParameter((string)nameTypeValue[i], (OleDbType)nameTypeValue[i + 1], nameTypeValue[i + 2]));
            return parameters;
        }

        private string Ids(string sql = "SELECT ID FROM Node ORDER BY ID")
        {
            return string.Join(",", _dbi.ExecuteDBQuery(sql, null).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void NamedParametersFillPlaceholdersAndValuesComeBackAsAccessTypes()
        {
            var inserted = _dbi.ExecuteDBNonQuery(
                "INSERT INTO LampData (ID, Flux, IsHidden, LastModified) VALUES ([ID:], [Flux:], [IsHidden:], [LastModified:])",
                Parameters("ID", OleDbType.Integer, 5, "[Flux:]", OleDbType.Double, 1200.5, "ishidden:", OleDbType.Boolean, true,
                           "LastModified", OleDbType.DBTimeStamp, new DateTime(2020, 1, 2, 3, 4, 5)));
            Assert.Equal(1, inserted);

            // one parameter serves a placeholder used twice, names matched without case, brackets or colon
            var nodes = _dbi.ExecuteDBQuery(
                "SELECT Node.ID, Node.Label FROM Node WHERE ([nodeType:] < 0 OR Node.NodeTypeID = [nodeType:]) ORDER BY Node.ID",
                Parameters("NodeType", OleDbType.Integer, 2));
            Assert.Equal(new object[] { 2, "Lamp", 4, "Spare" }, nodes.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            var lamp = _dbi.ExecuteDBQuery("SELECT ID, Flux, IsHidden, LastModified FROM LampData WHERE ID=[ArticleID]",
                                           Parameters("ArticleID", OleDbType.Integer, 5)).Rows[0];
            Assert.Equal(new object[] { 5, 1200.5, true, new DateTime(2020, 1, 2, 3, 4, 5) }, lamp.ItemArray);
        }

        [Fact]
        public void RolledBackTransactionLeavesNoTrace()
        {
            _dbi.BeginTransaction();
            _dbi.ExecuteDBNonQuery("DELETE FROM Node WHERE ID=[ID:]", Parameters("ID", OleDbType.Integer, 4), true);
            Assert.Equal("1,2,3", Ids());
            _dbi.RollBackTransaction();

            Assert.Equal("1,2,3,4", Ids());
        }

        [Theory]
        [InlineData("DELETE DISTINCTROW Node.* FROM NodeLink INNER JOIN Node ON NodeLink.ChildID = Node.ID WHERE NodeLink.ParentID=[ParentID:]", "1,4", "2,3")]
        [InlineData("DELETE NodeLink.* FROM (Node AS ParentNode INNER JOIN NodeLink ON ParentNode.ID = NodeLink.ParentID) INNER JOIN Node AS ChildNode ON NodeLink.ChildID = ChildNode.ID WHERE ChildNode.NodeTypeID=3 AND ParentNode.ID=[ParentID:]", "1,2,3,4", "2")]
        [InlineData("DELETE * FROM [Node] WHERE ID > [ParentID:] ;", "1", "2,3")]
        [InlineData("DELETE FROM Node USING NodeLink WHERE Node.ID = NodeLink.ChildID AND NodeLink.ParentID=[ParentID:]", "1,4", "2,3")]
        public void AccessDeleteFormsDeleteOnlyTheTargetTableRows(string sql, string remainingNodes, string remainingLinks)
        {
            _dbi.ExecuteDBNonQuery(sql, Parameters("ParentID", OleDbType.Integer, 1));

            Assert.Equal(remainingNodes, Ids());
            Assert.Equal(remainingLinks, Ids("SELECT ChildID FROM NodeLink ORDER BY ChildID"));
        }

        [Fact]
        public void ColumnNameStandingTwiceInAJoinIsQualifiedWithItsTable()
        {
            _dbi.ExecuteDBNonQuery("INSERT INTO LanguageDependentInfo (ID, LanguageID, Content, TypeName) VALUES (7, 0, 'Name', 'Info')", null);
            _dbi.ExecuteDBNonQuery("INSERT INTO LanguageDependentInfoLink (ParentID, ChildID, TypeName) VALUES (2, 7, 'Link')", null);

            var row = _dbi.ExecuteDBQuery("SELECT * FROM LanguageDependentInfoLink INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID", null).Rows[0];

            Assert.Equal(new object[] { 7, "Link", "Info" }, new[] { row["ID"], row["LanguageDependentInfoLink.TypeName"], row["LanguageDependentInfo.TypeName"] });
        }

        [Theory]
        [InlineData("SELECT DISTINCT TOP 2 [ID] FROM [Node] ORDER BY [ID]", "1,2")]
        [InlineData("SELECT Left(Label, 2) FROM Node WHERE LCase(Label) = \"lamp\" ORDER BY ID", "La,la")]
        [InlineData("SELECT ID FROM Node WHERE StrComp(Label, [Content:], 0) = 0", "3")]
        [InlineData("SELECT ID FROM Node WHERE Label LIKE \"%[Content:]%\" ORDER BY ID", "2,3")]
        [InlineData("SELECT First(ChildID) FROM NodeLink GROUP BY ParentID", "2")]
        public void AccessQueriesGiveTheAccessResult(string sql, string expected)
        {
            var rows = _dbi.ExecuteDBQuery(sql, Parameters("Content", OleDbType.VarWChar, "lamp"));

            Assert.Equal(expected, string.Join(",", rows.Rows.Cast<DataRow>().Select(r => r[0])));
        }
    }
}
