// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeDataAdapter fills a
// DataSet through Mono.Data.Sqlite's adapter.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Fills a DataSet from a query.
    /// </summary>
    public sealed class SqlCeDataAdapter : IDisposable
    {
        public SqlCeDataAdapter(string select_command_text, SqlCeConnection connection)
        {
            SelectCommand = new SqlCeCommand(select_command_text, connection);
        }

        public SqlCeCommand SelectCommand { get; private set; }

        /// <summary>
        /// Adds the rows of the query to the table of that name in the DataSet and gives their
        /// number.
        /// </summary>
        public int Fill(DataSet data_set, string src_table)
        {
            using (SqliteCommand command = SelectCommand.CreateSqliteCommand())
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(command))
            {
                return adapter.Fill(data_set, src_table);
            }
        }

        public void Dispose()
        {
        }
    }
}
