// Replaces DevExpress.Xpf.Charts: ChartControl hosting an XYDiagram2D that draws its series, the strips and the constant
// lines of its axes; series take their points from DataSource (ArgumentDataMember, ValueDataMember).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty("Diagram")]
    public class ChartControl : ContentControl
    {
        private static readonly RoutedEvent BoundDataChangedEvent = EventManager.RegisterRoutedEvent(
            "BoundDataChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ChartControl));

        public XYDiagram2D Diagram
        {
            get { return Content as XYDiagram2D; }
            set { Content = value; }
        }

        public event RoutedEventHandler BoundDataChanged
        {
            add { AddHandler(BoundDataChangedEvent, value); }
            remove { RemoveHandler(BoundDataChangedEvent, value); }
        }

        internal void OnBoundDataChanged()
        {
            RaiseEvent(new RoutedEventArgs(BoundDataChangedEvent, this));
        }
    }

    public enum ConstantLineTitleAlignment
    {
        Near,
        Far
    }

    public class ConstantLineTitle : ContentControl
    {
        public ConstantLineTitleAlignment Alignment { get; set; } = ConstantLineTitleAlignment.Far;
    }

    public class ConstantLine
    {
        public ConstantLine()
        {
        }

        public ConstantLine(object value, string title)
        {
            Value = value;
            Title = new ConstantLineTitle { Content = title };
        }

        public object Value { get; set; }
        public Brush Brush { get; set; } = Brushes.Black;
        public ConstantLineTitle Title { get; set; } = new ConstantLineTitle();
    }

    public class Strip
    {
        public Strip(object minLimit, object maxLimit)
        {
            MinLimit = minLimit;
            MaxLimit = maxLimit;
        }

        internal object MinLimit { get; }
        internal object MaxLimit { get; }
        public Brush Brush { get; set; } = Brushes.LightGray;
    }

    public class ConstantLineCollection : ObservableCollection<ConstantLine>
    {
        public void AddRange(IEnumerable<ConstantLine> lines)
        {
            foreach (ConstantLine line in lines)
                Add(line);
        }
    }

    public class StripCollection : ObservableCollection<Strip>
    {
    }

    public class Axis2D
    {
        internal Axis2D(XYDiagram2D diagram)
        {
            ConstantLinesBehind.CollectionChanged += (s, e) => diagram.InvalidateVisual();
            Strips.CollectionChanged += (s, e) => diagram.InvalidateVisual();
        }

        public ConstantLineCollection ConstantLinesBehind { get; } = new ConstantLineCollection();
        public StripCollection Strips { get; } = new StripCollection();
    }

    public class SeriesPoint
    {
        internal SeriesPoint(object argument, double value)
        {
            Argument = argument;
            Value = value;
        }

        internal object Argument { get; }
        internal double Value { get; }
    }

    public class Series : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(object), typeof(Series), new FrameworkPropertyMetadata(null, (d, e) => ((Series)d).Bind()));

        public static readonly DependencyProperty ArgumentDataMemberProperty = DependencyProperty.Register(
            "ArgumentDataMember", typeof(string), typeof(Series), new FrameworkPropertyMetadata(null, (d, e) => ((Series)d).Bind()));

        public static readonly DependencyProperty ValueDataMemberProperty = DependencyProperty.Register(
            "ValueDataMember", typeof(string), typeof(Series), new FrameworkPropertyMetadata(null, (d, e) => ((Series)d).Bind()));

        /// <summary>
        /// Brush is not public here, so every series draws in SteelBlue; DevExpress gives each
        /// series its own palette colour unless one is set.
        /// </summary>
        private static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush", typeof(Brush), typeof(Series), new FrameworkPropertyMetadata(Brushes.SteelBlue));

        internal XYDiagram2D Diagram;

        public object DataSource
        {
            get { return GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public string ArgumentDataMember
        {
            get { return (string)GetValue(ArgumentDataMemberProperty); }
            set { SetValue(ArgumentDataMemberProperty, value); }
        }

        public string ValueDataMember
        {
            get { return (string)GetValue(ValueDataMemberProperty); }
            set { SetValue(ValueDataMemberProperty, value); }
        }

        internal Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public ObservableCollection<SeriesPoint> Points { get; } = new ObservableCollection<SeriesPoint>();

        private static object Read(object row, string member)
        {
            if (row is DataRowView drv)
                return drv.Row.Table.Columns.Contains(member) ? drv[member] : null;
            return TypeDescriptor.GetProperties(row)[member]?.GetValue(row);
        }

        /// <summary>
        /// Points are rebuilt only when DataSource or a data member property is set; rows added to
        /// or removed from the same source later are not picked up, whereas DevExpress follows
        /// change notifications of its data source.
        /// </summary>
        internal void Bind()
        {
            Points.Clear();
            if (DataSource is IEnumerable rows && ArgumentDataMember != null && ValueDataMember != null)
            {
                foreach (object row in rows)
                {
                    object value = Read(row, ValueDataMember);
                    if (value != null && value != DBNull.Value)
                        Points.Add(new SeriesPoint(Read(row, ArgumentDataMember), Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                }
            }
            if (Diagram != null)
            {
                Diagram.InvalidateVisual();
                (Diagram.Parent as ChartControl)?.OnBoundDataChanged();
            }
        }
    }

    public class LineSeries2D : Series
    {
    }

    /// <summary>The plot: strips behind, then the series lines, then the constant lines with their titles.</summary>
    [ContentProperty("Series")]
    public class XYDiagram2D : FrameworkElement
    {
        private readonly List<object> logical = new List<object>();

        public XYDiagram2D()
        {
            AxisX = new Axis2D(this);
            AxisY = new Axis2D(this);
            Series.CollectionChanged += (s, e) =>
            {
                foreach (object old in logical)
                    RemoveLogicalChild(old);
                logical.Clear();
                foreach (Series series in Series)
                {
                    series.Diagram = this;
                    AddLogicalChild(series);
                    logical.Add(series);
                }
                InvalidateVisual();
            };
        }

        public Axis2D AxisX { get; }
        public Axis2D AxisY { get; }
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        protected override IEnumerator LogicalChildren
        {
            get { return logical.GetEnumerator(); }
        }

        /// <summary>
        /// Arguments that don't convert to double, such as strings or DateTime values, give null
        /// and their points are left out; DevExpress plots these on qualitative and date-time
        /// scales.
        /// </summary>
        private static double? ToDouble(object value)
        {
            try
            {
                return value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Only strips, series lines and constant lines are drawn, with the range taken from their
        /// extremes; DevExpress also draws the axes with their labels.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            double width = ActualWidth, height = ActualHeight;
            if (width <= 0 || height <= 0)
                return;
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
            var points = Series.SelectMany(s => s.Points.Select(p => new { X = ToDouble(p.Argument), Y = p.Value })).Where(p => p.X.HasValue).ToList();
            var xs = points.Select(p => p.X.Value)
                .Concat(AxisX.ConstantLinesBehind.Select(l => ToDouble(l.Value)).Where(v => v.HasValue).Select(v => v.Value))
                .Concat(AxisX.Strips.SelectMany(s => new[] { ToDouble(s.MinLimit), ToDouble(s.MaxLimit) }).Where(v => v.HasValue).Select(v => v.Value)).ToList();
            var ys = points.Select(p => p.Y).Where(y => !double.IsNaN(y))
                .Concat(AxisY.ConstantLinesBehind.Select(l => ToDouble(l.Value)).Where(v => v.HasValue).Select(v => v.Value)).ToList();
            if (xs.Count == 0 || ys.Count == 0)
                return;
            double minX = xs.Min(), maxX = xs.Max(), minY = ys.Min(), maxY = ys.Max();
            if (maxX == minX) maxX = minX + 1;
            if (maxY == minY) maxY = minY + 1;
            Func<double, double> px = x => (x - minX) / (maxX - minX) * width;
            Func<double, double> py = y => height - (y - minY) / (maxY - minY) * height;

            foreach (Strip strip in AxisX.Strips)
            {
                double? a = ToDouble(strip.MinLimit), b = ToDouble(strip.MaxLimit);
                if (a.HasValue && b.HasValue)
                    dc.DrawRectangle(strip.Brush, null, new Rect(new Point(px(a.Value), 0), new Point(px(b.Value), height)));
            }

            foreach (Series series in Series)
            {
                var line = series.Points.Where(p => ToDouble(p.Argument).HasValue && !double.IsNaN(p.Value))
                    .Select(p => new Point(px(ToDouble(p.Argument).Value), py(p.Value))).ToList();
                var pen = new Pen(series.Brush, 1.5);
                for (int i = 1; i < line.Count; i++)
                    dc.DrawLine(pen, line[i - 1], line[i]);
            }

            foreach (ConstantLine l in AxisX.ConstantLinesBehind)
            {
                double? v = ToDouble(l.Value);
                if (!v.HasValue) continue;
                double x = px(v.Value);
                dc.DrawLine(new Pen(l.Brush, 1), new Point(x, 0), new Point(x, height));
                DrawTitle(dc, l.Title, new Point(x + 2, l.Title?.Alignment == ConstantLineTitleAlignment.Near ? height - 14 : 0));
            }
            foreach (ConstantLine l in AxisY.ConstantLinesBehind)
            {
                double? v = ToDouble(l.Value);
                if (!v.HasValue) continue;
                double y = py(v.Value);
                dc.DrawLine(new Pen(l.Brush, 1), new Point(0, y), new Point(width, y));
                DrawTitle(dc, l.Title, new Point(l.Title?.Alignment == ConstantLineTitleAlignment.Near ? 2 : width - 80, y - 14));
            }
        }

        private void DrawTitle(DrawingContext dc, ConstantLineTitle title, Point at)
        {
            if (title?.Content == null)
                return;
            object content = title.Content is ContentControl cc ? cc.Content : title.Content;
            var text = new FormattedText(Convert.ToString(content, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 10, title.Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, at);
        }
    }
}
