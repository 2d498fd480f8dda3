// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite: each statement is first
// put into its SQLite form by SqlCeTranslator, and values read back are given the .NET types of
// the SQL CE column types the tables declare.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        // A parameter is '@' and a name, not preceded by another '@' (@@IDENTITY and the like).
        private static readonly Regex ParameterName = new Regex(@"(?<!@)@\w+");
        private static readonly Regex StringLiteral = new Regex(@"'(?:[^']|'')*'");

        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();
        private readonly SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        /// <summary>
        /// SQLite runs every command of a connection in its open transaction, so the transaction
        /// is only kept here.
        /// </summary>
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            Transaction = transaction;
        }

        /// <summary>
        /// Changing the text keeps the parameters already added.
        /// </summary>
        public string CommandText { get; set; }

        public SqlCeTransaction Transaction { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            return Run(command => command == null ? -1 : command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, converted like Fill does; null when there is no row.
        /// </summary>
        public object ExecuteScalar()
        {
            DataTable table = new DataTable();
            Run(command => command == null ? 0 : Load(command, table));
            if (table.Rows.Count == 0 || table.Columns.Count == 0)
                return null;

            return table.Rows[0][0];
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Used by SqlCeDataAdapter.Fill, which opens a closed connection for the call.
        /// </summary>
        internal int Fill(DataTable table, bool openClosedConnection)
        {
            bool opened = false;
            if (openClosedConnection && connection != null && connection.State != ConnectionState.Open)
            {
                connection.Open();
                opened = true;
            }

            try
            {
                return Run(command => command == null ? 0 : Load(command, table));
            }
            finally
            {
                if (opened)
                    connection.Close();
            }
        }

        /// <summary>
        /// Translates the statement, binds its parameters and runs the action on a SQLite command,
        /// or on null when the statement has nothing to do in SQLite. SQLite's errors come out as
        /// SqlCeException.
        /// </summary>
        private T Run<T>(Func<SqliteCommand, T> action)
        {
            if (connection == null)
                throw new InvalidOperationException("The Connection property has not been initialized.");
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command requires an open and available Connection. The connection's current state is " + connection.State + ".");

            try
            {
                string sql = SqlCeTranslator.Translate(CommandText ?? "", connection);
                if (sql == null)
                    return action(null);

                using (SqliteCommand command = connection.CreateSqliteCommand())
                {
                    command.CommandText = sql;
                    Bind(command);
                    return action(command);
                }
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Binds only the parameters the statement names; the others stay in the collection unused.
        /// </summary>
        private void Bind(SqliteCommand command)
        {
            HashSet<string> bound = new HashSet<string>();
            foreach (Match match in ParameterName.Matches(StringLiteral.Replace(command.CommandText, "''")))
            {
                if (!bound.Add(match.Value))
                    continue;

                SqlCeParameter parameter = parameters.Find(match.Value);
                if (parameter == null || parameter.Value == null)
                    throw new SqlCeException("No value was given for the parameter " + match.Value + ".");

                command.Parameters.AddWithValue(match.Value, parameter.Value);
            }
        }

        /// <summary>
        /// Reads all rows into the table, adding any missing column with the .NET type of its
        /// declared type, and returns the number of rows read.
        /// </summary>
        private static int Load(SqliteCommand command, DataTable table)
        {
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                int count = reader.FieldCount;
                string[] typeNames = new string[count];
                bool[] seen = new bool[count];
                List<object[]> rows = new List<object[]>();

                // A column of a table has its declared type from the start. An expression such as
                // COUNT(*) has none, so its type is taken from the first value that is not NULL.
                for (int i = 0; i < count; i++)
                    typeNames[i] = TypeName(reader, i);

                while (reader.Read())
                {
                    object[] values = new object[count];
                    reader.GetValues(values);
                    rows.Add(values);

                    for (int i = 0; i < count; i++)
                    {
                        if (!seen[i] && !(values[i] is DBNull))
                        {
                            typeNames[i] = TypeName(reader, i) ?? typeNames[i];
                            seen[i] = true;
                        }
                    }
                }

                DataColumn[] columns = new DataColumn[count];
                for (int i = 0; i < count; i++)
                {
                    string name = reader.GetName(i);
                    columns[i] = table.Columns.Contains(name) ? table.Columns[name] : table.Columns.Add(name, ClrType(typeNames[i]));
                }

                foreach (object[] values in rows)
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < count; i++)
                        row[columns[i]] = ToClr(values[i], columns[i]);

                    table.Rows.Add(row);
                    row.AcceptChanges();
                }

                return rows.Count;
            }
        }

        private static string TypeName(SqliteDataReader reader, int ordinal)
        {
            try
            {
                return reader.GetDataTypeName(ordinal);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// The .NET type SQL CE gives a column of this declared type. The SQLite names that come
        /// for expressions (INTEGER, REAL, TEXT, BLOB) are mapped too; INTEGER gives Int32 because
        /// SQL CE returns COUNT(*) as int.
        /// </summary>
        private static Type ClrType(string typeName)
        {
            string name = (typeName ?? "").ToLowerInvariant();
            int parenthesis = name.IndexOf('(');
            if (parenthesis >= 0)
                name = name.Substring(0, parenthesis);

            switch (name.Trim())
            {
                case "bit":
                    return typeof(bool);
                case "tinyint":
                    return typeof(byte);
                case "smallint":
                    return typeof(short);
                case "int":
                case "integer":
                    return typeof(int);
                case "bigint":
                    return typeof(long);
                case "real":
                case "float":
                    return typeof(double);
                case "numeric":
                case "decimal":
                case "money":
                    return typeof(decimal);
                case "datetime":
                    return typeof(DateTime);
                case "uniqueidentifier":
                    return typeof(Guid);
                case "binary":
                case "varbinary":
                case "image":
                case "rowversion":
                case "blob":
                    return typeof(byte[]);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Converts what SQLite stored (Int64, Double, String or byte[]) to the column's type; a
        /// bit stored as 0/1 becomes false/true. A value that does not fit gives SqlCeException,
        /// as SQL CE would have refused to store it.
        /// </summary>
        private static object ToClr(object value, DataColumn column)
        {
            Type type = column.DataType;
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (type.IsInstanceOfType(value))
                return value;

            try
            {
                if (type == typeof(bool))
                {
                    string text = value as string;
                    if (text == null)
                        return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;

                    text = text.Trim();
                    return text == "1" || (text != "0" && bool.Parse(text));
                }

                if (type == typeof(Guid))
                    return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());

                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                throw new SqlCeException("The value '" + value + "' of the column " + column.ColumnName + " cannot be read as " + type.Name + ".", ex);
            }
        }
    }
}
