// Stands in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry here
// serves. The work is handed on to SQLite through Microsoft.Data.Sqlite; this class puts the
// statements SQLite would refuse or get wrong into their SQLite form and passes all others on as
// they are.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeTranslator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        // A table, column or constraint name: [bracketed], "quoted" or plain.
        private const string Name = @"(\[[^\]]+\]|""[^""]+""|\w+)";

        // ALTER TABLE t ADD CONSTRAINT c PRIMARY KEY (cols) | UNIQUE (cols)
        private static readonly Regex AddConstraint = new Regex(@"^\s*ALTER\s+TABLE\s*" + Name + @"\s*ADD\s+CONSTRAINT\s*" + Name + @"\s*(PRIMARY\s+KEY|UNIQUE)\s*(?:NONCLUSTERED|CLUSTERED)?\s*\(([^)]*)\)\s*;?\s*$", Options);

        // ALTER TABLE t ALTER COLUMN c type
        private static readonly Regex AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s*" + Name + @"\s*ALTER\s+COLUMN\s*" + Name, Options);

        private static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\b", Options);
        private static readonly Regex AddColumn = new Regex(@"^\s*ALTER\s+TABLE\s*" + Name + @"\s*ADD\s", Options);

        // An IDENTITY(1,1) column, which is always the table's key in the program.
        private static readonly Regex Identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", Options);

        // A character column right after '(' or ',' (CREATE TABLE) or ADD (ALTER TABLE).
        private static readonly Regex TextColumn = new Regex(@"((?:[(,]|\bADD\s)\s*" + Name + @"\s+(?>(?:nvarchar|nchar|ntext|varchar|char|text)\b(?:\s*\(\s*(?:\d+|max)\s*\))?))(?!\s*COLLATE)", Options);

        // An int or smallint column (not the IDENTITY key, which is INTEGER by then), placed as
        // TextColumn is.
        private static readonly Regex IntegerColumn = new Regex(@"((?:[(,]|\bADD\s)\s*" + Name + @"\s+(int|smallint)\b)", Options);

        private static readonly Regex InformationSchemaTables = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*TABLES\b", Options);
        private static readonly Regex InformationSchemaColumns = new Regex(@"\bINFORMATION_SCHEMA\s*\.\s*COLUMNS\b", Options);

        // The views of SQL CE's INFORMATION_SCHEMA that the program reads, built from SQLite's
        // catalogue under the same column names. Names compare without case, as in SQL CE.
        private const string TablesQuery =
            "(SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, 'TABLE' AS TABLE_TYPE " +
            "FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!')";

        private const string ColumnsQuery =
            "(SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, " +
            "p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.\"notnull\" WHEN 0 THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, " +
            "p.type AS DATA_TYPE FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!')";

        /// <summary>
        /// The statement in its SQLite form, or null when it has nothing left to do in SQLite.
        /// </summary>
        internal static string Translate(string sql, SqlCeConnection connection)
        {
            Match match = AddConstraint.Match(sql);
            if (match.Success)
                return TranslateAddConstraint(match, connection);

            match = AlterColumn.Match(sql);
            if (match.Success)
            {
                // SQLite ignores lengths, so widening a column (the program's only use) changes
                // nothing. The column must exist, as in SQL CE.
                string table = Unquote(match.Groups[1].Value);
                string column = Unquote(match.Groups[2].Value);
                foreach (KeyValuePair<string, int> existing in TableInfo(connection, table))
                {
                    if (string.Equals(existing.Key, column, StringComparison.OrdinalIgnoreCase))
                        return null;
                }

                throw new SqlCeException("The column " + column + " does not exist in the table " + table + ".");
            }

            sql = InformationSchemaTables.Replace(sql, TablesQuery);
            sql = InformationSchemaColumns.Replace(sql, ColumnsQuery);

            if (CreateTable.IsMatch(sql))
            {
                // The IDENTITY column becomes SQLite's own key: AUTOINCREMENT numbers from 1 and,
                // like IDENTITY, does not reuse the numbers of deleted rows.
                sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
                sql = TextColumn.Replace(sql, "$1 COLLATE NOCASE");
                sql = IntegerColumn.Replace(sql, IntegerCheck);
            }
            else if (AddColumn.IsMatch(sql))
            {
                sql = TextColumn.Replace(sql, "$1 COLLATE NOCASE");
                sql = IntegerColumn.Replace(sql, IntegerCheck);
            }

            return sql;
        }

        /// <summary>
        /// SQLite stores any value in any column, where SQL CE refuses one that is not a whole
        /// number in the column's range. SQLite turns a numeric string into an integer before the
        /// check, and a NULL passes it, as NOT NULL decides those.
        /// </summary>
        private static string IntegerCheck(Match match)
        {
            string range = match.Groups[3].Value.Equals("smallint", StringComparison.OrdinalIgnoreCase) ? "-32768 AND 32767" : "-2147483648 AND 2147483647";
            return match.Groups[1].Value + " CHECK (typeof(" + match.Groups[2].Value + ") IN ('integer', 'null') AND " + match.Groups[2].Value + " BETWEEN " + range + ")";
        }

        /// <summary>
        /// SQLite cannot add constraints to a table. A key or unique constraint on the column that
        /// is already the table's key (the IDENTITY column) is kept by that key; any other unique
        /// constraint becomes a unique index under the constraint's name, which SQLite enforces
        /// the same way.
        /// </summary>
        private static string TranslateAddConstraint(Match match, SqlCeConnection connection)
        {
            string table = Unquote(match.Groups[1].Value);
            List<string> key = new List<string>();
            List<KeyValuePair<string, int>> info = TableInfo(connection, table);
            if (info.Count == 0)
                throw new SqlCeException("The table " + table + " does not exist.");

            foreach (KeyValuePair<string, int> column in info)
            {
                if (column.Value > 0)
                    key.Add(column.Key);
            }

            List<string> columns = new List<string>();
            foreach (string column in match.Groups[4].Value.Split(','))
                columns.Add(Unquote(column.Trim()));

            bool sameAsKey = key.Count == columns.Count;
            for (int i = 0; sameAsKey && i < key.Count; i++)
                sameAsKey = string.Equals(key[i], columns[i], StringComparison.OrdinalIgnoreCase);

            if (sameAsKey)
                return null;

            if (match.Groups[3].Value.StartsWith("P", StringComparison.OrdinalIgnoreCase))
            {
                throw new SqlCeException(key.Count > 0
                    ? "The table " + table + " already has a primary key."
                    : "SQLite cannot add a primary key to the existing table " + table + "; declare the key column int IDENTITY(1,1).");
            }

            return "CREATE UNIQUE INDEX " + match.Groups[2].Value + " ON " + match.Groups[1].Value + " (" + match.Groups[4].Value + ")";
        }

        /// <summary>
        /// The table's columns, each with its place in the primary key (0 when not in it), the
        /// key's columns last and in key order; empty when there is no such table.
        /// </summary>
        private static List<KeyValuePair<string, int>> TableInfo(SqlCeConnection connection, string table)
        {
            List<KeyValuePair<string, int>> columns = new List<KeyValuePair<string, int>>();
            using (SqliteCommand command = connection.CreateSqliteCommand())
            {
                command.CommandText = "SELECT name, pk FROM pragma_table_info(@table) ORDER BY pk, cid";
                command.Parameters.AddWithValue("@table", table);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(new KeyValuePair<string, int>(reader.GetString(0), reader.GetInt32(1)));
                }
            }

            return columns;
        }

        private static string Unquote(string name)
        {
            if (name.Length >= 2 && (name[0] == '[' || name[0] == '"'))
                return name.Substring(1, name.Length - 2);

            return name;
        }
    }
}
