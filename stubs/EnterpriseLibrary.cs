// Stand-in for Enterprise Library's data block (not served by NuGet here): only the members the site calls,
// running each stored procedure on MariaDB through MySqlConnector.
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private string sConString;

        public Database(string sConnectionString)
        {
            sConString = sConnectionString;
        }

        public DataSet ExecuteDataSet(string sProcedure, params object[] oValues)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection oCon = new MySqlConnection(sConString))
            using (MySqlCommand oCmd = new MySqlCommand("CALL " + sProcedure + "(" + string.Join(",", oValues.Select((o, i) => "@p" + i)) + ")", oCon))
            {
                for (int i = 0; i < oValues.Length; i++)
                {
                    oCmd.Parameters.AddWithValue("@p" + i, oValues[i]);
                }
                new MySqlDataAdapter(oCmd).Fill(ds);
            }
            return ds;
        }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string sConnectionString, bool bIsConString)
        {
            return new Database(sConnectionString);
        }
    }
}
