using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;

namespace _Common.Survey.ApplicationData
{
    /// <summary>
    /// One table of the project database (App.Data.Segments, App.Data.Calibrations, ...): readers
    /// and updatable result sets by ID or by index, and typed column access by name. Columns are
    /// looked up on the reader or record passed in, so an accessor can be used with a reader of
    /// another table.
    /// </summary>
    internal class DataTableAccess
    {
        #region Fields

        private readonly ApplicationData Data;

        /// <summary>
        /// The table's name in the database.
        /// </summary>
        internal readonly string TableName;

        /// <summary>
        /// The digits that stand for this table in remark references: TableID + row ID gives a
        /// remark's XRef_ID, for example "3" + "15" gives 315.
        /// </summary>
        internal readonly string TableID;

        // Columns of each index used, read from the schema once.
        private readonly Dictionary<string, string[]> IndexColumns = new Dictionary<string, string[]>();

        #endregion Fields

        internal DataTableAccess(ApplicationData data, string table_name, string table_id)
        {
            Data = data;
            TableName = table_name;
            TableID = table_id;
        }

        #region Readers and Result Sets

        /// <summary>
        /// All rows in ID order.
        /// </summary>
        internal SqlCeDataReader CreatePrimaryDataReader()
        {
            return CreateCommand("", new object[0], "").ExecuteReader();
        }

        /// <summary>
        /// The row with this ID; empty when there is none (also for "" or "-1").
        /// </summary>
        internal SqlCeDataReader CreatePrimaryDataReader(string id)
        {
            return CreateCommand(" WHERE ID = @p0", new object[] { id }, "").ExecuteReader();
        }

        internal SqlCeDataReader CreatePrimaryDataReader(int id)
        {
            return CreatePrimaryDataReader(id.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// All rows in ID order, updatable; new rows are inserted through it.
        /// </summary>
        internal SqlCeResultSet CreatePrimaryResultSet()
        {
            return CreateCommand("", new object[0], "").ExecuteResultSet(ResultSetOptions.Updatable);
        }

        /// <summary>
        /// The row with this ID, updatable. When there is no such row the result set is empty but
        /// new rows can still be inserted through it.
        /// </summary>
        internal SqlCeResultSet CreatePrimaryResultSet(string id)
        {
            return CreateCommand(" WHERE ID = @p0", new object[] { id }, "").ExecuteResultSet(ResultSetOptions.Updatable);
        }

        internal SqlCeResultSet CreatePrimaryResultSet(int id)
        {
            return CreatePrimaryResultSet(id.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The rows whose index columns equal the key values, in index order and then in ID
        /// order. Example: ("IDX_Setup_IDAndPoint_ID", 4, 17).
        /// </summary>
        internal SqlCeDataReader CreateDataReader(string index_name, params object[] key)
        {
            return CreateIndexCommand(index_name, key).ExecuteReader();
        }

        /// <summary>
        /// The rows whose index key lies between range_start and range_end, both included, in
        /// index order. Example: ("IDX_PrefixAndSuffix", {"P", 5}, {"P", 10}) gives P5 to P10.
        /// </summary>
        internal SqlCeDataReader CreateDataReader(string index_name, object[] range_start, object[] range_end)
        {
            string[] columns = GetIndexColumns(index_name);
            string key = "(" + string.Join(", ", columns) + ")";
            string start = "(" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            string end = "(" + string.Join(", ", columns.Select((c, i) => "@p" + (columns.Length + i))) + ")";
            return CreateCommand(" WHERE " + key + " BETWEEN " + start + " AND " + end,
                range_start.Concat(range_end).ToArray(), string.Join(", ", columns) + ", ").ExecuteReader();
        }

        /// <summary>
        /// The updatable rows whose index columns equal the key values, in index order and then in
        /// ID order; new rows can be inserted through it.
        /// </summary>
        internal SqlCeResultSet CreateResultSet(string index_name, params object[] key)
        {
            return CreateIndexCommand(index_name, key).ExecuteResultSet(ResultSetOptions.Updatable);
        }

        private SqlCeCommand CreateIndexCommand(string index_name, object[] key)
        {
            string[] columns = GetIndexColumns(index_name);
            return CreateCommand(" WHERE " + string.Join(" AND ", columns.Select((c, i) => c + " = @p" + i)),
                key, string.Join(", ", columns) + ", ");
        }

        /// <summary>
        /// SELECT * from this table with the given condition, ordered by the given columns and
        /// then by ID.
        /// </summary>
        private SqlCeCommand CreateCommand(string where, object[] values, string order)
        {
            return Data.CreateCommand("SELECT * FROM " + TableName + where + " ORDER BY " + order + "ID", values);
        }

        /// <summary>
        /// The columns of an index as the schema declares it: index "IDX_Prefix" of PointList is
        /// "PointList_IDX_Prefix".
        /// </summary>
        private string[] GetIndexColumns(string index_name)
        {
            string[] columns;
            if (!IndexColumns.TryGetValue(index_name, out columns))
            {
                SqlCeDataReader reader = Data.CreateCommand("PRAGMA index_info(" + TableName + "_" + index_name + ")", new object[0]).ExecuteReader();
                List<string> names = new List<string>();
                while (Data.Read(reader))
                {
                    names.Add(reader.GetString(reader.GetOrdinal("name")));
                }
                if (names.Count == 0)
                {
                    throw new ArgumentException("Unknown index " + index_name + " of " + TableName + ".");
                }
                columns = names.ToArray();
                IndexColumns[index_name] = columns;
            }
            return columns;
        }

        #endregion Readers and Result Sets

        #region Get Column Values

        /// <summary>
        /// The column as text; "" when it is NULL. Numbers are written with '.', dates as the
        /// device shows them.
        /// </summary>
        internal string GetString(SqlCeDataReader reader, string column)
        {
            object value = reader[column];
            if (value is DateTime)
            {
                return value.ToString();
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column as a number; 0 when it is NULL.
        /// </summary>
        internal int GetInt32(SqlCeDataReader reader, string column)
        {
            return GetInt32(reader, column, 0);
        }

        /// <summary>
        /// The column as a number; default_value when it is NULL.
        /// </summary>
        internal int GetInt32(SqlCeDataReader reader, string column, int default_value)
        {
            object value = reader[column];
            return value is DBNull ? default_value : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        internal double GetDouble(SqlCeDataReader reader, string column)
        {
            return GetDouble(reader, column, 0);
        }

        internal double GetDouble(SqlCeDataReader reader, string column, double default_value)
        {
            object value = reader[column];
            return value is DBNull ? default_value : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column as a flag; false when it is NULL.
        /// </summary>
        internal bool GetBoolean(SqlCeDataReader reader, string column)
        {
            object value = reader[column];
            return !(value is DBNull) && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The column as a date; DateTime.MinValue when it is NULL.
        /// </summary>
        internal DateTime GetDateTime(SqlCeDataReader reader, string column)
        {
            object value = reader[column];
            return value is DBNull ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.CurrentCulture);
        }

        #endregion Get Column Values

        #region Set Column Values

        // Each value is set on the current row of a result set (written by its Update) or on a new
        // record (written by Insert). "" and null set the column to NULL, and so does blank text for a
        // number or a date.

        internal void SetString(SqlCeResultSet target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsText(value));
        }

        internal void SetString(SqlCeUpdatableRecord target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsText(value));
        }

        internal void SetInteger(SqlCeResultSet target, string column, int value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        internal void SetInteger(SqlCeUpdatableRecord target, string column, int value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        /// <summary>
        /// Sets a whole number given as text, which may exceed Int32 (remark references).
        /// </summary>
        internal void SetInteger(SqlCeResultSet target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsInteger(value));
        }

        internal void SetInteger(SqlCeUpdatableRecord target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsInteger(value));
        }

        internal void SetDouble(SqlCeResultSet target, string column, double value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        internal void SetDouble(SqlCeUpdatableRecord target, string column, double value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        /// <summary>
        /// Sets a number given as text with '.' decimals.
        /// </summary>
        internal void SetDouble(SqlCeResultSet target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsDouble(value));
        }

        internal void SetDouble(SqlCeUpdatableRecord target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsDouble(value));
        }

        internal void SetBoolean(SqlCeResultSet target, string column, bool value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        internal void SetBoolean(SqlCeUpdatableRecord target, string column, bool value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        internal void SetDateTime(SqlCeResultSet target, string column, DateTime value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        internal void SetDateTime(SqlCeUpdatableRecord target, string column, DateTime value)
        {
            target.SetValue(target.GetOrdinal(column), value);
        }

        /// <summary>
        /// Sets a date given as text the way the device writes it (DateTime.Now.ToString()).
        /// </summary>
        internal void SetDateTime(SqlCeResultSet target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsDate(value));
        }

        internal void SetDateTime(SqlCeUpdatableRecord target, string column, string value)
        {
            target.SetValue(target.GetOrdinal(column), AsDate(value));
        }

        private static object AsText(string value)
        {
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        private static object AsInteger(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? (object)DBNull.Value : long.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        private static object AsDouble(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? (object)DBNull.Value : double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static object AsDate(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? (object)DBNull.Value : DateTime.Parse(value, CultureInfo.CurrentCulture);
        }

        #endregion Set Column Values
    }
}
