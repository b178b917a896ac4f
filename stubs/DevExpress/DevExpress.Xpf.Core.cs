// Replaces DevExpress.Xpf.Core: ThemedWindow (a WPF Window), DXTabControl / DXTabItem (WPF TabControl / TabItem)
// with DevExpress's SelectionChanged arguments.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// A plain Window here: the themed title bar and chrome that DevExpress's ThemedWindow draws
    /// are absent.
    /// </summary>
    public class ThemedWindow : Window
    {
    }

    public class DXTabItem : TabItem
    {
    }

    public class TabControlSelectionChangedEventArgs : EventArgs
    {
        internal TabControlSelectionChangedEventArgs(int newSelectedIndex, object newSelectedItem, object oldSelectedItem)
        {
            NewSelectedIndex = newSelectedIndex;
            NewSelectedItem = newSelectedItem;
            OldSelectedItem = oldSelectedItem;
        }

        public int NewSelectedIndex { get; }
        public object NewSelectedItem { get; }
        public object OldSelectedItem { get; }
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class DXTabControl : TabControl
    {
        public new event TabControlSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            SelectionChanged?.Invoke(this, new TabControlSelectionChangedEventArgs(SelectedIndex, SelectedItem, oldItem));
        }
    }
}
