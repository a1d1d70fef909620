// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeConnection, an open .sdf
// file that is an SQLite database, through Mono.Data.Sqlite.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file, given as "Data Source=path". No statement stays open
    /// between calls, so the open file can be copied at any time.
    /// </summary>
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        public SqlCeConnection(string connection_string)
        {
            Sqlite = new SqliteConnection(connection_string);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }
}
