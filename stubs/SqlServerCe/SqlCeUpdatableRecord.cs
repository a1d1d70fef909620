// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeUpdatableRecord, the
// values of a new row before SqlCeResultSet.Insert writes it.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A new row of a result set's table; only the columns that were set are written.
    /// </summary>
    public sealed class SqlCeUpdatableRecord
    {
        private readonly string[] names;
        internal readonly SortedDictionary<int, object> Values = new SortedDictionary<int, object>();

        internal SqlCeUpdatableRecord(string[] names)
        {
            this.names = names;
        }

        public int GetOrdinal(string name)
        {
            return SqlCeDataReader.Ordinal(names, name);
        }

        public void SetValue(int ordinal, object value)
        {
            Values[ordinal] = value;
        }
    }
}
