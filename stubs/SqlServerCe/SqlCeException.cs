// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite.
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Thrown for every error of the database engine: SQLite's own errors are wrapped in it, and
    /// so are the errors the stand-in detects itself (a missing parameter, a value that does not
    /// fit its column type, a database file that already exists). Like SQL CE's own, it is a
    /// DbException.
    /// </summary>
    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }

        public SqlCeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
