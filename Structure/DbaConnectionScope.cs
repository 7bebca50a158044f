/*
 * Opens a DBA connection for a using block only if its state is not Open; Dispose closes it only
 * when this scope did the opening, so an already-open connection stays open.
 */
using System;
using System.Data;

namespace Structure
{
    public class DbaConnectionScope : IDisposable
    {
        public DbaConnectionScope(DBA dba)
        {
            Dba = dba;
            WasOpen = true;
            if (Dba.State != ConnectionState.Open)
            {
                WasOpen = false;
                Dba.OpenDBConnection();
            }
        }

        public DBA Dba { get; private set; }

        public bool WasOpen { get; private set; }

        public void Dispose()
        {
            if (!WasOpen)
            {
                Dba.CloseDBConnection();
            }
        }
    }
}
