// Stand-in for the Access database engine's OLE DB provider (Microsoft.ACE.OLEDB.12.0 and
// Microsoft.Jet.OLEDB.4.0) behind System.Data.OleDb, which has no engine off Windows. Built into
// UCExport.exe in place of System.Data's OleDb types when not building on Windows. The Access file
// named by the connection string's Data Source is a SQLite database, reached through
// Mono.Data.Sqlite. Only the members that FormMain calls are here.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DataSource(connectionString) }.ConnectionString);
        }

        /// <summary>
        /// The file named by Data Source in an OLE DB connection string.
        /// </summary>
        internal static string DataSource(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public void Open()
        {
            Connection.Open();
        }

        /// <summary>
        /// Lists the tables and views in the OLE DB tables schema: column 2 is TABLE_NAME and column 3
        /// TABLE_TYPE, "TABLE" for a user table. Only OleDbSchemaGuid.Tables is known.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
            {
                throw new ArgumentException($"Schema {schema} is not supported.");
            }
            using (SqliteCommand cmd = new SqliteCommand("SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, name AS TABLE_NAME, CASE WHEN name LIKE 'sqlite%' THEN 'SYSTEM TABLE' ELSE upper(type) END AS TABLE_TYPE FROM sqlite_master WHERE type IN ('table', 'view')", Connection))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataTable tables = new DataTable("Tables");
                tables.Load(reader);
                return tables;
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        readonly SqliteCommand command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            command = new SqliteCommand(commandText, connection.Connection);
        }

        public SqliteParameterCollection Parameters => command.Parameters;

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }
}
