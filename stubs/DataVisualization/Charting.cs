// Stand-in for the WPF Toolkit's charting (System.Windows.Controls.DataVisualization.Toolkit): a chart that
// hosts line series, each drawn over its dependent axis (range, tick labels, grid lines) with category labels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation
    {
        /// <summary>
        /// Only Y exists in this stub, whereas the toolkit's enum also has None and X.
        /// </summary>
        Y
    }

    public enum AxisLocation
    {
        Left
    }

    public class LinearAxis
    {
        public AxisOrientation Orientation { get; set; }
        public AxisLocation Location { get; set; }
        public bool ShowGridLines { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
    }

    // The series overlay each other in the chart's single cell.
    [ContentProperty("Series")]
    public class Chart : Grid
    {
        private readonly ObservableCollection<LineSeries> series = new ObservableCollection<LineSeries>();

        public Chart()
        {
            series.CollectionChanged += OnSeriesChanged;
        }

        public Collection<LineSeries> Series
        {
            get { return series; }
        }

        /// <summary>
        /// Axes added here are only stored and are never drawn; a series draws only its own
        /// DependentRangeAxis, unlike the toolkit, where a chart's axes are shared by its series.
        /// </summary>
        public Collection<LinearAxis> Axes { get; } = new Collection<LinearAxis>();

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            foreach (LineSeries s in series)
            {
                Children.Add(s);
            }
        }
    }

    public class LineSeries : FrameworkElement
    {
        /// <summary>
        /// Only a new ItemsSource triggers a redraw, because the stub does not watch
        /// INotifyCollectionChanged; items added to or removed from the same collection do not
        /// appear, unlike the toolkit, which updates its data points.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable),
            typeof(LineSeries), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private const double LeftMargin = 40, TopMargin = 10, RightMargin = 10, BottomMargin = 24;
        private static readonly Brush LineBrush = Brushes.SteelBlue;
        private static readonly Pen LinePen = new Pen(LineBrush, 2);
        private static readonly Pen GridPen = new Pen(Brushes.LightGray, 1);
        private static readonly Pen AxisPen = new Pen(Brushes.Gray, 1);
        private LinearAxis dependentRangeAxis;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string IndependentValuePath { get; set; }

        public string DependentValuePath { get; set; }

        public LinearAxis DependentRangeAxis
        {
            get { return dependentRangeAxis; }
            set
            {
                dependentRangeAxis = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (ItemsSource == null)
            {
                return;
            }
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            foreach (object item in ItemsSource)
            {
                labels.Add(Convert.ToString(GetPathValue(item, IndependentValuePath), CultureInfo.CurrentCulture));
                values.Add(Convert.ToDouble(GetPathValue(item, DependentValuePath), CultureInfo.CurrentCulture));
            }
            Rect plot = new Rect(LeftMargin, TopMargin, Math.Max(0, ActualWidth - LeftMargin - RightMargin),
                Math.Max(0, ActualHeight - TopMargin - BottomMargin));
            double min = dependentRangeAxis?.Minimum ?? (values.Count > 0 ? Math.Min(0, values.Min()) : 0);
            double max = dependentRangeAxis?.Maximum ?? (values.Count > 0 ? values.Max() : 1);
            if (max <= min)
            {
                max = min + 1;
            }
            Func<double, double> toY = v => plot.Bottom - (v - min) / (max - min) * plot.Height;

            // Dependent axis: ticks at a round step, labelled on the left, with optional grid lines.
            double step = NiceStep((max - min) / 5);
            for (double t = Math.Ceiling(min / step) * step; t <= max + step / 1000; t += step)
            {
                double y = toY(t);
                if (dependentRangeAxis != null && dependentRangeAxis.ShowGridLines)
                {
                    dc.DrawLine(GridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                }
                FormattedText text = Text(t.ToString("G", CultureInfo.CurrentCulture));
                dc.DrawText(text, new Point(plot.Left - text.Width - 4, y - text.Height / 2));
            }
            dc.DrawLine(AxisPen, plot.TopLeft, plot.BottomLeft);
            dc.DrawLine(AxisPen, plot.BottomLeft, plot.BottomRight);

            // Independent values are categories, centred in equal slots along the bottom.
            double slot = values.Count > 0 ? plot.Width / values.Count : 0;
            Point? last = null;
            for (int i = 0; i < values.Count; i++)
            {
                Point p = new Point(plot.Left + (i + 0.5) * slot, toY(values[i]));
                if (last.HasValue)
                {
                    dc.DrawLine(LinePen, last.Value, p);
                }
                dc.DrawEllipse(LineBrush, null, p, 3, 3);
                FormattedText text = Text(labels[i]);
                dc.DrawText(text, new Point(p.X - text.Width / 2, plot.Bottom + 4));
                last = p;
            }
        }

        private static object GetPathValue(object item, string path)
        {
            foreach (string name in path.Split('.'))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item, null);
            }
            return item;
        }

        private static double NiceStep(double raw)
        {
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double n = raw / magnitude;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * magnitude;
        }

        private FormattedText Text(string s)
        {
            return new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11,
                Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
