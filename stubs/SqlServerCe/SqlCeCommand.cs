// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeCommand runs its SQL text
// through Mono.Data.Sqlite. Readers and result sets take all their rows at their first read, so
// no SQLite statement stays open after a call.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// SQL text with named parameters on one connection.
    /// </summary>
    public sealed class SqlCeCommand : IDisposable
    {
        private readonly string command_text;
        private readonly SqlCeConnection connection;

        public SqlCeCommand(string command_text, SqlCeConnection connection)
        {
            this.command_text = command_text;
            this.connection = connection;
            Parameters = new SqlCeParameterCollection();
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        /// <summary>
        /// Runs a statement that returns no rows and gives the number of rows it changed.
        /// </summary>
        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateSqliteCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a query and returns a forward reader over its rows.
        /// </summary>
        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(CreateSqliteCommand());
        }

        /// <summary>
        /// Runs "SELECT * FROM table ..." and returns an updatable cursor over its rows; the rows
        /// are written back to that table by their ID.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(connection, CreateSqliteCommand());
        }

        internal SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = new SqliteCommand(command_text, connection.Sqlite);
            foreach (SqlCeParameter parameter in Parameters.Items)
            {
                command.Parameters.Add(new SqliteParameter(parameter.Name, parameter.Value));
            }
            return command;
        }

        public void Dispose()
        {
        }
    }
}
