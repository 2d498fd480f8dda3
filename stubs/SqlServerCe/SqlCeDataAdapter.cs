// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite.
using System;
using System.Data;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataAdapter : IDisposable
    {
        private readonly SqlCeCommand selectCommand;

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        /// <summary>
        /// Adds the rows of the select command to the table and returns how many were added. Each
        /// column gets the .NET type its table declares (bit gives Boolean, int Int32, and so on).
        /// A closed connection is opened for the call and closed again, as DbDataAdapter does.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            if (selectCommand == null)
                throw new InvalidOperationException("Fill: SelectCommand property has not been initialized.");

            return selectCommand.Fill(dataTable, true);
        }

        public void Dispose()
        {
        }
    }
}
