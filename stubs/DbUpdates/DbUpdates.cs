// Replaces the maker's schema updater (bsd_database_updates.DbUpdates): CheckVersion reads the schema file that
// ships with the add-in (Database\Schema.tsv: table, column, kind) and creates, in the platform's SQL dialect,
// each table and column of it that the database lacks. PorFstatus tells whether that succeeded.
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
            try
            {
                if (connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                    connection.Open(connectionString);
                string schema = Platform == BSD_Platform.bsdplatform_SQLServer && !string.IsNullOrEmpty(schemaName) ? schemaName : null;
                object[] tableRestrictions = { null, schema, null, "TABLE" };
                HashSet<string> tables = new HashSet<string>(connection.Db.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, tableRestrictions).Rows
                    .Cast<DataRow>().Select(r => (string)r["TABLE_NAME"]), StringComparer.OrdinalIgnoreCase);
                HashSet<string> columns = new HashSet<string>(connection.Db.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, schema, null, null }).Rows
                    .Cast<DataRow>().Select(r => r["TABLE_NAME"] + "." + r["COLUMN_NAME"]), StringComparer.OrdinalIgnoreCase);
                string prefix = schema == null ? "" : Quote(schema) + ".";
                foreach (IGrouping<string, string[]> table in ReadSchema().GroupBy(c => c[0]))
                {
                    if (!tables.Contains(table.Key))
                    {
                        string cols = string.Join(", ", table.Select(c => Quote(c[1]) + " " + SqlType(c[2]) + (c[2] == "autonumber" ? " PRIMARY KEY" : "")));
                        connection.Execute("CREATE TABLE " + prefix + Quote(table.Key) + " (" + cols + ")", out _, -1);
                        continue;
                    }
                    foreach (string[] c in table.Where(c => !columns.Contains(c[0] + "." + c[1])))
                    {
                        string add = Platform == BSD_Platform.Access ? " ADD COLUMN " : " ADD ";
                        connection.Execute("ALTER TABLE " + prefix + Quote(c[0]) + add + Quote(c[1]) + " " + SqlType(c[2]), out _, -1);
                    }
                }
                PorFstatus = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("DbUpdates.CheckVersion: " + ex.Message);
            }
        }

        // The column type of a schema kind in the platform's dialect.
        private string SqlType(string kind)
        {
            bool access = Platform == BSD_Platform.Access;
            switch (kind)
            {
                case "autonumber": return access ? "COUNTER" : "INT IDENTITY(1,1)";
                case "long": return access ? "LONG" : "INT";
                case "double": return access ? "DOUBLE" : "FLOAT";
                case "text": return access ? "TEXT(255)" : "NVARCHAR(255)";
                case "memo": return access ? "MEMO" : "NVARCHAR(MAX)";
                case "yesno": return access ? "YESNO" : "BIT";
                case "datetime": return "DATETIME";
                default: throw new InvalidDataException("Unknown column kind in the schema file: " + kind);
            }
        }

        // The rows (table, column, kind) of Database\Schema.tsv beside the add-in's assemblies.
        private static IEnumerable<string[]> ReadSchema()
        {
            string file = new[] { Path.GetDirectoryName(typeof(DbUpdates).Assembly.Location), AppContext.BaseDirectory }
                .Select(d => Path.Combine(d ?? "", "Database", "Schema.tsv"))
                .FirstOrDefault(File.Exists);
            if (file == null)
                throw new FileNotFoundException("The schema file Database\\Schema.tsv was not found beside the add-in.");
            return File.ReadAllLines(file)
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split('\t'))
                .Where(c => c.Length == 3 && c[0] != "table")
                .ToList();
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
