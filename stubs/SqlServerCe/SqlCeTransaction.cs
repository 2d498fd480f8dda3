// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite.
using System;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A SQLite transaction on the connection. Every command run on that connection until Commit
    /// or Rollback takes part in it; what is not committed is rolled back by Dispose.
    /// </summary>
    public class SqlCeTransaction : IDisposable
    {
        private readonly SqliteTransaction transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            this.transaction = transaction;
        }

        /// <summary>
        /// The SQLite transaction while it is still open, else null.
        /// </summary>
        internal SqliteTransaction Open
        {
            get { return transaction.Connection == null ? null : transaction; }
        }

        public void Commit()
        {
            Run(transaction.Commit);
        }

        public void Rollback()
        {
            Run(transaction.Rollback);
        }

        public void Dispose()
        {
            transaction.Dispose();
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException ex)
            {
                throw new SqlCeException(ex.Message, ex);
            }
        }
    }
}
