// Stand-in for SQL Server CE over SQLite: System.Data.SqlServerCe.SqlCeParameter and
// SqlCeParameterCollection, the named values of a command.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A named value of a command; the name carries its "@".
    /// </summary>
    public sealed class SqlCeParameter
    {
        internal readonly string Name;
        internal readonly object Value;

        public SqlCeParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    /// <summary>
    /// The parameters of a command, bound by name when it runs.
    /// </summary>
    public sealed class SqlCeParameterCollection
    {
        internal readonly List<SqlCeParameter> Items = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            Items.Add(parameter);
            return parameter;
        }
    }
}
