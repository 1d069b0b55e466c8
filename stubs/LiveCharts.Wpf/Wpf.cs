// Stand-in for the WPF controls of the LiveCharts.Wpf chart library (namespace LiveCharts.Wpf):
// a cartesian chart that draws its line series, axes and legend, with the members CombineEirpMasks uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Configurations;

namespace LiveCharts.Wpf
{
    public abstract class Series
    {
        public string Title { get; set; }
        public IEnumerable Values { get; set; }
        /// <summary>A mapper such as CartesianMapper&lt;T&gt;; without one each value is a Y and its index the X.</summary>
        public object Configuration { get; set; }
        public bool DataLabels { get; set; }
        public double StrokeThickness { get; set; } = 2;
        public Brush Stroke { get; set; }
        public Brush Fill { get; set; }

        internal List<Point> Points()
        {
            var points = new List<Point>();
            if (Values == null) return points;
            int i = 0;
            foreach (object value in Values)
            {
                if (Configuration is IPointMapper mapper)
                {
                    if (mapper.Map(value, i, out double x, out double y)) points.Add(new Point(x, y));
                }
                else
                {
                    points.Add(new Point(i, Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                }
                i++;
            }
            return points;
        }
    }

    /// <summary>Points joined by straight segments.</summary>
    public class LineSeries : Series
    {
        /// <summary>
        /// This stub never reads LineSmoothness and always joins points with straight segments. In
        /// LiveCharts, the default of 0.7 curves the line, and only 0 draws it straight.
        /// </summary>
        public double LineSmoothness { get; set; }
        /// <summary>Drawn at each point when set.</summary>
        public Geometry PointGeometry { get; set; }
    }

    public class Separator : Freezable
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register(nameof(Step), typeof(double), typeof(Separator), new PropertyMetadata(double.NaN));

        /// <summary>Distance between grid lines; NaN chooses one.</summary>
        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        protected override Freezable CreateInstanceCore() => new Separator();
    }

    public class Axis : Freezable
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty =
            DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));
        public static readonly DependencyProperty SeparatorProperty =
            DependencyProperty.Register(nameof(Separator), typeof(Separator), typeof(Axis));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }

        public Separator Separator
        {
            get { return (Separator)GetValue(SeparatorProperty); }
            set { SetValue(SeparatorProperty, value); }
        }

        protected override Freezable CreateInstanceCore() => new Axis();
    }

    /// <summary>Axes of one direction; the chart uses the first.</summary>
    public class AxesCollection : FreezableCollection<Axis>
    {
        protected override Freezable CreateInstanceCore() => new AxesCollection();
    }

    public class CartesianChart : FrameworkElement
    {
        private static readonly Color[] Palette =
        {
            Color.FromRgb(0x21, 0x96, 0xF3), Color.FromRgb(0xF4, 0x43, 0x36), Color.FromRgb(0xFF, 0xC1, 0x07),
            Color.FromRgb(0x4C, 0xAF, 0x50), Color.FromRgb(0x9C, 0x27, 0xB0), Color.FromRgb(0x60, 0x7D, 0x8B),
        };

        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSeriesChanged));
        public static readonly DependencyProperty LegendLocationProperty =
            DependencyProperty.Register(nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart),
                new FrameworkPropertyMetadata(LegendLocation.None, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty AxisXProperty =
            DependencyProperty.Register(nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty AxisYProperty =
            DependencyProperty.Register(nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public CartesianChart()
        {
            AxisX = new AxesCollection();
            AxisY = new AxesCollection();
        }

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public LegendLocation LegendLocation
        {
            get { return (LegendLocation)GetValue(LegendLocationProperty); }
            set { SetValue(LegendLocationProperty, value); }
        }

        public AxesCollection AxisX
        {
            get { return (AxesCollection)GetValue(AxisXProperty); }
            set { SetValue(AxisXProperty, value); }
        }

        public AxesCollection AxisY
        {
            get { return (AxesCollection)GetValue(AxisYProperty); }
            set { SetValue(AxisYProperty, value); }
        }

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            // This stub subscribes only to the series collection. Adding or removing a series
            // redraws the chart, but adding values to a series' ChartValues does not. LiveCharts
            // redraws when those values change.
            if (e.OldValue is INotifyCollectionChanged oldSeries) oldSeries.CollectionChanged -= chart.OnCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newSeries) newSeries.CollectionChanged += chart.OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();

        /// <summary>
        /// This stub renders one static frame with no animation, hover tooltip or zoom. LiveCharts
        /// animates changes and shows a tooltip on hover by default.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            const double pad = 8, tick = 4;
            var series = (Series ?? new SeriesCollection()).ToList();
            var lines = series.Select(s => s.Points()).ToList();
            var all = lines.SelectMany(p => p).ToList();
            Axis ax = AxisX?.FirstOrDefault(), ay = AxisY?.FirstOrDefault();

            double xMin = all.Count > 0 ? all.Min(p => p.X) : 0, xMax = all.Count > 0 ? all.Max(p => p.X) : 1;
            double yMin = all.Count > 0 ? all.Min(p => p.Y) : 0, yMax = all.Count > 0 ? all.Max(p => p.Y) : 1;
            if (xMax <= xMin) xMax = xMin + 1;
            if (yMax <= yMin) yMax = yMin + 1;
            double xStep = ax?.Separator != null && ax.Separator.Step > 0 ? ax.Separator.Step : NiceStep(xMax - xMin);
            double yStep = ay?.Separator != null && ay.Separator.Step > 0 ? ay.Separator.Step : NiceStep(yMax - yMin);
            xMin = Math.Floor(xMin / xStep) * xStep; xMax = Math.Ceiling(xMax / xStep) * xStep;
            yMin = Math.Floor(yMin / yStep) * yStep; yMax = Math.Ceiling(yMax / yStep) * yStep;

            // This stub draws a legend only for Right, and Top, Bottom and Left give none.
            // LiveCharts places the legend on any of those four sides.
            var legend = LegendLocation == LegendLocation.Right
                ? series.Select((s, i) => Text(s.Title ?? "", Brushes.Black)).ToList()
                : new List<FormattedText>();
            double legendWidth = legend.Count > 0 ? legend.Max(t => t.Width) + 24 + pad : 0;
            double yLabelWidth = 0;
            for (double v = yMin; v <= yMax + yStep / 2; v += yStep) yLabelWidth = Math.Max(yLabelWidth, Text(Label(ay, v), Brushes.Black).Width);
            double lineHeight = Text("0", Brushes.Black).Height;

            var plot = new Rect(new Point(pad + lineHeight + pad + yLabelWidth + tick, pad),
                new Point(Math.Max(ActualWidth - legendWidth - pad, 0), Math.Max(ActualHeight - pad - 2 * lineHeight - tick, 0)));
            if (plot.Width <= 0 || plot.Height <= 0) return;
            Func<Point, Point> toScreen = p => new Point(plot.Left + (p.X - xMin) / (xMax - xMin) * plot.Width,
                plot.Bottom - (p.Y - yMin) / (yMax - yMin) * plot.Height);

            // grid, tick labels and axis titles
            var grid = new Pen(Brushes.LightGray, 1);
            for (double v = xMin; v <= xMax + xStep / 2; v += xStep)
            {
                double x = toScreen(new Point(v, yMin)).X;
                dc.DrawLine(grid, new Point(x, plot.Top), new Point(x, plot.Bottom + tick));
                var t = Text(Label(ax, v), Brushes.Black);
                dc.DrawText(t, new Point(x - t.Width / 2, plot.Bottom + tick));
            }
            for (double v = yMin; v <= yMax + yStep / 2; v += yStep)
            {
                double y = toScreen(new Point(xMin, v)).Y;
                dc.DrawLine(grid, new Point(plot.Left - tick, y), new Point(plot.Right, y));
                var t = Text(Label(ay, v), Brushes.Black);
                dc.DrawText(t, new Point(plot.Left - tick - t.Width, y - t.Height / 2));
            }
            dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), plot);
            if (!string.IsNullOrEmpty(ax?.Title))
            {
                var t = Text(ax.Title, Brushes.Black);
                dc.DrawText(t, new Point(plot.Left + (plot.Width - t.Width) / 2, plot.Bottom + tick + lineHeight));
            }
            if (!string.IsNullOrEmpty(ay?.Title))
            {
                var t = Text(ay.Title, Brushes.Black);
                dc.PushTransform(new RotateTransform(-90, pad, plot.Top + (plot.Height + t.Width) / 2));
                dc.DrawText(t, new Point(pad, plot.Top + (plot.Height + t.Width) / 2));
                dc.Pop();
            }

            // series, clipped to the plot area
            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < series.Count; i++)
            {
                var screen = lines[i].Select(toScreen).ToList();
                if (screen.Count == 0) continue;
                var stroke = series[i].Stroke ?? new SolidColorBrush(Palette[i % Palette.Length]);
                var pen = new Pen(stroke, series[i].StrokeThickness);
                var line = new StreamGeometry();
                using (var ctx = line.Open())
                {
                    ctx.BeginFigure(screen[0], false, false);
                    ctx.PolyLineTo(screen.Skip(1).ToList(), true, true);
                }
                // This stub fills the area under a line only when Fill is set. In LiveCharts, a
                // LineSeries without a Fill gets a translucent fill in its stroke colour.
                if (series[i].Fill != null)
                {
                    var area = new StreamGeometry();
                    using (var ctx = area.Open())
                    {
                        ctx.BeginFigure(new Point(screen[0].X, plot.Bottom), true, true);
                        ctx.PolyLineTo(screen.Concat(new[] { new Point(screen[screen.Count - 1].X, plot.Bottom) }).ToList(), false, false);
                    }
                    dc.DrawGeometry(series[i].Fill, null, area);
                }
                dc.DrawGeometry(null, pen, line);
                for (int j = 0; j < screen.Count; j++)
                {
                    // This stub draws no point markers while PointGeometry is null, which is its
                    // default. In LiveCharts, a LineSeries defaults to a circle at each point.
                    if (series[i] is LineSeries ls && ls.PointGeometry != null)
                    {
                        dc.PushTransform(new TranslateTransform(screen[j].X, screen[j].Y));
                        dc.DrawGeometry(Brushes.White, pen, ls.PointGeometry);
                        dc.Pop();
                    }
                    if (series[i].DataLabels)
                    {
                        var t = Text(Label(ay, lines[i][j].Y), Brushes.Black);
                        dc.DrawText(t, new Point(screen[j].X - t.Width / 2, screen[j].Y - t.Height - 2));
                    }
                }
            }
            dc.Pop();

            // legend: a colour mark and the series title per line
            for (int i = 0; i < legend.Count; i++)
            {
                double y = plot.Top + i * (lineHeight + 2);
                double x = plot.Right + pad;
                var stroke = series[i].Stroke ?? new SolidColorBrush(Palette[i % Palette.Length]);
                dc.DrawLine(new Pen(stroke, Math.Max(series[i].StrokeThickness, 2)), new Point(x, y + lineHeight / 2), new Point(x + 16, y + lineHeight / 2));
                dc.DrawText(legend[i], new Point(x + 24, y));
            }
        }

        private static string Label(Axis axis, double value)
        {
            return axis?.LabelFormatter != null ? axis.LabelFormatter(value) : value.ToString("G6", CultureInfo.CurrentCulture);
        }

        /// <summary>A step of 1, 2 or 5 times a power of ten giving about five to ten intervals.</summary>
        private static double NiceStep(double range)
        {
            double raw = range / 5;
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double fraction = raw / power;
            return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * power;
        }

        private FormattedText Text(string text, Brush brush)
        {
#pragma warning disable CS0618 // the pixelsPerDip overload needs a visual in a presentation source
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, brush);
#pragma warning restore CS0618
        }
    }
}
