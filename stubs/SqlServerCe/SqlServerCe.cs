// Placeholder declarations of the SQL Server CE types the program names; the working
// replacement over SQLite is the work of an open issue.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine { }

    public sealed class SqlCeConnection { }

    public sealed class SqlCeParameter
    {
        public SqlCeParameter(string name, object value) { }
    }

    public sealed class SqlCeParameterCollection
    {
        public SqlCeParameter Add(SqlCeParameter parameter) { throw new NotImplementedException(); }
    }

    public sealed class SqlCeCommand
    {
        public SqlCeParameterCollection Parameters { get { throw new NotImplementedException(); } }
    }

    public sealed class SqlCeDataAdapter : IDisposable
    {
        public SqlCeDataAdapter(string select_sql, SqlCeConnection connection) { throw new NotImplementedException(); }
        public SqlCeCommand SelectCommand { get { throw new NotImplementedException(); } }
        public int Fill(DataSet data_set, string src_table) { throw new NotImplementedException(); }
        public void Dispose() { }
    }

    [Flags]
    public enum DbInsertOptions { KeepCurrentPosition = 1, PositionOnInsertedRow = 2 }

    public sealed class SqlCeUpdatableRecord { }

    public class SqlCeDataReader : DbDataReader
    {
        public override bool Read() { throw new NotImplementedException(); }
        public override bool HasRows { get { throw new NotImplementedException(); } }
        public override object this[int ordinal] { get { throw new NotImplementedException(); } }
        public override object this[string name] { get { throw new NotImplementedException(); } }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { throw new NotImplementedException(); } }
        public override bool IsClosed { get { throw new NotImplementedException(); } }
        public override int RecordsAffected { get { return -1; } }
        public override bool GetBoolean(int ordinal) { throw new NotImplementedException(); }
        public override byte GetByte(int ordinal) { throw new NotImplementedException(); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { throw new NotImplementedException(); }
        public override char GetChar(int ordinal) { throw new NotImplementedException(); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { throw new NotImplementedException(); }
        public override string GetDataTypeName(int ordinal) { throw new NotImplementedException(); }
        public override DateTime GetDateTime(int ordinal) { throw new NotImplementedException(); }
        public override decimal GetDecimal(int ordinal) { throw new NotImplementedException(); }
        public override double GetDouble(int ordinal) { throw new NotImplementedException(); }
        public override IEnumerator GetEnumerator() { throw new NotImplementedException(); }
        public override Type GetFieldType(int ordinal) { throw new NotImplementedException(); }
        public override float GetFloat(int ordinal) { throw new NotImplementedException(); }
        public override Guid GetGuid(int ordinal) { throw new NotImplementedException(); }
        public override short GetInt16(int ordinal) { throw new NotImplementedException(); }
        public override int GetInt32(int ordinal) { throw new NotImplementedException(); }
        public override long GetInt64(int ordinal) { throw new NotImplementedException(); }
        public override string GetName(int ordinal) { throw new NotImplementedException(); }
        public override int GetOrdinal(string name) { throw new NotImplementedException(); }
        public override string GetString(int ordinal) { throw new NotImplementedException(); }
        public override object GetValue(int ordinal) { throw new NotImplementedException(); }
        public override int GetValues(object[] values) { throw new NotImplementedException(); }
        public override bool IsDBNull(int ordinal) { throw new NotImplementedException(); }
        public override bool NextResult() { return false; }
    }

    public class SqlCeResultSet : SqlCeDataReader
    {
        public SqlCeUpdatableRecord CreateRecord() { throw new NotImplementedException(); }
        public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options) { throw new NotImplementedException(); }
        public void Update() { throw new NotImplementedException(); }
        public void Delete() { throw new NotImplementedException(); }
    }
}
