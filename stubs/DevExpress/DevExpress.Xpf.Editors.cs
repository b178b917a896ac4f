// Replaces DevExpress.Xpf.Editors: the editors derive from the WPF control each extends (TextEdit : TextBox,
// SpinEdit : TextEdit, ComboBoxEdit : LookUpEditBase : ComboBox, ListBoxEdit : ListBox, CheckEdit : BaseEdit : CheckBox,
// PasswordBoxEdit hosting a PasswordBox, PopupColorEdit : ComboBox of colours, DateEdit : DatePicker,
// ProgressBarEdit : ProgressBar). BaseEdit is the base of CheckEdit; it owns the EditValue property and the
// EditValueChanged routed event that the other editors share (AddOwner), so handlers added through
// BaseEdit.EditValueChangedEvent see every editor. As in DevExpress, the list editors keep Items apart from ItemsSource:
// they show ItemsSource when it is set, else Items, each through a view of its own that their FilterCriteria filters,
// and they do not follow that view's current item, so they stay empty until the code or the user chooses.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Carries no OldValue or NewValue, which DevExpress's EditValueChangedEventArgs provides;
    /// handlers must read the value from the editor.
    /// </summary>
    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        internal EditValueChangedEventArgs() : base(BaseEdit.EditValueChangedEvent)
        {
        }
    }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);

    /// <summary>
    /// Has no IsCancel; a change announced through it cannot be stopped, unlike DevExpress.
    /// </summary>
    public class EditValueChangingEventArgs : EditValueChangedEventArgs
    {
        internal EditValueChangingEventArgs()
        {
        }
    }

    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    /// <summary>
    /// Carries no IsSpinUp, so a Spin handler cannot tell the direction as it can in DevExpress.
    /// </summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        internal SpinEventArgs()
        {
        }
    }

    public delegate void SpinEventHandler(object sender, SpinEventArgs e);

    /// <summary>Shows an editor's NullText over it while its text is empty.</summary>
    internal class NullTextAdorner : Adorner
    {
        private readonly Func<string> nullText;
        private readonly Func<bool> isEmpty;

        private NullTextAdorner(UIElement owner, Func<string> nullText, Func<bool> isEmpty) : base(owner)
        {
            this.nullText = nullText;
            this.isEmpty = isEmpty;
            IsHitTestVisible = false;
        }

        internal static void Attach(Control owner, Func<string> nullText, Func<bool> isEmpty)
        {
            owner.Loaded += (s, e) =>
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(owner);
                if (layer != null && layer.GetAdorners(owner) == null)
                    layer.Add(new NullTextAdorner(owner, nullText, isEmpty));
            };
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            string text = nullText();
            if (string.IsNullOrEmpty(text) || !isEmpty())
                return;
            Control owner = (Control)AdornedElement;
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(owner.FontFamily, FontStyles.Italic, owner.FontWeight, owner.FontStretch), owner.FontSize, Brushes.Gray,
                VisualTreeHelper.GetDpi(owner).PixelsPerDip);
            drawingContext.DrawText(formatted, new Point(owner.Padding.Left + owner.BorderThickness.Left + 3, Math.Max(0, (owner.ActualHeight - formatted.Height) / 2)));
        }
    }

    /// <summary>
    /// Only CheckEdit derives from this class here, whereas every DevExpress editor derives from
    /// BaseEdit; there is also no EditValueChanged CLR event, so its routed event is reached
    /// through AddHandler.
    /// </summary>
    public class BaseEdit : CheckBox
    {
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            "EditValueChanged", RoutingStrategy.Direct, typeof(EditValueChangedEventHandler), typeof(BaseEdit));

        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged));

        /// <summary>
        /// Finds only a CheckEdit here, since the other editors do not derive from BaseEdit;
        /// DevExpress finds whichever editor holds the element.
        /// </summary>
        public static BaseEdit GetOwnerEdit(DependencyObject d)
        {
            while (d != null && !(d is BaseEdit))
                d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            return (BaseEdit)d;
        }

        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue);
        }

        internal virtual void OnEditValueChanged(object oldValue, object newValue)
        {
            RaiseEvent(new EditValueChangedEventArgs());
        }

        /// <summary>
        /// Internal here, while DevExpress's BaseEdit.EditValue is public.
        /// </summary>
        internal object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }
    }

    public class CheckEdit : BaseEdit
    {
        private static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(CheckEdit), new FrameworkPropertyMetadata(false));

        private bool syncing;

        public CheckEdit()
        {
            SyncEditValue();
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        protected override void OnToggle()
        {
            if (!IsReadOnly)
                base.OnToggle();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            SyncEditValue();
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            SyncEditValue();
            base.OnUnchecked(e);
        }

        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            SyncEditValue();
            base.OnIndeterminate(e);
        }

        private void SyncEditValue()
        {
            if (syncing)
                return;
            syncing = true;
            EditValue = IsChecked;
            syncing = false;
        }

        internal override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!syncing)
            {
                syncing = true;
                IsChecked = newValue == null ? (bool?)null : Convert.ToBoolean(newValue, CultureInfo.InvariantCulture);
                syncing = false;
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }

    public class TextEdit : TextBox
    {
        private static readonly DependencyProperty EditValueProperty = BaseEdit.EditValueProperty.AddOwner(typeof(TextEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged, CoerceEditValue));

        public static readonly RoutedEvent EditValueChangedEvent = BaseEdit.EditValueChangedEvent.AddOwner(typeof(TextEdit));

        private static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(
            "NullText", typeof(string), typeof(TextEdit), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private bool fromText;
        private bool toText;

        public TextEdit()
        {
            NullTextAdorner.Attach(this, () => NullText, () => string.IsNullOrEmpty(Text));
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        public event EditValueChangingEventHandler EditValueChanging;

        private static object CoerceEditValue(DependencyObject d, object baseValue)
        {
            TextEdit edit = (TextEdit)d;
            object value = edit.CoerceEditValue(baseValue);
            object current = edit.EditValue;
            if (edit.EditValueChanging != null && !Equals(current, value))
                edit.EditValueChanging(edit, new EditValueChangingEventArgs());
            return value;
        }

        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextEdit edit = (TextEdit)d;
            edit.OnEditValueChanged(e.OldValue, e.NewValue);
            if (!edit.fromText)
            {
                edit.toText = true;
                edit.Text = edit.EditValueToText(e.NewValue);
                edit.toText = false;
            }
            edit.RaiseEvent(new EditValueChangedEventArgs());
        }

        internal virtual object CoerceEditValue(object value)
        {
            return value;
        }

        internal virtual void OnEditValueChanged(object oldValue, object newValue)
        {
        }

        internal virtual string EditValueToText(object value)
        {
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        internal virtual bool TryTextToEditValue(string text, out object value)
        {
            value = text;
            return true;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            InvalidateAdorner();
            if (toText)
                return;
            if (TryTextToEditValue(Text, out object value))
            {
                fromText = true;
                EditValue = value;
                fromText = false;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            toText = true;
            Text = EditValueToText(EditValue);
            toText = false;
        }

        private void InvalidateAdorner()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            layer?.Update(this);
        }
    }

    /// <summary>
    /// No spin buttons are shown; only the Up and Down keys and, with focus inside, the mouse wheel
    /// spin the value, whereas DevExpress's SpinEdit has buttons.
    /// </summary>
    public class SpinEdit : TextEdit
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue", typeof(decimal?), typeof(SpinEdit), new FrameworkPropertyMetadata(null, OnRangeChanged));

        private static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue", typeof(decimal?), typeof(SpinEdit), new FrameworkPropertyMetadata(null, OnRangeChanged));

        private static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(decimal), typeof(SpinEdit), new FrameworkPropertyMetadata(1m));

        public static readonly DependencyProperty IsFloatValueProperty = DependencyProperty.Register(
            "IsFloatValue", typeof(bool), typeof(SpinEdit), new FrameworkPropertyMetadata(true, OnRangeChanged));

        public SpinEdit()
        {
            EditValue = 0m;
        }

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal? MinValue
        {
            get { return (decimal?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public decimal? MaxValue
        {
            get { return (decimal?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public decimal Increment
        {
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public bool IsFloatValue
        {
            get { return (bool)GetValue(IsFloatValueProperty); }
            set { SetValue(IsFloatValueProperty, value); }
        }

        private decimal Limit(decimal value)
        {
            if (!IsFloatValue)
                value = Math.Round(value);
            if (MinValue.HasValue && value < MinValue.Value)
                value = MinValue.Value;
            if (MaxValue.HasValue && value > MaxValue.Value)
                value = MaxValue.Value;
            return value;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            return ((SpinEdit)d).Limit((decimal)baseValue);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SpinEdit)d).EditValue = e.NewValue;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        internal override object CoerceEditValue(object value)
        {
            if (value == null || value is string s && s.Length == 0)
                return Limit(0m);
            return Limit(Convert.ToDecimal(value, CultureInfo.CurrentCulture));
        }

        internal override void OnEditValueChanged(object oldValue, object newValue)
        {
            Value = (decimal)newValue;
        }

        internal override bool TryTextToEditValue(string text, out object value)
        {
            bool ok = decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal d);
            value = d;
            return ok;
        }

        private void SpinBy(bool up)
        {
            Value = Limit(Value + (up ? Increment : -Increment));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!IsReadOnly && (e.Key == Key.Up || e.Key == Key.Down))
            {
                SpinBy(e.Key == Key.Up);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (!IsReadOnly && IsKeyboardFocusWithin)
            {
                SpinBy(e.Delta > 0);
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }
    }

    public class LookUpEditBase : ComboBox
    {
        private static readonly DependencyProperty EditValueProperty = BaseEdit.EditValueProperty.AddOwner(typeof(LookUpEditBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged));

        private static readonly RoutedEvent EditValueChangedEvent = BaseEdit.EditValueChangedEvent.AddOwner(typeof(LookUpEditBase));

        private static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(
            "NullText", typeof(string), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly DependencyProperty AllowSpinOnMouseWheelProperty = DependencyProperty.Register(
            "AllowSpinOnMouseWheel", typeof(bool), typeof(LookUpEditBase), new FrameworkPropertyMetadata(true));

        private static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(LookUpEditBase), new FrameworkPropertyMetadata(null, OnFilterCriteriaChanged));

        private bool fromSelection;
        private IEnumerable itemsSource;

        public LookUpEditBase()
        {
            IsEditable = true;
            IsSynchronizedWithCurrentItem = false;
            base.ItemsSource = CriteriaOperator.View(Items, null);
            NullTextAdorner.Attach(this, () => NullText, () => SelectedIndex < 0 && string.IsNullOrEmpty(Text));
        }

        public new ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public new IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; base.ItemsSource = CriteriaOperator.View(value ?? Items, FilterCriteria); }
        }

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }

        public bool AllowSpinOnMouseWheel
        {
            get { return (bool)GetValue(AllowSpinOnMouseWheelProperty); }
            set { SetValue(AllowSpinOnMouseWheelProperty, value); }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public string DisplayMember
        {
            get { return DisplayMemberPath; }
            set { DisplayMemberPath = value; }
        }

        public string ValueMember
        {
            get { return SelectedValuePath; }
            set { SelectedValuePath = value; }
        }

        public bool IsTextEditable
        {
            get { return IsEditable; }
            set { IsEditable = value; }
        }

        public string DisplayText
        {
            get { return Text; }
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        public event RoutedEventHandler SelectedIndexChanged;

        public event SpinEventHandler Spin;

        public void Clear()
        {
            EditValue = null;
        }

        public void RefreshData()
        {
            base.Items.Refresh();
        }

        private static void OnFilterCriteriaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CriteriaOperator criteria = (CriteriaOperator)e.NewValue;
            ((ItemsControl)d).Items.Filter = criteria == null ? null : new Predicate<object>(criteria.Fit);
        }

        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LookUpEditBase edit = (LookUpEditBase)d;
            if (!edit.fromSelection)
            {
                if (e.NewValue == null)
                {
                    edit.SelectedIndex = -1;
                    edit.Text = string.Empty;
                }
                else
                {
                    edit.SelectedValue = e.NewValue;
                    if (edit.SelectedIndex < 0 && edit.IsEditable)
                        edit.Text = e.NewValue.ToString();
                }
            }
            edit.RaiseEvent(new EditValueChangedEventArgs());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            fromSelection = true;
            EditValue = SelectedIndex < 0 ? null : SelectedValue;
            fromSelection = false;
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs(e.RoutedEvent, this));
            AdornerLayer.GetAdornerLayer(this)?.Update(this);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (AllowSpinOnMouseWheel && !IsDropDownOpen && !IsReadOnly && IsKeyboardFocusWithin)
            {
                var args = new SpinEventArgs();
                Spin?.Invoke(this, args);
                if (!args.Handled)
                {
                    int index = SelectedIndex + (e.Delta > 0 ? -1 : 1);
                    if (index >= 0 && index < base.Items.Count)
                        SelectedIndex = index;
                }
                e.Handled = true;
            }
            base.OnMouseWheel(e);
        }
    }

    /// <summary>With editable text, the typed text that matches no item is its EditValue.</summary>
    public class ComboBoxEdit : LookUpEditBase
    {
        public ComboBoxEdit()
        {
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((s, e) =>
            {
                if (IsEditable && SelectedIndex < 0 && Text != Convert.ToString(EditValue, CultureInfo.CurrentCulture))
                    EditValue = Text.Length == 0 ? null : Text;
            }));
        }
    }

    public class BaseEditStyleSettings
    {
        internal virtual void Apply(ListBoxEdit edit)
        {
        }
    }

    /// <summary>List box items shown with a check box that follows their selection.</summary>
    public class CheckedListBoxEditStyleSettings : BaseEditStyleSettings
    {
        internal override void Apply(ListBoxEdit edit)
        {
            edit.SelectionMode = SelectionMode.Multiple;
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ListBoxItem), 1),
                Mode = BindingMode.TwoWay
            });
            // The display member is read once, when the style settings are set, and DisplayMember
            // set afterwards is not used for the check boxes; DevExpress applies the settings
            // whatever the order.
            check.SetBinding(ContentControl.ContentProperty, new Binding(edit.DisplayMemberPath ?? string.Empty));
            edit.DisplayMemberPath = null;
            edit.ItemTemplate = new DataTemplate { VisualTree = check };
        }
    }

    public class ListBoxEditItem : ListBoxItem
    {
    }

    public class ListBoxEdit : ListBox
    {
        private static readonly DependencyProperty EditValueProperty = BaseEdit.EditValueProperty.AddOwner(typeof(ListBoxEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged));

        private static readonly RoutedEvent EditValueChangedEvent = BaseEdit.EditValueChangedEvent.AddOwner(typeof(ListBoxEdit));

        private static readonly DependencyProperty FilterCriteriaProperty = DependencyProperty.Register(
            "FilterCriteria", typeof(CriteriaOperator), typeof(ListBoxEdit), new FrameworkPropertyMetadata(null, OnFilterCriteriaChanged));

        private bool fromSelection;
        private BaseEditStyleSettings styleSettings;
        private IEnumerable itemsSource;

        public ListBoxEdit()
        {
            IsSynchronizedWithCurrentItem = false;
            base.ItemsSource = CriteriaOperator.View(Items, null);
        }

        public new ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public new IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { itemsSource = value; base.ItemsSource = CriteriaOperator.View(value ?? Items, FilterCriteria); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxEditItem();
        }

        /// <summary>
        /// Private here, while DevExpress's ListBoxEdit exposes EditValue publicly.
        /// </summary>
        private object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public CriteriaOperator FilterCriteria
        {
            get { return (CriteriaOperator)GetValue(FilterCriteriaProperty); }
            set { SetValue(FilterCriteriaProperty, value); }
        }

        public string DisplayMember
        {
            get { return DisplayMemberPath; }
            set { DisplayMemberPath = value; }
        }

        public BaseEditStyleSettings StyleSettings
        {
            get { return styleSettings; }
            set
            {
                styleSettings = value;
                value?.Apply(this);
            }
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        public event RoutedEventHandler SelectedIndexChanged;

        private static void OnFilterCriteriaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CriteriaOperator criteria = (CriteriaOperator)e.NewValue;
            ((ItemsControl)d).Items.Filter = criteria == null ? null : new Predicate<object>(criteria.Fit);
        }

        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBoxEdit edit = (ListBoxEdit)d;
            if (!edit.fromSelection)
            {
                edit.fromSelection = true;
                if (edit.SelectionMode == SelectionMode.Single)
                    edit.SelectedValue = e.NewValue;
                else
                {
                    edit.SelectedItems.Clear();
                    if (e.NewValue is System.Collections.IEnumerable values && !(e.NewValue is string))
                        foreach (object v in values)
                            edit.SelectedItems.Add(v);
                }
                edit.fromSelection = false;
            }
            edit.RaiseEvent(new EditValueChangedEventArgs());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!fromSelection)
            {
                fromSelection = true;
                EditValue = SelectionMode == SelectionMode.Single ? SelectedValue : SelectedItems.Cast<object>().ToList();
                fromSelection = false;
            }
            SelectedIndexChanged?.Invoke(this, new RoutedEventArgs(e.RoutedEvent, this));
        }
    }

    /// <summary>PasswordBox is sealed: the editor hosts one and hands its text on.</summary>
    public class PasswordBoxEdit : ContentControl
    {
        private readonly PasswordBox box = new PasswordBox();

        public PasswordBoxEdit()
        {
            Content = box;
            Focusable = false;
            IsTabStop = false;
        }

        public string Text
        {
            get { return box.Password; }
            set { box.Password = value; }
        }

        public void SelectAll()
        {
            box.SelectAll();
        }
    }

    /// <summary>A drop-down of the named colours; Color is the chosen one.</summary>
    public class PopupColorEdit : ComboBox
    {
        private static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            "Color", typeof(Color), typeof(PopupColorEdit),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        private static readonly RoutedEvent EditValueChangedEvent = BaseEdit.EditValueChangedEvent.AddOwner(typeof(PopupColorEdit));

        /// <summary>
        /// The list holds the named Colors, and a colour set from code is appended; DevExpress's
        /// PopupColorEdit shows a palette of theme and standard colours with a custom colour picker
        /// instead.
        /// </summary>
        public PopupColorEdit()
        {
            foreach (PropertyInfo p in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Items.Add((Color)p.GetValue(null));
            var swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(FrameworkElement.WidthProperty, 40.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 14.0);
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetBinding(Border.BackgroundProperty, new Binding { Converter = new ColorToBrushConverter() });
            ItemTemplate = new DataTemplate { VisualTree = swatch };
            SelectedItem = Color;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event EditValueChangedEventHandler EditValueChanged
        {
            add { AddHandler(EditValueChangedEvent, value); }
            remove { RemoveHandler(EditValueChangedEvent, value); }
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupColorEdit edit = (PopupColorEdit)d;
            if (!edit.Items.Contains(e.NewValue))
                edit.Items.Add(e.NewValue);
            edit.SelectedItem = e.NewValue;
            edit.RaiseEvent(new EditValueChangedEventArgs());
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is Color c)
                Color = c;
        }

        private class ColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Color c ? new SolidColorBrush(c) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    public class DateEdit : DatePicker
    {
        private static readonly DependencyProperty EditValueProperty = BaseEdit.EditValueProperty.AddOwner(typeof(DateEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnEditValueChanged));

        /// <summary>
        /// Stored only: no mask is applied to input or display here, while DevExpress's DateEdit
        /// formats and restricts input by it.
        /// </summary>
        private static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            "Mask", typeof(string), typeof(DateEdit), new FrameworkPropertyMetadata(null));

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public DateTime DateTime
        {
            get { return SelectedDate ?? DateTime.MinValue; }
            set { SelectedDate = value; }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>
        /// Raises no EditValueChanged, so handlers added through BaseEdit.EditValueChangedEvent do
        /// not hear date changes; DevExpress's DateEdit raises it.
        /// </summary>
        private static void OnEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateEdit edit = (DateEdit)d;
            if (e.NewValue == null || e.NewValue is string s && s.Length == 0)
                edit.SelectedDate = null;
            else if (e.NewValue is DateTime dt)
                edit.SelectedDate = dt;
            else if (DateTime.TryParse(e.NewValue.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed))
                edit.SelectedDate = parsed;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            object current = EditValue;
            DateTime? shown = current is DateTime dt ? dt
                : current != null && DateTime.TryParse(current.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime parsed) ? parsed : (DateTime?)null;
            if (shown != SelectedDate)
                EditValue = SelectedDate;
        }
    }

    public class ProgressBarEdit : ProgressBar
    {
        public event EditValueChangingEventHandler EditValueChanging;

        /// <summary>
        /// Raised after the value has changed and cannot cancel it; DevExpress raises
        /// EditValueChanging before the change.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            EditValueChanging?.Invoke(this, new EditValueChangingEventArgs());
        }
    }
}
