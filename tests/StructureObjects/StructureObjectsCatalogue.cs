using System;
using System.Data;
using System.IO;
using Structure;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>
    /// A catalogue made from the schema and opened through DBA.
    /// </summary>
    public abstract class StructureObjectsCatalogue : IDisposable
    {
        protected readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "objects-" + Guid.NewGuid().ToString("N") + ".dxb");
        protected readonly DBA Dba;

        protected StructureObjectsCatalogue()
        {
            Helper.CreateNewDatabaseFromTemplate(Path, true, false);
            Dba = new DBA(Path);
            Dba.OpenDBConnection();
            Assert.True(Dba.ImportEnums());
        }

        public void Dispose()
        {
            if (Dba.State != ConnectionState.Closed)
                Dba.CloseDBConnection();
            System.IO.File.Delete(Path);
        }

        protected int Count(string sql)
        {
            return Convert.ToInt32(Dba.ExecuteDBQuery(sql).Rows[0][0]);
        }
    }
}
