// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeResultSet, an updatable
// cursor over "SELECT * FROM table ...". Its rows are held in memory like a reader's; Insert,
// Update and Delete are written to the table at once by the row's ID.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// An updatable cursor over rows of one table.
    /// </summary>
    public sealed class SqlCeResultSet : SqlCeDataReader
    {
        private readonly SqlCeConnection connection;
        private readonly string table;
        private readonly SortedDictionary<int, object> changed = new SortedDictionary<int, object>();

        internal SqlCeResultSet(SqlCeConnection connection, SqliteCommand command)
            : base(command)
        {
            this.connection = connection;
            table = Regex.Match(command.CommandText, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// An empty new row of this result set's table, for Insert.
        /// </summary>
        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(Names);
        }

        /// <summary>
        /// Changes a column of the current row; Update writes it.
        /// </summary>
        public void SetValue(int ordinal, object value)
        {
            Current[ordinal] = value;
            changed[ordinal] = value;
        }

        /// <summary>
        /// Writes the record as a new row and positions the result set on it, so its generated ID
        /// can be read. Both options position on the new row: the program reads the new ID right
        /// after either.
        /// </summary>
        public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options)
        {
            string sql = "INSERT INTO \"" + table + "\" DEFAULT VALUES";
            if (record.Values.Count > 0)
            {
                sql = "INSERT INTO \"" + table + "\" ("
                    + string.Join(", ", record.Values.Keys.Select(o => "\"" + Names[o] + "\""))
                    + ") VALUES (" + string.Join(", ", record.Values.Keys.Select(o => "@p" + o)) + ")";
            }
            Execute(sql, record.Values, null);

            using (SqlCeCommand select = new SqlCeCommand("SELECT * FROM \"" + table + "\" WHERE ID = last_insert_rowid()", connection))
            {
                Append(select.ExecuteReader().Rows[0]);
            }
            changed.Clear();
        }

        /// <summary>
        /// Writes the changed columns of the current row.
        /// </summary>
        public void Update()
        {
            if (changed.Count == 0)
            {
                return;
            }
            string sql = "UPDATE \"" + table + "\" SET "
                + string.Join(", ", changed.Keys.Select(o => "\"" + Names[o] + "\" = @p" + o))
                + " WHERE ID = @ID";
            Execute(sql, changed, Current[GetOrdinal("ID")]);
            changed.Clear();
        }

        /// <summary>
        /// Deletes the current row; the next Read moves to the row after it.
        /// </summary>
        public void Delete()
        {
            Execute("DELETE FROM \"" + table + "\" WHERE ID = @ID", new Dictionary<int, object>(), Current[GetOrdinal("ID")]);
            Rows.RemoveAt(Position);
            Position--;
            changed.Clear();
        }

        private void Execute(string sql, IEnumerable<KeyValuePair<int, object>> values, object id)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql, connection))
            {
                foreach (KeyValuePair<int, object> value in values)
                {
                    command.Parameters.Add(new SqlCeParameter("@p" + value.Key, value.Value));
                }
                if (id != null)
                {
                    command.Parameters.Add(new SqlCeParameter("@ID", id));
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
