// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeEngine creates an empty
// SQLite file in place of an .sdf database.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Creates database files.
    /// </summary>
    public sealed class SqlCeEngine
    {
        private readonly string connection_string;

        public SqlCeEngine(string connection_string)
        {
            this.connection_string = connection_string;
        }

        /// <summary>
        /// Creates the empty database file named by the connection string's Data Source.
        /// </summary>
        public void CreateDatabase()
        {
            SqliteConnection.CreateFile(new SqliteConnectionStringBuilder(connection_string).DataSource);
        }
    }
}
