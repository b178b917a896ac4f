// Replaces DevExpress.Xpf.Grid: GridControl (a WPF DataGrid without the new-item row and the Delete key, showing its
// ItemsSource through a view of its own that its FilterCriteria filters) with its TableView and GridColumns, the grid's
// events and arguments, and ListBoxDragDropManager (drag and drop of items between list boxes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Grid
{
    public enum AutoGenerateColumnsMode
    {
        None,
        AddNew
    }

    public enum MultiSelectMode
    {
        None,
        Row
    }

    public enum ScrollAnimationMode
    {
        EaseOut,
        Custom
    }

    /// <summary>
    /// These arguments give only the row handle and the column. DevExpress's
    /// CellValueChangedEventArgs also carries the cell's new and old values.
    /// </summary>
    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        internal CellValueChangedEventArgs(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        internal CurrentItemChangedEventArgs(object newItem)
        {
            NewItem = newItem;
        }

        public object NewItem { get; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    /// <summary>
    /// These arguments carry no data in this stub. DevExpress's arguments give the old and the new
    /// selected item.
    /// </summary>
    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        internal CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText)
        {
            Column = column;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public class CustomScrollAnimationEventArgs : EventArgs
    {
        internal CustomScrollAnimationEventArgs(double oldOffset, double newOffset)
        {
            OldOffset = oldOffset;
            NewOffset = newOffset;
        }

        public double OldOffset { get; }
        public double NewOffset { get; }
        public Storyboard Storyboard { get; set; }
    }

    public delegate void CustomScrollAnimationEventHandler(object sender, CustomScrollAnimationEventArgs e);

    /// <summary>A text column bound to the row's FieldName, or to its Binding where one is given; its display text goes through the grid's CustomColumnDisplayText.</summary>
    public class GridColumn : DataGridTextColumn
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(
            "FieldName", typeof(string), typeof(GridColumn), new FrameworkPropertyMetadata(null, OnFieldNameChanged));

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            "ReadOnly", typeof(bool), typeof(GridColumn), new FrameworkPropertyMetadata(false, OnReadOnlyChanged));

        internal bool IsGenerated;

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public bool Visible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public int VisibleIndex
        {
            get
            {
                GridControl grid = DataGridOwner as GridControl;
                return grid == null ? -1 : grid.View.VisibleColumns.IndexOf(this);
            }
        }

        private static void OnFieldNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridColumn column = (GridColumn)d;
            column.Binding ??= new Binding((string)e.NewValue);
            column.SortMemberPath = (string)e.NewValue;
        }

        private static void OnReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GridColumn)d).IsReadOnly = (bool)e.NewValue;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateElement(cell, dataItem);
            if (DataGridOwner is GridControl grid && element is TextBlock text && FieldName != null)
                text.SetBinding(TextBlock.TextProperty, new Binding(((Binding)Binding).Path.Path) { Converter = new DisplayTextConverter(grid, this) });
            return element;
        }

        private class DisplayTextConverter : IValueConverter
        {
            private readonly GridControl grid;
            private readonly GridColumn column;

            public DisplayTextConverter(GridControl grid, GridColumn column)
            {
                this.grid = grid;
                this.column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return grid.GetDisplayText(column, value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>The grid's columns as GridColumns; it hands every change on to the DataGrid's own column list.</summary>
    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly ObservableCollection<DataGridColumn> inner;
        private bool own;

        internal GridColumnCollection(ObservableCollection<DataGridColumn> inner)
        {
            this.inner = inner;
            inner.CollectionChanged += (s, e) =>
            {
                if (own)
                    return;
                Items.Clear();
                foreach (GridColumn c in inner.OfType<GridColumn>())
                    Items.Add(c);
            };
        }

        private void Own(Action action)
        {
            own = true;
            try { action(); }
            finally { own = false; }
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            base.InsertItem(index, item);
            Own(() => inner.Insert(index, item));
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Own(() => inner.RemoveAt(index));
        }

        protected override void SetItem(int index, GridColumn item)
        {
            base.SetItem(index, item);
            Own(() => inner[index] = item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Own(() => inner.Clear());
        }
    }

    public class GridControl : DataGrid
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(TableView), typeof(GridControl), new FrameworkPropertyMetadata(null, OnViewChanged));

        public new static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            "AutoGenerateColumns", typeof(AutoGenerateColumnsMode), typeof(GridControl),
            new FrameworkPropertyMetadata(AutoGenerateColumnsMode.None, (d, e) => ((GridControl)d).GenerateColumns()));

        public new static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            "SelectionMode", typeof(MultiSelectMode), typeof(GridControl),
            new FrameworkPropertyMetadata(MultiSelectMode.None, OnSelectionModeChanged));

        private static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(GridControl), new FrameworkPropertyMetadata(null, OnFilterCriteriaChanged));

        /// <summary>
        /// In this stub the loading panel only switches the grid's cursor to the wait cursor.
        /// DevExpress draws a loading panel over the grid.
        /// </summary>
        private static readonly DependencyProperty ShowLoadingPanelProperty = DependencyProperty.Register(
            "ShowLoadingPanel", typeof(bool), typeof(GridControl),
            new FrameworkPropertyMetadata(false, (d, e) => ((GridControl)d).Cursor = (bool)e.NewValue ? Cursors.Wait : null));

        private object lastCurrentItem;
        private IEnumerable itemsSource;

        public GridControl()
        {
            base.AutoGenerateColumns = false;
            base.SelectionMode = DataGridSelectionMode.Single;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            Columns = new GridColumnCollection(base.Columns);
            View = new TableView();
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
        }

        public TableView View
        {
            get { return (TableView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public new GridColumnCollection Columns { get; }

        public new IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                base.ItemsSource = CriteriaOperator.View(value, FilterCriteria);
            }
        }

        public new AutoGenerateColumnsMode AutoGenerateColumns
        {
            get { return (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public new MultiSelectMode SelectionMode
        {
            get { return (MultiSelectMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public bool ShowLoadingPanel
        {
            get { return (bool)GetValue(ShowLoadingPanelProperty); }
            set { SetValue(ShowLoadingPanelProperty, value); }
        }

        public int VisibleRowCount
        {
            get { return Items.Count; }
        }

        public event CurrentItemChangedEventHandler CurrentItemChanged;
        public event SelectedItemChangedEventHandler SelectedItemChanged;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        public object GetFocusedRow()
        {
            return CurrentItem ?? SelectedItem;
        }

        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Items.Count ? Items[rowHandle] : null;
        }

        public int[] GetSelectedRowHandles()
        {
            return SelectedItems.Cast<object>().Select(i => Items.IndexOf(i)).Where(i => i >= 0).OrderBy(i => i).ToArray();
        }

        public void RefreshData()
        {
            Items.Refresh();
        }

        public void RefreshRow(int rowHandle)
        {
            object item = GetRow(rowHandle);
            if (item != null && ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row)
            {
                row.Item = null;
                row.Item = item;
            }
        }

        public void SortBy(string fieldName)
        {
            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(fieldName, ListSortDirection.Ascending));
        }

        internal string GetDisplayText(GridColumn column, object value)
        {
            string text = value == null ? string.Empty : System.Convert.ToString(value, CultureInfo.CurrentCulture);
            if (CustomColumnDisplayText == null)
                return text;
            var args = new CustomColumnDisplayTextEventArgs(column, value, text);
            CustomColumnDisplayText(this, args);
            return args.DisplayText;
        }

        internal static object GetFieldValue(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName))
                return null;
            if (row is DataRowView drv)
                return drv.Row.Table.Columns.Contains(fieldName) ? drv[fieldName] : null;
            PropertyDescriptor p = TypeDescriptor.GetProperties(row)[fieldName];
            return p?.GetValue(row);
        }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TableView)e.NewValue)?.Attach((GridControl)d);
        }

        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GridControl grid = (GridControl)d;
            MultiSelectMode mode = (MultiSelectMode)e.NewValue;
            ((DataGrid)grid).SelectionMode = mode == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }

        private static void OnFilterCriteriaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CriteriaOperator criteria = (CriteriaOperator)e.NewValue;
            ((GridControl)d).Items.Filter = criteria == null ? null : new Predicate<object>(criteria.Fit);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            GenerateColumns();
        }

        /// <summary>Creates a GridColumn per field of the items, as AutoGenerateColumns says.</summary>
        private void GenerateColumns()
        {
            if (AutoGenerateColumns == AutoGenerateColumnsMode.None || ItemsSource == null)
                return;
            ReadOnlyCollection<ItemPropertyInfo> fields = ((IItemProperties)Items).ItemProperties;
            if (fields == null)
                return;
            foreach (GridColumn old in Columns.Where(c => c.IsGenerated).ToList())
                Columns.Remove(old);
            foreach (ItemPropertyInfo field in fields)
                Columns.Add(new GridColumn { FieldName = field.Name, Header = field.Name, IsGenerated = true });
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedEventArgs());
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (!Equals(lastCurrentItem, CurrentItem))
            {
                lastCurrentItem = CurrentItem;
                CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(CurrentItem));
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            if (!e.Cancel)
                View?.OnShowingEditor();
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);
            View?.OnCellEditEnding(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (View != null && !e.Handled)
                View.RaiseEvent(new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key) { RoutedEvent = KeyDownEvent });
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange != 0 && View != null)
                View.OnScrolled(e.VerticalOffset - e.VerticalChange, e.VerticalOffset);
        }
    }

    public class TableView : Control
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(true, (d, e) => ((TableView)d).Apply()));

        /// <summary>
        /// This value is stored but never read, so no group panel appears. In DevExpress it shows
        /// the panel used to group rows by dragging column headers.
        /// </summary>
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(
            "ShowGroupPanel", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register(
            "AutoWidth", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(false, (d, e) => ((TableView)d).Apply()));

        public static readonly DependencyProperty AllowScrollAnimationProperty = DependencyProperty.Register(
            "AllowScrollAnimation", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ScrollAnimationModeProperty = DependencyProperty.Register(
            "ScrollAnimationMode", typeof(ScrollAnimationMode), typeof(TableView), new FrameworkPropertyMetadata(ScrollAnimationMode.EaseOut));

        public static readonly DependencyProperty AllowPerPixelScrollingProperty = DependencyProperty.Register(
            "AllowPerPixelScrolling", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(false, (d, e) => ((TableView)d).Apply()));

        /// <summary>
        /// This value is only stored, and no cell context menu depends on it here. In DevExpress it
        /// turns the row cell menu on or off.
        /// </summary>
        private static readonly DependencyProperty IsRowCellMenuEnabledProperty = DependencyProperty.Register(
            "IsRowCellMenuEnabled", typeof(bool), typeof(TableView), new FrameworkPropertyMetadata(true));

        private GridControl grid;

        public bool AllowEditing
        {
            get { return (bool)GetValue(AllowEditingProperty); }
            set { SetValue(AllowEditingProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }

        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        public bool AllowScrollAnimation
        {
            get { return (bool)GetValue(AllowScrollAnimationProperty); }
            set { SetValue(AllowScrollAnimationProperty, value); }
        }

        public ScrollAnimationMode ScrollAnimationMode
        {
            get { return (ScrollAnimationMode)GetValue(ScrollAnimationModeProperty); }
            set { SetValue(ScrollAnimationModeProperty, value); }
        }

        public bool AllowPerPixelScrolling
        {
            get { return (bool)GetValue(AllowPerPixelScrollingProperty); }
            set { SetValue(AllowPerPixelScrollingProperty, value); }
        }

        public bool IsRowCellMenuEnabled
        {
            get { return (bool)GetValue(IsRowCellMenuEnabledProperty); }
            set { SetValue(IsRowCellMenuEnabledProperty, value); }
        }

        public bool IsEditing { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return grid?.ItemsSource; }
            set { grid.ItemsSource = value; }
        }

        public int FocusedRowHandle
        {
            // With no current item this stub gives -1. DevExpress gives
            // GridControl.InvalidRowHandle there and uses negative handles for group rows.
            get { return grid == null || grid.CurrentItem == null ? -1 : grid.Items.IndexOf(grid.CurrentItem); }
            set { FocusedRow = grid?.GetRow(value); }
        }

        public object FocusedRow
        {
            get { return grid?.CurrentItem; }
            set
            {
                grid.CurrentItem = value;
                grid.SelectedItem = value;
                if (value != null)
                    grid.ScrollIntoView(value);
            }
        }

        public GridColumn FocusedColumn
        {
            get { return grid?.CurrentColumn as GridColumn; }
            set { grid.CurrentColumn = value; }
        }

        public IList<GridColumn> VisibleColumns
        {
            get { return grid == null ? new List<GridColumn>() : grid.Columns.Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList(); }
        }

        /// <summary>
        /// This event is raised with plain RoutedEventArgs after the DataGrid's edit has already
        /// begun, so a handler cannot stop the editor from opening. DevExpress lets a handler do
        /// that through ShowingEditorEventArgs.Cancel.
        /// </summary>
        public event RoutedEventHandler ShowingEditor;
        /// <summary>
        /// In this stub the event is raised once, when the edit is committed and just before
        /// CellValueChanged. DevExpress raises it while the value changes in the editor, before the
        /// value is posted.
        /// </summary>
        public event CellValueChangedEventHandler CellValueChanging;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CustomScrollAnimationEventHandler CustomScrollAnimation;

        internal void Attach(GridControl owner)
        {
            grid = owner;
            Apply();
        }

        private void Apply()
        {
            if (grid == null)
                return;
            grid.IsReadOnly = !AllowEditing;
            grid.ColumnWidth = AutoWidth ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
            VirtualizingPanel.SetScrollUnit(grid, AllowPerPixelScrolling ? ScrollUnit.Pixel : ScrollUnit.Item);
        }

        public void BestFitColumns()
        {
            foreach (GridColumn column in grid.Columns)
                column.Width = DataGridLength.Auto;
        }

        public void MoveFocusedRow(int rowHandle)
        {
            FocusedRowHandle = rowHandle;
        }

        public void MoveFirstRow()
        {
            FocusedRowHandle = 0;
        }

        public void MoveNextRow()
        {
            if (FocusedRowHandle < grid.Items.Count - 1)
                FocusedRowHandle = FocusedRowHandle + 1;
        }

        public void ShowEditor()
        {
            grid.BeginEdit();
        }

        public void PostEditor()
        {
            grid.CommitEdit(DataGridEditingUnit.Cell, true);
        }

        public void ExportToCsv(string path)
        {
            List<GridColumn> columns = VisibleColumns.ToList();
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(",", columns.Select(c => Quote(Convert.ToString(c.Header ?? c.FieldName, CultureInfo.CurrentCulture)))));
            foreach (object row in grid.Items)
                csv.AppendLine(string.Join(",", columns.Select(c => Quote(grid.GetDisplayText(c, GridControl.GetFieldValue(row, c.FieldName))))));
            File.WriteAllText(path, csv.ToString());
        }

        private static string Quote(string text)
        {
            text = text ?? string.Empty;
            return text.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }

        internal void OnShowingEditor()
        {
            IsEditing = true;
            ShowingEditor?.Invoke(this, new RoutedEventArgs());
        }

        internal void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
            if (e.Cancel || e.EditAction != DataGridEditAction.Commit || !(e.Column is GridColumn column))
                return;
            int rowHandle = grid.Items.IndexOf(e.Row.Item);
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column));
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column))));
        }

        /// <summary>
        /// No scroll animation runs in this stub. EaseOut mode has no effect, and a Storyboard that
        /// a CustomScrollAnimation handler sets is never started. DevExpress animates the scroll
        /// when AllowScrollAnimation is on.
        /// </summary>
        internal void OnScrolled(double oldOffset, double newOffset)
        {
            if (AllowScrollAnimation && ScrollAnimationMode == ScrollAnimationMode.Custom)
                CustomScrollAnimation?.Invoke(this, new CustomScrollAnimationEventArgs(oldOffset, newOffset));
        }
    }

    /// <summary>Lets the user drag the selected items of a list box into another list box that has a manager too.</summary>
    public class ListBoxDragDropManager : Behavior
    {
        private const string Format = "DevExpress.Xpf.Grid.ListBoxDragDropManager";
        private Point? start;

        internal override void OnAttached()
        {
            ListBox list = (ListBox)AssociatedObject;
            list.AllowDrop = true;
            list.PreviewMouseLeftButtonDown += (s, e) => start = e.GetPosition(list);
            list.PreviewMouseLeftButtonUp += (s, e) => start = null;
            list.PreviewMouseMove += OnMouseMove;
            list.Drop += OnDrop;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            ListBox list = (ListBox)AssociatedObject;
            if (start == null || e.LeftButton != MouseButtonState.Pressed || list.SelectedItems.Count == 0)
                return;
            Vector moved = e.GetPosition(list) - start.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            start = null;
            var data = new DataObject(Format, new object[] { list, list.SelectedItems.Cast<object>().ToList() });
            DragDrop.DoDragDrop(list, data, DragDropEffects.Move);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(Format) is object[] payload))
                return;
            ListBoxEdit source = (ListBoxEdit)payload[0];
            ListBoxEdit target = (ListBoxEdit)AssociatedObject;
            // Dropping items on the list box the drag began in does nothing here. The DevExpress
            // manager can also reorder items within one list.
            if (source == target)
                return;
            foreach (object item in (List<object>)payload[1])
            {
                if (source.ItemsSource is IList from)
                    from.Remove(item);
                else
                    source.Items.Remove(item);
                if (target.ItemsSource is IList to)
                    to.Add(item);
                else
                    target.Items.Add(item);
            }
            e.Handled = true;
        }
    }
}
