// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite; the database is a SQLite
// file under the .sdf name, and the Password of the connection string is ignored.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string dataSource;

        public SqlCeEngine(string connectionString)
        {
            dataSource = SqlCeConnection.GetDataSource(connectionString);
        }

        /// <summary>
        /// Creates an empty database file. Like SQL CE it fails when the file already exists.
        /// </summary>
        public void CreateDatabase()
        {
            if (dataSource == null)
                throw new SqlCeException("The connection string has no Data Source.");
            if (File.Exists(dataSource))
                throw new SqlCeException("The database file already exists. [ Data Source = " + dataSource + " ]");

            try
            {
                using (SqliteConnection connection = new SqliteConnection(SqlCeConnection.BuildConnectionString(dataSource, SqliteOpenMode.ReadWriteCreate)))
                {
                    connection.Open();
                    // Writing the version number gives the file its SQLite header at once.
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "PRAGMA user_version = 1";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message + " [ Data Source = " + dataSource + " ]", ex);
            }
        }

        public void Dispose()
        {
        }
    }
}
