// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.DbInsertOptions and
// ResultSetOptions.

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Where a result set stands after SqlCeResultSet.Insert.
    /// </summary>
    [Flags]
    public enum DbInsertOptions
    {
        KeepCurrentPosition = 1,
        PositionOnInsertedRow = 2
    }

    /// <summary>
    /// How SqlCeCommand.ExecuteResultSet opens its cursor.
    /// </summary>
    [Flags]
    public enum ResultSetOptions
    {
        Updatable = 2
    }
}
