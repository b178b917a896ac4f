// Replaces the maker's schema updater (bsd_database_updates.DbUpdates): CheckVersion reads the schema file that ships
// with the add-in (Database\Schema.tsv: table, column, kind, default) and creates, in the SQL dialect of the
// connection's provider (Access or SQL Server), each table and column of it that the database lacks; into a table it
// creates it inserts that table's reference rows (Database\ReferenceRows.tsv). PorFstatus tells whether that succeeded;
// an error is thrown to the caller.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

[assembly: System.Runtime.Versioning.SupportedOSPlatform("windows")]

namespace bsd_database_updates
{
    public class DbUpdates
    {
        public enum BSD_Platform
        {
            bsdplatform_SQLServer,
            Access
        }

        public BSD_Platform Platform { get; set; }
        public bool PorFstatus { get; private set; }

        public void CheckVersion(ADODB.Connection connection, string connectionString, string version, string schemaName)
        {
            PorFstatus = false;
            if (connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                connection.Open(connectionString);
            bool access = IsAccess(connection.Db.Provider, Platform);
            string schema = !access && !string.IsNullOrEmpty(schemaName) ? schemaName : null;
            object[] tableRestrictions = { null, schema, null, "TABLE" };
            HashSet<string> tables = new HashSet<string>(connection.Db.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, tableRestrictions).Rows
                .Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]), StringComparer.OrdinalIgnoreCase);
            HashSet<string> columns = new HashSet<string>(connection.Db.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, schema, null, null }).Rows
                .Cast<DataRow>().Select(r => r["TABLE_NAME"] + "." + r["COLUMN_NAME"]), StringComparer.OrdinalIgnoreCase);
            string prefix = schema == null ? "" : Quote(schema) + ".";
            List<string[]> rows = ReadFile("ReferenceRows.tsv");
            foreach (IGrouping<string, string[]> table in ReadFile("Schema.tsv").Where(c => c.Length >= 3 && c[0] != "table").GroupBy(c => c[0]))
            {
                if (!tables.Contains(table.Key))
                {
                    string cols = string.Join(", ", table.Select(c => Quote(c[1]) + " " + SqlType(c, access) + (c[2] == "autonumber" ? " PRIMARY KEY" : "")));
                    connection.Execute("CREATE TABLE " + prefix + Quote(table.Key) + " (" + cols + ")", out _, -1);
                    foreach (string[] row in rows.Where(r => r[0] == table.Key))
                        connection.Execute(InsertRow(prefix + Quote(table.Key), row.Skip(1).Select(p => p.Split('=', 2)).ToList(), table), out _, -1);
                    continue;
                }
                foreach (string[] c in table.Where(c => !columns.Contains(c[0] + "." + c[1])))
                {
                    string add = access ? " ADD COLUMN " : " ADD ";
                    connection.Execute("ALTER TABLE " + prefix + Quote(c[0]) + add + Quote(c[1]) + " " + SqlType(c, access), out _, -1);
                }
            }
            PorFstatus = true;
        }

        // Access (Jet, ACE) or SQL Server (SQLOLEDB, SQLNCLI, MSOLEDBSQL) as the connection's OLE DB provider says;
        // Platform only for another provider.
        internal static bool IsAccess(string provider, BSD_Platform platform)
        {
            if (provider.StartsWith("Microsoft.ACE.", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("Microsoft.Jet.", StringComparison.OrdinalIgnoreCase))
                return true;
            if (provider.StartsWith("SQL", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("MSOLEDBSQL", StringComparison.OrdinalIgnoreCase))
                return false;
            return platform == BSD_Platform.Access;
        }

        // The column type of a schema line (table, column, kind[, default]) in the dialect. As Jet does for a column
        // made by DDL, a number has no default unless the line gives one; yes/no is never Null and defaults to 0, in
        // both dialects.
        internal static string SqlType(string[] column, bool access)
        {
            string numberDefault = column.Length > 3 ? " DEFAULT " + column[3] : "";
            switch (column[2])
            {
                case "autonumber": return access ? "COUNTER" : "INT IDENTITY(1,1)";
                case "long": return (access ? "LONG" : "INT") + numberDefault;
                case "double": return (access ? "DOUBLE" : "FLOAT") + numberDefault;
                case "text": return access ? "TEXT(255)" : "NVARCHAR(255)";
                case "memo": return access ? "MEMO" : "NVARCHAR(MAX)";
                case "yesno": return (access ? "YESNO" : "BIT") + " NOT NULL DEFAULT 0";
                case "datetime": return "DATETIME";
                default: throw new InvalidDataException("Unknown column kind in the schema file: " + column[2]);
            }
        }

        // The INSERT of one reference row (column, value pairs); text values are quoted, as the table's columns say.
        private static string InsertRow(string table, List<string[]> values, IEnumerable<string[]> columns)
        {
            return "INSERT INTO " + table + " (" + string.Join(", ", values.Select(v => Quote(v[0]))) + ") VALUES ("
                + string.Join(", ", values.Select(v => columns.First(c => c[1] == v[0])[2] is "text" or "memo" ? "'" + v[1].Replace("'", "''") + "'" : v[1])) + ")";
        }

        // The lines of a data file in Database\ beside the add-in's assemblies, split at tabs.
        private static List<string[]> ReadFile(string name)
        {
            string file = new[] { Path.GetDirectoryName(typeof(DbUpdates).Assembly.Location), AppContext.BaseDirectory }
                .Select(d => Path.Combine(d ?? "", "Database", name))
                .FirstOrDefault(File.Exists);
            if (file == null)
                throw new FileNotFoundException("The data file Database\\" + name + " was not found beside the add-in.");
            return File.ReadAllLines(file)
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('\t'))
                .ToList();
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
