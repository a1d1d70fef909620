using System;
using System.Data.SqlServerCe;

namespace _Common.Survey.ApplicationData
{
    /// <summary>Placeholder declaration; its behaviour is the work of an open issue.</summary>
    internal class DataTableAccess
    {
        internal string TableID;
        internal SqlCeDataReader CreatePrimaryDataReader() { throw new NotImplementedException(); }
        internal SqlCeDataReader CreatePrimaryDataReader(string id) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreatePrimaryDataReader(int id) { throw new NotImplementedException(); }
        internal SqlCeResultSet CreatePrimaryResultSet() { throw new NotImplementedException(); }
        internal SqlCeResultSet CreatePrimaryResultSet(string id) { throw new NotImplementedException(); }
        internal SqlCeResultSet CreatePrimaryResultSet(int id) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(string index_name, string value) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(string index_name, int value) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(string index_name, object[] key) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(string index_name, int value1, int value2) { throw new NotImplementedException(); }
        internal SqlCeDataReader CreateDataReader(string index_name, object[] range_start, object[] range_end) { throw new NotImplementedException(); }
        internal SqlCeResultSet CreateResultSet(string index_name, int value) { throw new NotImplementedException(); }
        internal SqlCeResultSet CreateResultSet(string index_name, object[] key) { throw new NotImplementedException(); }
        internal SqlCeResultSet CreateResultSet(string index_name, int value1, int value2) { throw new NotImplementedException(); }
        internal string GetString(SqlCeDataReader reader, string column) { throw new NotImplementedException(); }
        internal int GetInt32(SqlCeDataReader reader, string column) { throw new NotImplementedException(); }
        internal int GetInt32(SqlCeDataReader reader, string column, int default_value) { throw new NotImplementedException(); }
        internal double GetDouble(SqlCeDataReader reader, string column) { throw new NotImplementedException(); }
        internal double GetDouble(SqlCeDataReader reader, string column, double default_value) { throw new NotImplementedException(); }
        internal bool GetBoolean(SqlCeDataReader reader, string column) { throw new NotImplementedException(); }
        internal DateTime GetDateTime(SqlCeDataReader reader, string column) { throw new NotImplementedException(); }
        internal void SetString(SqlCeUpdatableRecord record, string column, string value) { throw new NotImplementedException(); }
        internal void SetString(SqlCeResultSet record, string column, string value) { throw new NotImplementedException(); }
        internal void SetInteger(SqlCeUpdatableRecord record, string column, string value) { throw new NotImplementedException(); }
        internal void SetInteger(SqlCeUpdatableRecord record, string column, int value) { throw new NotImplementedException(); }
        internal void SetInteger(SqlCeResultSet record, string column, string value) { throw new NotImplementedException(); }
        internal void SetInteger(SqlCeResultSet record, string column, int value) { throw new NotImplementedException(); }
        internal void SetDouble(SqlCeUpdatableRecord record, string column, string value) { throw new NotImplementedException(); }
        internal void SetDouble(SqlCeUpdatableRecord record, string column, double value) { throw new NotImplementedException(); }
        internal void SetDouble(SqlCeResultSet record, string column, string value) { throw new NotImplementedException(); }
        internal void SetDouble(SqlCeResultSet record, string column, double value) { throw new NotImplementedException(); }
        internal void SetBoolean(SqlCeUpdatableRecord record, string column, bool value) { throw new NotImplementedException(); }
        internal void SetBoolean(SqlCeResultSet record, string column, bool value) { throw new NotImplementedException(); }
        internal void SetDateTime(SqlCeUpdatableRecord record, string column, string value) { throw new NotImplementedException(); }
        internal void SetDateTime(SqlCeUpdatableRecord record, string column, DateTime value) { throw new NotImplementedException(); }
        internal void SetDateTime(SqlCeResultSet record, string column, string value) { throw new NotImplementedException(); }
        internal void SetDateTime(SqlCeResultSet record, string column, DateTime value) { throw new NotImplementedException(); }
    }
}
