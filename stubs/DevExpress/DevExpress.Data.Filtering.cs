// Replaces DevExpress.Data.Filtering: CriteriaOperator as the code builds it (Parse of "Path op value" with '?' parameters,
// FromLambda), and Fit, which the editors' and grid's FilterCriteria use to filter their items; View gives each control a
// view of its own over its items, so that its filter shows in it alone.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace DevExpress.Data.Filtering
{
    public class CriteriaOperator
    {
        private readonly Func<object, bool> predicate;

        private CriteriaOperator(Func<object, bool> predicate)
        {
            this.predicate = predicate;
        }

        internal bool Fit(object item)
        {
            return predicate(item);
        }

        internal static ICollectionView View(IEnumerable source, CriteriaOperator criteria)
        {
            if (source == null)
                return null;
            ICollectionView view = new CollectionViewSource { Source = source }.View;
            if (criteria != null)
                view.Filter = criteria.Fit;
            return view;
        }

        /// <summary>
        /// Compiles the lambda to a delegate, where DevExpress converts the expression to a
        /// criteria tree; items that are not a T never fit.
        /// </summary>
        public static CriteriaOperator FromLambda<T>(Expression<Func<T, bool>> lambda)
        {
            Func<T, bool> f = lambda.Compile();
            return new CriteriaOperator(o => o is T t && f(t));
        }

        /// <summary>
        /// Only one 'Path op value' comparison is understood and other text throws FormatException;
        /// DevExpress parses its whole criteria language, with And, Or, functions and more.
        /// </summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            Match m = Regex.Match(criteria.Trim(), @"^\[?([\w\.]+)\]?\s*(<>|!=|<=|>=|=|<|>)\s*(.+)$");
            if (!m.Success)
                throw new FormatException("Criteria not understood: " + criteria);
            string path = m.Groups[1].Value;
            string op = m.Groups[2].Value;
            string text = m.Groups[3].Value.Trim();
            object operand;
            if (text == "?")
                operand = parameters != null && parameters.Length > 0 ? parameters[0] : null;
            else if (text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'"))
                operand = text.Substring(1, text.Length - 2).Replace("''", "'");
            else if (bool.TryParse(text, out bool b))
                operand = b;
            else if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out double d))
                operand = d;
            else
                operand = text;
            return new CriteriaOperator(o => Compare(ReadPath(o, path), operand, op));
        }

        private static object ReadPath(object item, string path)
        {
            object value = item;
            foreach (string part in path.Split('.'))
            {
                if (value == null || value == DBNull.Value)
                    return null;
                if (value is DataRowView drv)
                    value = drv.Row.Table.Columns.Contains(part) ? drv[part] : null;
                else
                {
                    var prop = value.GetType().GetProperty(part);
                    value = prop?.GetValue(value);
                }
            }
            return value == DBNull.Value ? null : value;
        }

        private static bool Compare(object left, object right, string op)
        {
            int? c = null;
            if (left == null || right == null)
                c = left == null && right == null ? 0 : (int?)null;
            else
            {
                try
                {
                    object r = left is Enum ? Enum.ToObject(left.GetType(), Convert.ToInt64(right)) : Convert.ChangeType(right, left.GetType(), CultureInfo.InvariantCulture);
                    c = Comparer.DefaultInvariant.Compare(left, r);
                }
                catch (Exception)
                {
                    c = string.Compare(left.ToString(), right.ToString(), StringComparison.OrdinalIgnoreCase);
                }
            }
            switch (op)
            {
                case "=": return c == 0;
                case "<>":
                case "!=": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }
    }
}
