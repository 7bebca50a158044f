using Structure.Databases;
using Structure.DB;

namespace Structure.FixTools
{
    internal class LumSearchPdfTypeFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate, false);
            try
            {
                dba.OpenDBConnection();
                // The statements go from the lowest code upward so that no row is moved twice. A
                // row holding PDF2 becomes PDF1 at the second statement, and no later statement
                // matches PDF1. Running PDF5 to PDF4 first would let the next statement shift
                // those same rows on to PDF3.
                dba.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF0' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF1'", null);
                dba.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF1' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF2'", null);
                dba.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF2' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF3'", null);
                dba.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF3' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF4'", null);
                dba.ExecuteDBNonQuery("UPDATE Information SET Content = 'LUMsearchPDF4' WHERE InformationTypeID = 19 AND Content = 'LUMsearchPDF5'", null);
            }
            finally
            {
                dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.1.0");
        }
    }
}
