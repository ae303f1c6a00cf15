// Stand-in for ADOX, the COM library for Access's DDL, which does not exist off Windows. Built
// into UCExport.exe when not building on Windows. Catalog.Create makes the empty database file
// that the OleDb stand-in beside it (OleDb.cs) opens as SQLite.
using System.Data.OleDb;
using Mono.Data.Sqlite;

namespace ADOX
{
    public class Catalog
    {
        /// <summary>
        /// Creates the empty database file named by the connection string's Data Source.
        /// </summary>
        public void Create(string connectionString)
        {
            SqliteConnection.CreateFile(OleDbConnection.DataSource(connectionString));
        }
    }
}
