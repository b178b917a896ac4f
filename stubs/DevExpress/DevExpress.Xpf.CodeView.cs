// Replaces DevExpress.Xpf.CodeView: the InsertRange extension the code calls on its observable collections.
using System.Collections.Generic;

namespace DevExpress.Xpf.CodeView
{
    public static class ListExtensions
    {
        public static void InsertRange<T>(this IList<T> list, int index, IEnumerable<T> items)
        {
            foreach (T item in items)
                list.Insert(index++, item);
        }
    }
}
