// Replaces the ADODB COM library (Microsoft ActiveX Data Objects): Recordset, Fields and Field, handed on to
// System.Data.OleDb. Open reads the rows of the query (with their key and base-table information) into memory;
// AddNew/Update inserts a row (the fields set on it) into the base table and reads a new autonumber key back with
// SELECT @@IDENTITY on the same connection; editing fields of an existing row and calling Update writes them back
// with an UPDATE.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ADODB
{
    public class Recordset
    {
        // One column of the result, as the OleDb schema table describes it.
        internal class Column
        {
            public string Name;
            public string BaseTable; // as SQL text: [schema].[table] or [table]
            public string BaseColumn;
            public Type DataType;
            public DataTypeEnum Type;
            public bool IsKey;
            public bool IsAutoIncrement;
            public bool IsHidden;
        }

        internal readonly List<Column> Columns = new List<Column>();
        internal readonly List<object[]> Rows = new List<object[]>();
        private Connection conn;
        private bool ownsConnection;
        private int pos;
        private bool adding;
        private int posBeforeAdd;
        private object[] original;
        private int state;

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public Fields Fields { get; }
        public int State => state;
        public bool EOF => pos >= Rows.Count;
        public bool BOF => pos < 0 || Rows.Count == 0;
        /// <summary>
        /// ADO can give -1 here for some cursor types; this stub always gives the count of rows in
        /// memory, a row begun with AddNew included.
        /// </summary>
        public int RecordCount => Rows.Count;

        /// <summary>
        /// CursorType and LockType are ignored: every row is read into memory at once, and even a
        /// read-only lock still allows AddNew and Update, which ADO refuses on an adLockReadOnly
        /// recordset.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options = -1)
        {
            OleDbCommand cmd;
            if (Source is Command command)
            {
                conn = command.ActiveConnection;
                cmd = command.ToOleDb();
            }
            else
            {
                if (ActiveConnection is Connection c)
                    conn = c;
                else
                {
                    conn = new Connection();
                    conn.Open((string)ActiveConnection);
                    ownsConnection = true;
                }
                cmd = conn.NewCommand((string)Source);
            }
            Columns.Clear();
            Rows.Clear();
            using (cmd)
            using (OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.KeyInfo))
            {
                DataTable schema = reader.GetSchemaTable();
                string fromTable = FromTable(cmd.CommandText);
                foreach (DataRow s in schema.Rows)
                {
                    Columns.Add(new Column
                    {
                        Name = (string)s["ColumnName"],
                        BaseTable = Text(s, "BaseTableName") is string t ? (Text(s, "BaseSchemaName") is string sch ? Quote(sch) + "." : "") + Quote(t) : fromTable,
                        BaseColumn = Text(s, "BaseColumnName") ?? (string)s["ColumnName"],
                        DataType = (Type)s["DataType"],
                        Type = (DataTypeEnum)(int)s["ProviderType"],
                        IsKey = Flag(s, "IsKey"),
                        IsAutoIncrement = Flag(s, "IsAutoIncrement"),
                        IsHidden = Flag(s, "IsHidden")
                    });
                }
                while (reader.Read())
                {
                    object[] values = Enumerable.Repeat((object)DBNull.Value, Columns.Count).ToArray();
                    reader.GetValues(values);
                    Rows.Add(values);
                }
            }
            pos = 0;
            adding = false;
            original = null;
            state = (int)ObjectStateEnum.adStateOpen;
        }

        /// <summary>
        /// Close drops a pending AddNew or edit without writing it, where ADO raises an error if an
        /// edit is in progress when Close is called.
        /// </summary>
        public void Close()
        {
            if (ownsConnection)
                conn.Close();
            conn = null;
            ownsConnection = false;
            Columns.Clear();
            Rows.Clear();
            adding = false;
            original = null;
            state = (int)ObjectStateEnum.adStateClosed;
        }

        public void MoveFirst()
        {
            EndEdit();
            pos = 0;
        }

        public void MoveNext()
        {
            EndEdit();
            if (EOF)
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            pos++;
        }

        public void MoveLast()
        {
            EndEdit();
            pos = Rows.Count - 1;
        }

        /// <summary>
        /// FieldList and Values are ignored, where ADO sets those fields on the new row; Update
        /// likewise ignores its Fields and Values arguments.
        /// </summary>
        public void AddNew(object FieldList = null, object Values = null)
        {
            EndEdit();
            posBeforeAdd = pos;
            // A field not set on the new row stays null and is left out of the INSERT: it takes the column's default.
            Rows.Add(new object[Columns.Count]);
            pos = Rows.Count - 1;
            adding = true;
            original = (object[])Rows[pos].Clone();
        }

        public void Update(object Fields = null, object Values = null)
        {
            if (adding)
                Insert();
            else if (original != null)
                WriteBack();
            adding = false;
            original = null;
        }

        public void CancelUpdate()
        {
            if (adding)
            {
                Rows.RemoveAt(Rows.Count - 1);
                pos = posBeforeAdd;
            }
            else if (original != null)
                Rows[pos] = original;
            adding = false;
            original = null;
        }

        // ADO saves a pending edit when the cursor moves or a new row is started.
        private void EndEdit()
        {
            if (adding || original != null)
                Update();
        }

        internal object GetValue(int column)
        {
            if (BOF || EOF)
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            return Rows[pos][column] ?? DBNull.Value;
        }

        internal void SetValue(int column, object value)
        {
            if (BOF || EOF)
                throw new InvalidOperationException("Either BOF or EOF is True, or the current record has been deleted.");
            if (original == null)
                original = (object[])Rows[pos].Clone();
            Rows[pos][column] = Coerce(value, Columns[column].DataType);
        }

        // The value converted to the column's type, as ADO converts what is assigned to Field.Value.
        private static object Coerce(object value, Type type)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value.GetType() == type || !(value is IConvertible))
                return value;
            // ADO hands a bool on as VARIANT_TRUE (-1) or 0 to a numeric column.
            if (value is bool b && type != typeof(string))
                value = b ? -1 : 0;
            // A numeric string for a Yes/No field it converts as a number: non-zero is true.
            if (type == typeof(bool) && value is string s && double.TryParse(s, out double d))
                return d != 0;
            try
            {
                return Convert.ChangeType(value, type);
            }
            catch (Exception)
            {
                // A value that cannot be converted is stored as it is, where ADO raises an error
                // on the assignment to Field.Value.
                return value;
            }
        }

        private void Insert()
        {
            object[] row = Rows[pos];
            List<int> set = Enumerable.Range(0, Columns.Count).Where(i => row[i] != null && !Columns[i].IsAutoIncrement).ToList();
            string table = BaseTable();
            StringBuilder sql = new StringBuilder("INSERT INTO " + table + " (");
            sql.Append(string.Join(", ", set.Select(i => Quote(Columns[i].BaseColumn))));
            sql.Append(") VALUES (").Append(string.Join(", ", set.Select(i => "?"))).Append(')');
            using (OleDbCommand cmd = conn.NewCommand(sql.ToString()))
            {
                foreach (int i in set)
                    AddParameter(cmd, row[i]);
                cmd.ExecuteNonQuery();
            }
            for (int i = 0; i < row.Length; i++)
                row[i] ??= DBNull.Value;
            int auto = Columns.FindIndex(c => c.IsAutoIncrement && c.BaseTable == table);
            if (auto >= 0)
            {
                using OleDbCommand cmd = conn.NewCommand("SELECT @@IDENTITY");
                row[auto] = Coerce(cmd.ExecuteScalar(), Columns[auto].DataType);
            }
        }

        private void WriteBack()
        {
            object[] row = Rows[pos];
            List<int> changed = Enumerable.Range(0, Columns.Count).Where(i => !Equals(row[i], original[i])).ToList();
            if (changed.Count == 0)
                return;
            string table = BaseTable();
            List<int> keys = Enumerable.Range(0, Columns.Count).Where(i => Columns[i].IsKey && Columns[i].BaseTable == table).ToList();
            if (keys.Count == 0)
                keys = Enumerable.Range(0, Columns.Count).Where(i => Columns[i].BaseTable == table && Comparable(Columns[i].Type)).ToList();
            StringBuilder sql = new StringBuilder("UPDATE " + table + " SET ");
            sql.Append(string.Join(", ", changed.Select(i => Quote(Columns[i].BaseColumn) + " = ?")));
            sql.Append(" WHERE ");
            sql.Append(string.Join(" AND ", keys.Select(i => Quote(Columns[i].BaseColumn) + (original[i] is DBNull ? " IS NULL" : " = ?"))));
            using OleDbCommand cmd = conn.NewCommand(sql.ToString());
            foreach (int i in changed)
                AddParameter(cmd, row[i]);
            foreach (int i in keys.Where(i => !(original[i] is DBNull)))
                AddParameter(cmd, original[i]);
            cmd.ExecuteNonQuery();
        }

        // Long text and binary columns cannot stand in a WHERE comparison.
        private static bool Comparable(DataTypeEnum type)
        {
            int t = (int)type;
            return t != (int)OleDbType.LongVarWChar && t != (int)OleDbType.LongVarChar && t != (int)OleDbType.LongVarBinary && t != (int)OleDbType.Binary;
        }

        private static void AddParameter(OleDbCommand cmd, object value)
        {
            OleDbParameter p = cmd.Parameters.AddWithValue("?", value);
            // OleDb would send a DateTime as DBTimeStamp, which Access refuses when it carries fractions of a second.
            if (value is DateTime)
                p.OleDbType = OleDbType.Date;
        }

        private string BaseTable()
        {
            string table = Columns.Select(c => c.BaseTable).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            if (table == null)
                throw new InvalidOperationException("The recordset has no base table to write to.");
            return table;
        }

        // The first table after FROM, as the SQL text names it (for providers that report no base table).
        private static string FromTable(string sql)
        {
            Match m = Regex.Match(sql ?? "", @"\bFROM\s+((?:\[[^\]]+\]|[^\s,;()\[\]]+)(?:\.(?:\[[^\]]+\]|[^\s,;()\[\]]+))*)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string Text(DataRow s, string column)
        {
            return s.Table.Columns.Contains(column) && s[column] is string v && v.Length > 0 ? v : null;
        }

        private static bool Flag(DataRow s, string column)
        {
            return s.Table.Columns.Contains(column) && s[column] is bool v && v;
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    public class Fields : IEnumerable
    {
        private readonly Recordset rs;

        internal Fields(Recordset recordset)
        {
            rs = recordset;
        }

        // By position (counting the columns the query returns) or by name, without regard to case.
        public Field this[object Index]
        {
            get
            {
                List<int> visible = Visible();
                int column;
                if (Index is int n)
                    column = n >= 0 && n < visible.Count ? visible[n] : -1;
                else
                    column = visible.FirstOrDefault(i => string.Equals(rs.Columns[i].Name, Index?.ToString(), StringComparison.OrdinalIgnoreCase), -1);
                if (column < 0)
                    throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
                return new Field(rs, column);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Visible().Select(i => new Field(rs, i)).GetEnumerator();
        }

        private List<int> Visible()
        {
            return Enumerable.Range(0, rs.Columns.Count).Where(i => !rs.Columns[i].IsHidden).ToList();
        }
    }

    public class Field
    {
        private readonly Recordset rs;
        private readonly int column;

        internal Field(Recordset recordset, int column)
        {
            rs = recordset;
            this.column = column;
        }

        public string Name => rs.Columns[column].Name;
        public DataTypeEnum Type => rs.Columns[column].Type;

        public object Value
        {
            get => rs.GetValue(column);
            set => rs.SetValue(column, value);
        }
    }
}
