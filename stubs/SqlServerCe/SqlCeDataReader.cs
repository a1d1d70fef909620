// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeDataReader takes all the
// rows of its query into memory at its first read, so any number of readers can be open on one
// connection while others write, and no SQLite statement stays open.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A forward reader over the rows of a query.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        internal readonly string[] Names;
        private readonly Type[] types;
        // The query, until its rows are taken.
        private SqliteCommand command;
        private List<object[]> rows;
        internal int Position = -1;
        private bool closed;

        /// <summary>
        /// Takes the reader over the command, which it disposes; the query runs at the first read.
        /// </summary>
        internal SqlCeDataReader(SqliteCommand command)
        {
            this.command = command;
            using (SqliteDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                Names = new string[reader.FieldCount];
                types = new Type[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Names[i] = reader.GetName(i);
                    types[i] = reader.GetFieldType(i);
                }
            }
        }

        /// <summary>
        /// The rows of the query, run at the first use.
        /// </summary>
        internal List<object[]> Rows
        {
            get
            {
                if (rows == null)
                {
                    rows = new List<object[]>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                    DropCommand();
                }
                return rows;
            }
        }

        /// <summary>
        /// Adds a row written through this reader and stands on it. Before the first read the
        /// query is not run any more: the reader then holds only the rows added.
        /// </summary>
        internal void Append(object[] row)
        {
            if (rows == null)
            {
                rows = new List<object[]>();
                DropCommand();
            }
            rows.Add(row);
            Position = rows.Count - 1;
        }

        private void DropCommand()
        {
            command.Dispose();
            command = null;
        }

        /// <summary>
        /// The values of the current row.
        /// </summary>
        internal object[] Current
        {
            get
            {
                if (Position < 0 || Position >= Rows.Count)
                {
                    throw new InvalidOperationException("No data exists for the row/column.");
                }
                return Rows[Position];
            }
        }

        /// <summary>
        /// The position of a column in names, ignoring case.
        /// </summary>
        internal static int Ordinal(string[] names, string name)
        {
            int ordinal = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
            {
                throw new IndexOutOfRangeException(name);
            }
            return ordinal;
        }

        public override bool Read()
        {
            if (Position < Rows.Count)
            {
                Position++;
            }
            return Position < Rows.Count;
        }

        public override bool HasRows
        {
            get { return Rows.Count > 0; }
        }

        public override void Close()
        {
            if (command != null)
            {
                DropCommand();
            }
            closed = true;
        }

        public override bool IsClosed
        {
            get { return closed; }
        }

        public override int FieldCount
        {
            get { return Names.Length; }
        }

        public override int GetOrdinal(string name)
        {
            return Ordinal(Names, name);
        }

        public override object GetValue(int ordinal)
        {
            return Current[ordinal];
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            Array.Copy(Current, values, count);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            return GetValue(ordinal) is DBNull;
        }

        public override string GetName(int ordinal)
        {
            return Names[ordinal];
        }

        public override Type GetFieldType(int ordinal)
        {
            return types[ordinal];
        }

        public override string GetDataTypeName(int ordinal)
        {
            return types[ordinal].Name;
        }

        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override byte GetByte(int ordinal)
        {
            return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override char GetChar(int ordinal)
        {
            return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override float GetFloat(int ordinal)
        {
            return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override short GetInt16(int ordinal)
        {
            return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override long GetInt64(int ordinal)
        {
            return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override string GetString(int ordinal)
        {
            return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        public override Guid GetGuid(int ordinal)
        {
            return (Guid)GetValue(ordinal);
        }

        /// <summary>
        /// Throws NotSupportedException in this stub, whereas the SQL Server CE reader copies the
        /// bytes of a binary column into the buffer.
        /// </summary>
        public override long GetBytes(int ordinal, long data_offset, byte[] buffer, int buffer_offset, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws in this stub, whereas the SQL Server CE reader copies characters of a text column
        /// into the buffer.
        /// </summary>
        public override long GetChars(int ordinal, long data_offset, char[] buffer, int buffer_offset, int length)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws in this stub, whereas the SQL Server CE reader returns a DataTable describing the
        /// result's columns.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            throw new NotSupportedException();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        public override bool NextResult()
        {
            return false;
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int RecordsAffected
        {
            get { return -1; }
        }
    }
}
