// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A name and a value; the value is handed to SQLite as it is when the command runs.
    /// </summary>
    public class SqlCeParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Keeps the parameters in the order they were added. A command binds only those whose names
    /// appear in its statement, so leftovers from an earlier statement do no harm.
    /// </summary>
    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter(parameterName, value);
            items.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// The first parameter with this name, compared without case and with or without the
        /// leading '@'; null when there is none.
        /// </summary>
        internal SqlCeParameter Find(string name)
        {
            foreach (SqlCeParameter parameter in items)
            {
                string own = parameter.ParameterName ?? "";
                if (!own.StartsWith("@"))
                    own = "@" + own;

                if (string.Equals(own, name, StringComparison.OrdinalIgnoreCase))
                    return parameter;
            }

            return null;
        }
    }
}
