// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite: the .sdf file named by
// Data Source becomes a SQLite database file. SQLite has no password of its own, so the Password
// of the connection string is ignored and the file is not encrypted.
using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly string dataSource;
        private SqlCeTransaction transaction;

        /// <summary>
        /// Takes the program's own form, "Data Source = file.sdf; Password = admin", with or
        /// without spaces around '='.
        /// </summary>
        public SqlCeConnection(string connectionString)
        {
            dataSource = GetDataSource(connectionString);
            // ReadWrite, not ReadWriteCreate: as with SQL CE, opening a missing file fails
            // instead of making an empty database.
            connection = new SqliteConnection(BuildConnectionString(dataSource, SqliteOpenMode.ReadWrite));
        }

        public ConnectionState State
        {
            get { return connection.State; }
        }

        public void Open()
        {
            if (dataSource == null)
                throw new SqlCeException("The connection string has no Data Source.");

            try
            {
                connection.Open();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message + " [ Data Source = " + dataSource + " ]", ex);
            }
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand("", this);
        }

        public SqlCeTransaction BeginTransaction()
        {
            try
            {
                transaction = new SqlCeTransaction(connection.BeginTransaction());
                return transaction;
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }

        /// <summary>
        /// A SQLite command on this connection, in its open transaction if there is one, as
        /// SQLite requires.
        /// </summary>
        internal SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = connection.CreateCommand();
            command.Transaction = transaction == null ? null : transaction.Open;
            return command;
        }

        /// <summary>
        /// The value of the Data Source key, or null when there is none. Other keys are ignored.
        /// </summary>
        internal static string GetDataSource(string connectionString)
        {
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                    continue;

                if (string.Equals(part.Substring(0, equals).Trim(), "Data Source", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(equals + 1).Trim().Trim('"', '\'');
            }

            return null;
        }

        /// <summary>
        /// Pooling is off so that Close releases the file, as SQL CE does.
        /// </summary>
        internal static string BuildConnectionString(string file, SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = file ?? "";
            builder.Mode = mode;
            builder.Pooling = false;
            return builder.ToString();
        }
    }
}
