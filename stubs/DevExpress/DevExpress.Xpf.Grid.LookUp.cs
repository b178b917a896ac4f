// Replaces DevExpress.Xpf.Grid.LookUp: LookUpEdit, a drop-down editor (LookUpEditBase : ComboBox) whose rows also stand in
// a GridControl that GetGridControl returns.
using System;
using System.Windows;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid.LookUp
{
    public class LookUpEdit : LookUpEditBase
    {
        public static readonly DependencyProperty AutoPopulateColumnsProperty = DependencyProperty.Register(
            "AutoPopulateColumns", typeof(bool), typeof(LookUpEdit), new FrameworkPropertyMetadata(true, OnAutoPopulateColumnsChanged));

        private GridControl grid;

        public bool AutoPopulateColumns
        {
            get { return (bool)GetValue(AutoPopulateColumnsProperty); }
            set { SetValue(AutoPopulateColumnsProperty, value); }
        }

        public bool AutoComplete
        {
            get { return IsTextSearchEnabled; }
            set { IsTextSearchEnabled = value; }
        }

        public object SelectedItemValue
        {
            get { return SelectedItem; }
        }

        public event RoutedEventHandler PopupOpened;

        /// <summary>
        /// The grid this gives back is never shown: the drop-down stays the ComboBox's own list. In
        /// DevExpress, GetGridControl gives the grid that appears inside the popup.
        /// </summary>
        public GridControl GetGridControl()
        {
            if (grid == null)
                grid = new GridControl { AutoGenerateColumns = AutoPopulateColumns ? AutoGenerateColumnsMode.AddNew : AutoGenerateColumnsMode.None };
            if (grid.ItemsSource != ItemsSource)
                grid.ItemsSource = ItemsSource;
            return grid;
        }

        private static void OnAutoPopulateColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LookUpEdit edit = (LookUpEdit)d;
            if (edit.grid != null)
                edit.grid.AutoGenerateColumns = (bool)e.NewValue ? AutoGenerateColumnsMode.AddNew : AutoGenerateColumnsMode.None;
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            PopupOpened?.Invoke(this, new RoutedEventArgs());
        }
    }
}
