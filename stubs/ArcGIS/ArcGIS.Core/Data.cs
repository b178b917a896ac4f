// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.Data): a plain in-memory geodatabase. A table holds its definition
// (fields) and its rows; Search returns the rows that meet the filter (object ids, a simple SQL where clause, and for
// a spatial filter the relation of the shape to the filter geometry); Store writes a row's values back to its table.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data
{
    public enum FieldType { SmallInteger, Integer, BigInteger, Single, Double, String, Date, OID, Geometry, GUID }
    public enum SpatialRelationship { Intersects, Contains }

    public abstract class CoreObjectsBase : IDisposable
    {
        /// <summary>
        /// Releases nothing in this stub; in ArcGIS, Dispose frees the native geodatabase object
        /// behind the wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Domain : CoreObjectsBase
    {
        internal Domain(string name) { _name = name; }
        private readonly string _name;
        public string GetName() => _name;
    }

    public class CodedValueDomain : Domain
    {
        private readonly SortedList<object, string> _pairs;
        internal CodedValueDomain(string name, IDictionary<object, string> codedValuePairs) : base(name)
        {
            _pairs = new SortedList<object, string>(codedValuePairs ?? new Dictionary<object, string>());
        }
        public SortedList<object, string> GetCodedValuePairs() => new SortedList<object, string>(_pairs);
        public int GetCount() => _pairs.Count;
    }

    public class Field
    {
        private readonly Domain _domain;
        internal Field(string name, FieldType fieldType, bool isEditable = true, Domain domain = null)
        {
            Name = name; FieldType = fieldType; IsEditable = isEditable; _domain = domain;
        }
        public string Name { get; }
        public FieldType FieldType { get; }
        public bool IsEditable { get; }
        public Domain GetDomain() => _domain;
    }

    public abstract class Datastore : CoreObjectsBase { }

    public class Geodatabase : Datastore
    {
        private readonly List<Domain> _domains;
        internal Geodatabase(IEnumerable<Domain> domains) { _domains = (domains ?? Enumerable.Empty<Domain>()).ToList(); }
        public IReadOnlyList<Domain> GetDomains() => _domains;
    }

    public class TableDefinition : CoreObjectsBase
    {
        private readonly List<Field> _fields;
        internal TableDefinition(IEnumerable<Field> fields) { _fields = fields.ToList(); }
        public IReadOnlyList<Field> GetFields() => _fields;
    }

    public class FeatureClassDefinition : TableDefinition
    {
        private readonly GeometryType _shapeType;
        internal FeatureClassDefinition(IEnumerable<Field> fields, GeometryType shapeType) : base(fields) { _shapeType = shapeType; }
        public GeometryType GetShapeType() => _shapeType;
    }

    public class QueryFilter
    {
        public string WhereClause { get; set; }
        public IReadOnlyList<long> ObjectIDs { get; set; }
    }

    public class SpatialQueryFilter : QueryFilter
    {
        public Geometry.Geometry FilterGeometry { get; set; }
        public SpatialRelationship SpatialRelationship { get; set; }
    }

    public class Table : CoreObjectsBase
    {
        internal readonly List<object[]> Rows = new List<object[]>();
        private readonly TableDefinition _definition;
        private readonly Datastore _datastore;

        // rows: the values of each row in the order of the definition's fields
        internal Table(TableDefinition definition, Datastore datastore, IEnumerable<object[]> rows = null)
        {
            _definition = definition; _datastore = datastore;
            if (rows != null) Rows.AddRange(rows.Select(r => (object[])r.Clone()));
        }

        public TableDefinition GetDefinition() => _definition;
        public Datastore GetDatastore() => _datastore;
        public long GetCount(QueryFilter queryFilter = null) => Select(queryFilter, null).LongCount();

        internal int OidIndex => _definition.GetFields().ToList().FindIndex(f => f.FieldType == FieldType.OID);
        internal int ShapeIndex => _definition.GetFields().ToList().FindIndex(f => f.FieldType == FieldType.Geometry);
        internal long OidOf(object[] values, int position) => OidIndex >= 0 ? Convert.ToInt64(values[OidIndex]) : position + 1;

        internal virtual Row MakeRow(object[] stored, long oid) => new Row(this, stored, oid);

        /// <summary>
        /// useRecyclingCursor is ignored. Every row here is a new Row with its own copy of the
        /// values. In ArcGIS a recycling cursor reuses one Row object, so a row kept past the next
        /// MoveNext call changes under the caller there but not here.
        /// </summary>
        public RowCursor Search(QueryFilter queryFilter = null, bool useRecyclingCursor = true) => new RowCursor(Select(queryFilter, null));

        internal IEnumerable<Row> Select(QueryFilter filter, ICollection<long> within)
        {
            var fields = _definition.GetFields();
            var where = string.IsNullOrWhiteSpace(filter?.WhereClause) ? null : new WhereClause(filter.WhereClause);
            for (int i = 0; i < Rows.Count; i++)
            {
                var values = Rows[i];
                long oid = OidOf(values, i);
                if (within != null && !within.Contains(oid)) continue;
                if (filter?.ObjectIDs != null && !filter.ObjectIDs.Contains(oid)) continue;
                if (where != null && !where.Matches(name => ValueOf(fields, values, name))) continue;
                if (filter is SpatialQueryFilter sf && sf.FilterGeometry != null)
                {
                    var shape = ShapeIndex >= 0 ? values[ShapeIndex] as Geometry.Geometry : null;
                    if (shape == null) continue;
                    bool ok = sf.SpatialRelationship == SpatialRelationship.Contains
                        ? GeometryEngine.Instance.Contains(sf.FilterGeometry, shape)
                        : GeometryEngine.Instance.Intersects(sf.FilterGeometry, shape);
                    if (!ok) continue;
                }
                yield return MakeRow(values, oid);
            }
        }

        private static object ValueOf(IReadOnlyList<Field> fields, object[] values, string name)
        {
            for (int i = 0; i < fields.Count; i++)
                if (string.Equals(fields[i].Name, name, StringComparison.OrdinalIgnoreCase)) return values[i];
            throw new ArgumentException("Field not found: " + name);
        }
    }

    public class FeatureClass : Table
    {
        internal FeatureClass(FeatureClassDefinition definition, Datastore datastore, IEnumerable<object[]> rows = null) : base(definition, datastore, rows) { }
        public new FeatureClassDefinition GetDefinition() => (FeatureClassDefinition)base.GetDefinition();
        internal override Row MakeRow(object[] stored, long oid) => new Feature(this, stored, oid);
    }

    public class Row : CoreObjectsBase
    {
        private readonly Table _table;
        private readonly object[] _stored;
        private readonly object[] _values;
        private readonly long _oid;

        internal Row(Table table, object[] stored, long oid)
        {
            _table = table; _stored = stored; _values = (object[])stored.Clone(); _oid = oid;
        }

        /// <summary>
        /// Read-only in this stub; the ArcGIS Row also lets a value be set by field index, which
        /// here can only be done by field name.
        /// </summary>
        public object this[int index] => _values[index];

        public object this[string fieldName]
        {
            get => _values[Index(fieldName)];
            set => _values[Index(fieldName)] = value;
        }

        private int Index(string fieldName)
        {
            int i = FindField(fieldName);
            if (i < 0) throw new ArgumentException("Field not found: " + fieldName);
            return i;
        }

        public int FindField(string fieldName)
        {
            var fields = GetFields();
            for (int i = 0; i < fields.Count; i++)
                if (string.Equals(fields[i].Name, fieldName, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public IReadOnlyList<Field> GetFields() => _table.GetDefinition().GetFields();
        public long GetObjectID() => _oid;
        internal Table Table => _table;

        // writes the row's values back to the table
        public void Store() => Array.Copy(_values, _stored, _values.Length);
    }

    public class Feature : Row
    {
        internal Feature(FeatureClass featureClass, object[] stored, long oid) : base(featureClass, stored, oid) { }
        public Geometry.Geometry GetShape()
        {
            int i = Table.ShapeIndex;
            return i >= 0 ? this[i] as Geometry.Geometry : null;
        }
    }

    public class RowCursor : CoreObjectsBase
    {
        private readonly IEnumerator<Row> _rows;
        /// <summary>
        /// All matching rows are gathered when the cursor is made, so rows added to the table
        /// afterwards are not returned; an ArcGIS cursor fetches its rows as MoveNext is called.
        /// </summary>
        internal RowCursor(IEnumerable<Row> rows) { _rows = rows.ToList().GetEnumerator(); }
        public Row Current => _rows.Current;
        public bool MoveNext() => _rows.MoveNext();
    }

    public class Selection : CoreObjectsBase
    {
        private readonly Table _table;
        private readonly List<long> _objectIds;
        internal Selection(Table table, IEnumerable<long> objectIds) { _table = table; _objectIds = objectIds.ToList(); }
        public int GetCount() => _objectIds.Count;
        /// <summary>
        /// Also ignores useRecyclingCursor and yields fresh rows, as Table.Search does in this
        /// stub.
        /// </summary>
        public RowCursor Search(QueryFilter queryFilter = null, bool useRecyclingCursor = true) => new RowCursor(_table.Select(queryFilter, _objectIds));
    }

    // A small SQL where clause: comparisons (=, <>, !=, <, <=, >, >=), LIKE, IN (...), IS [NOT] NULL, joined by AND, OR,
    // NOT and parentheses; literals are numbers and 'quoted strings'.
    internal class WhereClause
    {
        private readonly List<string> _tokens = new List<string>();
        private int _pos;
        private Func<string, object> _value;

        internal WhereClause(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'')
                {
                    int j = i + 1; var sb = new System.Text.StringBuilder("'");
                    while (j < text.Length) { if (text[j] == '\'') { if (j + 1 < text.Length && text[j + 1] == '\'') { sb.Append('\''); j += 2; continue; } break; } sb.Append(text[j++]); }
                    _tokens.Add(sb.ToString()); i = j + 1; continue;
                }
                if ("()," .IndexOf(c) >= 0) { _tokens.Add(c.ToString()); i++; continue; }
                if ("<>=!".IndexOf(c) >= 0)
                {
                    string op = i + 1 < text.Length && "<>=".IndexOf(text[i + 1]) >= 0 ? text.Substring(i, 2) : c.ToString();
                    _tokens.Add(op); i += op.Length; continue;
                }
                int k = i;
                while (k < text.Length && !char.IsWhiteSpace(text[k]) && "()',<>=!".IndexOf(text[k]) < 0) k++;
                _tokens.Add(text.Substring(i, k - i).Trim('[', ']', '"')); i = k;
            }
        }

        internal bool Matches(Func<string, object> value)
        {
            _value = value; _pos = 0;
            return Or();
        }

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;
        private bool Is(string word) => string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase);
        private string Next() => _tokens[_pos++];

        private bool Or() { bool r = And(); while (Is("OR")) { Next(); bool b = And(); r = r || b; } return r; }
        private bool And() { bool r = Not(); while (Is("AND")) { Next(); bool b = Not(); r = r && b; } return r; }
        private bool Not()
        {
            if (Is("NOT")) { Next(); return !Not(); }
            if (Is("(")) { Next(); bool r = Or(); Next(); return r; }
            return Comparison();
        }

        private object Operand()
        {
            string t = Next();
            if (t.StartsWith("'")) return t.Substring(1);
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            if (string.Equals(t, "NULL", StringComparison.OrdinalIgnoreCase)) return null;
            return _value(t);
        }

        private bool Comparison()
        {
            object left = Operand();
            if (Is("IS"))
            {
                Next(); bool not = Is("NOT"); if (not) Next(); Next();
                bool isNull = left == null || left is DBNull;
                return not ? !isNull : isNull;
            }
            bool negate = false;
            if (Is("NOT")) { Next(); negate = true; }
            if (Is("IN"))
            {
                Next(); Next();
                var items = new List<object>();
                while (!Is(")")) { items.Add(Operand()); if (Is(",")) Next(); }
                Next();
                bool found = items.Any(x => Compare(left, x) == 0);
                return negate ? !found : found;
            }
            if (Is("LIKE"))
            {
                Next(); string pattern = Convert.ToString(Operand());
                string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
                bool like = left != null && System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(left, CultureInfo.InvariantCulture), regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return negate ? !like : like;
            }
            string op = Next();
            object right = Operand();
            if (left == null || left is DBNull || right == null || right is DBNull) return false;
            int c = Compare(left, right);
            switch (op)
            {
                case "=": return c == 0;
                case "<>": case "!=": return c != 0;
                case "<": return c < 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case ">=": return c >= 0;
            }
            throw new ArgumentException("Unsupported operator in where clause: " + op);
        }

        private static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == b ? 0 : 1;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (a is DateTime da && b is string sb && DateTime.TryParse(sb, CultureInfo.InvariantCulture, DateTimeStyles.None, out var db)) return da.CompareTo(db);
            return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNumber(object o) => o is double || o is float || o is int || o is long || o is short || o is decimal ||
            (o is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
    }
}
