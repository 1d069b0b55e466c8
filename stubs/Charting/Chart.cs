// Stand-in for the Chart control of System.Windows.Forms.DataVisualization (Mono's throws NotImplementedException):
// only the members the results viewer uses, drawing one chart area of line series with GDI+.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartColorPalette { Chocolate }
    public enum ChartDashStyle { Solid, Dash, DashDot, Dot }
    public enum ChartElementType { DataPoint, LegendItem, Gridlines }
    public enum ChartImageFormat { Bmp }
    public enum SeriesChartType { Line }
    public enum Docking { Bottom }
    public enum AxisEnabled { Auto, False }
    public enum IntervalAutoMode { FixedCount, VariableCount }
    public enum DateTimeIntervalType { Auto, Number }

    /// <summary>
    /// A part of a chart. Changing a property repaints the chart that holds the part; layout=false
    /// marks a change that leaves axes and legend where they are.
    /// </summary>
    public abstract class ChartElement
    {
        internal ChartElement parent;
        internal Chart chart;
        internal Chart Owner => chart ?? parent?.Owner;

        protected void Set<T>(ref T field, T value, bool layout = true)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            Owner?.Changed(layout);
        }
    }

    /// <summary>ChartAreas, Legends and Series of a chart: adding or removing repaints it.</summary>
    public class ChartElementCollection<T> : Collection<T> where T : ChartElement
    {
        readonly Chart owner;
        internal ChartElementCollection(Chart owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            item.chart = owner;
            base.InsertItem(index, item);
            owner.Changed(true);
        }

        protected override void RemoveItem(int index)
        {
            this[index].chart = null;
            base.RemoveItem(index);
            owner.Changed(true);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                item.chart = null;
            base.ClearItems();
            owner.Changed(true);
        }
    }

    /// <summary>Major or minor grid lines of an axis. Interval 0 takes the axis's own step.</summary>
    public class Grid : ChartElement
    {
        bool enabled;
        double interval;
        Color lineColor = Color.Black;
        ChartDashStyle lineDashStyle;

        internal Grid(Axis axis, bool enabled) { parent = axis; this.enabled = enabled; }

        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public double Interval { get => interval; set => Set(ref interval, value); }
        // Only Number is used: the step is a plain number, never a date unit.
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
        public Color LineColor { get => lineColor; set => Set(ref lineColor, value); }
        public ChartDashStyle LineDashStyle { get => lineDashStyle; set => Set(ref lineDashStyle, value); }
    }

    /// <summary>Kept for the caller; no tick marks are drawn, the grid marks the values.</summary>
    public class TickMark
    {
        public double Interval { get; set; }
    }

    /// <summary>Label step (0 takes the axis's step) and .NET number format of the labels.</summary>
    public class LabelStyle : ChartElement
    {
        double interval;
        string format = "";

        internal LabelStyle(Axis axis) { parent = axis; }

        public double Interval { get => interval; set => Set(ref interval, value); }
        public string Format { get => format; set => Set(ref format, value); }
    }

    /// <summary>
    /// One axis of the chart area. Minimum and Maximum are values (NaN: fitted to the data). On a
    /// logarithmic axis the steps and PixelPositionToValue are in decades (exponents of 10), while
    /// Minimum, Maximum and ValueToPixelPosition take the values themselves.
    /// </summary>
    public class Axis : ChartElement
    {
        internal readonly bool vertical;
        double interval, minimum = double.NaN, maximum = double.NaN;
        bool isLogarithmic;
        string title = "";
        Font titleFont;
        AxisEnabled enabled;
        ChartDashStyle lineDashStyle;
        // Set by the chart's layout: the range shown, in axis units, and the pixels of its ends.
        internal double lo, hi;
        internal float p0, p1;

        internal Axis(ChartArea area, bool vertical)
        {
            parent = area;
            this.vertical = vertical;
            MajorGrid = new Grid(this, true);
            MinorGrid = new Grid(this, false);
            LabelStyle = new LabelStyle(this);
        }

        public Grid MajorGrid { get; }
        public Grid MinorGrid { get; }
        public TickMark MajorTickMark { get; } = new TickMark();
        public LabelStyle LabelStyle { get; }
        public double Interval { get => interval; set => Set(ref interval, value); }
        /// <summary>
        /// IntervalAutoMode, IntervalType and IntervalOffsetType are stored and never read. Labels
        /// are thinned by Thin whatever the mode, whereas in the library VariableCount lets the
        /// number of intervals change with the chart's size.
        /// </summary>
        public IntervalAutoMode IntervalAutoMode { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
        // The Y axis is always drawn at the X minimum, which is what the viewer asks for.
        public double Crossing { get; set; } = double.NaN;
        public double Minimum { get => minimum; set => Set(ref minimum, value); }
        public double Maximum { get => maximum; set => Set(ref maximum, value); }
        public bool IsLogarithmic { get => isLogarithmic; set => Set(ref isLogarithmic, value); }
        public string Title { get => title; set => Set(ref title, value ?? ""); }
        public Font TitleFont { get => titleFont; set => Set(ref titleFont, value); }
        public AxisEnabled Enabled { get => enabled; set => Set(ref enabled, value); }
        public ChartDashStyle LineDashStyle { get => lineDashStyle; set => Set(ref lineDashStyle, value); }

        public double PixelPositionToValue(double position)
        {
            Owner?.EnsureLayout();
            return lo + (position - p0) / (p1 - p0) * (hi - lo);
        }

        public double ValueToPixelPosition(double value)
        {
            Owner?.EnsureLayout();
            return ToPixel(ToAxis(value));
        }

        internal double ToAxis(double value) => isLogarithmic ? Math.Log10(value) : value;
        internal double ToValue(double axisValue) => isLogarithmic ? Math.Pow(10, axisValue) : axisValue;
        internal float ToPixel(double axisValue) => (float)(p0 + (axisValue - lo) / (hi - lo) * (p1 - p0));
    }

    /// <summary>
    /// The crosshair line of an axis: a vertical line for X, a horizontal one for Y. Interval is
    /// kept; the line is never snapped to a step.
    /// </summary>
    public class Cursor : ChartElement
    {
        readonly Axis axis;
        double position = double.NaN;
        Color lineColor = Color.Red;
        int lineWidth = 1;
        ChartDashStyle lineDashStyle;

        internal Cursor(Axis axis) { this.axis = axis; parent = axis; }

        internal Axis Axis => axis;
        internal double Position => position;
        public double Interval { get; set; }
        public Color LineColor { get => lineColor; set => Set(ref lineColor, value, false); }
        public int LineWidth { get => lineWidth; set => Set(ref lineWidth, value, false); }
        public ChartDashStyle LineDashStyle { get => lineDashStyle; set => Set(ref lineDashStyle, value, false); }

        /// <summary>Puts the line at the mouse; roundToBoundary keeps it inside the plot.</summary>
        public void SetCursorPixelPosition(PointF point, bool roundToBoundary)
        {
            Owner?.EnsureLayout();
            double p = axis.vertical ? point.Y : point.X;
            if (roundToBoundary)
                p = Math.Max(Math.Min(Math.Max(axis.p0, axis.p1), p), Math.Min(axis.p0, axis.p1));
            Set(ref position, axis.PixelPositionToValue(p), false);
        }
    }

    /// <summary>A rectangle in percent: of the chart (Position) or of the chart area (InnerPlotPosition).</summary>
    public class ElementPosition
    {
        /// <summary>
        /// The setters are internal and only report where Arrange placed the element. In the
        /// library X, Y, Width and Height can be set publicly to fix the element's place.
        /// </summary>
        public float X { get; internal set; }
        public float Y { get; internal set; }
        public float Width { get; internal set; }
        public float Height { get; internal set; }
        public float Right => X + Width;
        public float Bottom => Y + Height;

        internal void Set(RectangleF r, RectangleF whole)
        {
            X = (r.X - whole.X) / whole.Width * 100;
            Y = (r.Y - whole.Y) / whole.Height * 100;
            Width = r.Width / whole.Width * 100;
            Height = r.Height / whole.Height * 100;
        }
    }

    /// <summary>The plot: its axes (X2 and Y2 are kept, never drawn) and crosshair cursors.</summary>
    public class ChartArea : ChartElement
    {
        public ChartArea()
        {
            AxisX = new Axis(this, false);
            AxisY = new Axis(this, true);
            AxisX2 = new Axis(this, false);
            AxisY2 = new Axis(this, true);
            CursorX = new Cursor(AxisX);
            CursorY = new Cursor(AxisY);
        }

        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Axis AxisX2 { get; }
        public Axis AxisY2 { get; }
        public Cursor CursorX { get; }
        public Cursor CursorY { get; }
        public ElementPosition Position { get; } = new ElementPosition();
        public ElementPosition InnerPlotPosition { get; } = new ElementPosition();
    }

    /// <summary>
    /// The list of series names and colours under the plot. AutoFitMinFontSize, DockedToChartArea
    /// and TextWrapThreshold are kept: names are written whole, in the chart's font.
    /// </summary>
    public class Legend : ChartElement
    {
        bool enabled = true;
        Color borderColor = Color.Empty;

        public string Name { get; set; } = "";
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }
        public Docking Docking { get; set; }
        public string DockedToChartArea { get; set; } = "";
        public int AutoFitMinFontSize { get; set; }
        public int TextWrapThreshold { get; set; }
    }

    public class DataPoint
    {
        public double XValue { get; set; }
        public double[] YValues { get; set; } = new double[1];
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        readonly Series series;
        internal DataPointCollection(Series series) { this.series = series; }

        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint { XValue = xValue, YValues = new[] { yValue } });
            series.Owner?.Changed(true);
            return Count - 1;
        }
    }

    /// <summary>A line through its points. An empty Color takes the palette's colour for its place.</summary>
    public class Series : ChartElement
    {
        string name = "";
        Color color = Color.Empty;
        int borderWidth = 1;

        public Series() { Points = new DataPointCollection(this); }

        public string Name { get => name; set => Set(ref name, value ?? ""); }
        public Color Color { get => color; set => Set(ref color, value); }
        public SeriesChartType ChartType { get; set; }
        public int BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }
        public DataPointCollection Points { get; }
    }

    public class HitTestResult
    {
        public ChartElementType ChartElementType { get; internal set; }
        public object Object { get; internal set; }
        public ChartArea ChartArea { get; internal set; }
        public Series Series { get; internal set; }
        public Axis Axis { get; internal set; }
    }

    /// <summary>
    /// The chart control. It lays out and draws the first chart area with all series on it and the
    /// first legend below it.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        static readonly Color[] chocolate = { Color.Chocolate, Color.DarkRed, Color.Peru, Color.SaddleBrown, Color.Coral, Color.Olive, Color.RosyBrown, Color.Maroon };
        static readonly Bitmap measureBitmap = new Bitmap(1, 1);

        bool layoutValid;
        RectangleF areaRect, plot;
        readonly List<KeyValuePair<RectangleF, Series>> legendItems = new List<KeyValuePair<RectangleF, Series>>();
        RectangleF legendBox;
        // The label step of each axis, in axis units, chosen by the layout.
        double xLabelStep, yLabelStep;

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ChartAreas = new ChartElementCollection<ChartArea>(this);
            Legends = new ChartElementCollection<Legend>(this);
            Series = new ChartElementCollection<Series>(this);
        }

        public ChartElementCollection<ChartArea> ChartAreas { get; }
        public ChartElementCollection<Legend> Legends { get; }
        public ChartElementCollection<Series> Series { get; }
        public ChartColorPalette Palette { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        internal void Changed(bool layout)
        {
            if (layout)
                layoutValid = false;
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            layoutValid = false;
            base.OnSizeChanged(e);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            layoutValid = false;
            base.OnFontChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Render(e.Graphics, ClientSize);
        }

        /// <summary>Draws the chart at its present size and writes it as an image.</summary>
        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            using (Bitmap bmp = new Bitmap(Math.Max(1, Width), Math.Max(1, Height)))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    Render(g, bmp.Size);
                // The format argument is ignored and a BMP is always written. The library writes
                // the format asked for, though Bmp is the only value this enum offers.
                bmp.Save(imageStream, ImageFormat.Bmp);
            }
        }

        /// <summary>
        /// Finds, for each type asked for, what lies under (x, y): the nearest data point within
        /// 3 pixels, the legend entry, or a grid line within 2 pixels.
        /// </summary>
        public HitTestResult[] HitTest(int x, int y, bool ignoreTransparent, params ChartElementType[] requestedElements)
        {
            // ignoreTransparent is not read here, so transparent parts are hit like any other. The
            // library uses it to pass over transparent elements.
            List<HitTestResult> hits = new List<HitTestResult>();
            if (ChartAreas.Count == 0)
                return hits.ToArray();
            EnsureLayout();
            ChartArea area = ChartAreas[0];
            foreach (ChartElementType type in requestedElements)
            {
                if (type == ChartElementType.DataPoint && plot.Contains(x, y))
                {
                    double best = 3;
                    HitTestResult hit = null;
                    foreach (Series s in Series)
                        foreach (DataPoint p in s.Points)
                        {
                            double d = Distance(x, y, area.AxisX.ToPixel(area.AxisX.ToAxis(p.XValue)), area.AxisY.ToPixel(area.AxisY.ToAxis(p.YValues[0])));
                            if (d <= best)
                            {
                                best = d;
                                hit = new HitTestResult { ChartElementType = type, Object = p, ChartArea = area, Series = s };
                            }
                        }
                    if (hit != null)
                        hits.Add(hit);
                }
                else if (type == ChartElementType.LegendItem)
                {
                    foreach (KeyValuePair<RectangleF, Series> item in legendItems.Where(i => i.Key.Contains(x, y)))
                        hits.Add(new HitTestResult { ChartElementType = type, Object = Legends[0], ChartArea = area, Series = item.Value });
                }
                else if (type == ChartElementType.Gridlines && plot.Contains(x, y))
                {
                    foreach (Axis a in new[] { area.AxisX, area.AxisY })
                    {
                        int at = a.vertical ? y : x;
                        foreach (Grid grid in new[] { a.MajorGrid, a.MinorGrid })
                            if (GridValues(a, grid).Any(v => Math.Abs(a.ToPixel(v) - at) <= 2))
                            {
                                hits.Add(new HitTestResult { ChartElementType = type, Object = grid, ChartArea = area, Axis = a });
                                break;
                            }
                    }
                }
            }
            return hits.ToArray();
        }

        static double Distance(double x1, double y1, double x2, double y2) => Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));

        internal void EnsureLayout()
        {
            if (layoutValid)
                return;
            using (Graphics g = Graphics.FromImage(measureBitmap))
                Arrange(g, ClientSize);
        }

        Color SeriesColor(Series s)
        {
            return s.Color.IsEmpty ? chocolate[Series.IndexOf(s) % chocolate.Length] : s.Color;
        }

        /// <summary>
        /// Places the legend, then the plot inside the chart area with room for labels and titles,
        /// and sets each axis's range and pixel ends.
        /// </summary>
        void Arrange(Graphics g, Size size)
        {
            layoutValid = true;
            legendItems.Clear();
            legendBox = RectangleF.Empty;
            if (ChartAreas.Count == 0)
                return;
            ChartArea area = ChartAreas[0];
            RectangleF whole = new RectangleF(0, 0, Math.Max(size.Width, 1), Math.Max(size.Height, 1));
            areaRect = RectangleF.Inflate(whole, -4, -4);
            float fh = Font.GetHeight(g);

            if (Legends.Count > 0 && Legends[0].Enabled && Series.Count > 0)
            {
                // Entries flow left to right in rows; the box is centred under the chart area.
                float rowH = fh + 4, maxRow = areaRect.Width - 8, x = 0, rowsW = 0;
                int row = 0;
                foreach (Series s in Series)
                {
                    float w = 24 + g.MeasureString(s.Name, Font).Width + 8;
                    if (x > 0 && x + w > maxRow)
                    {
                        row++;
                        x = 0;
                    }
                    legendItems.Add(new KeyValuePair<RectangleF, Series>(new RectangleF(x, row * rowH, w, rowH), s));
                    x += w;
                    rowsW = Math.Max(rowsW, x);
                }
                float boxW = Math.Min(rowsW, maxRow) + 8, boxH = (row + 1) * rowH + 6;
                legendBox = new RectangleF(areaRect.X + (areaRect.Width - boxW) / 2, areaRect.Bottom - boxH, boxW, boxH);
                for (int i = 0; i < legendItems.Count; i++)
                {
                    RectangleF r = legendItems[i].Key;
                    r.Offset(legendBox.X + 4, legendBox.Y + 3);
                    legendItems[i] = new KeyValuePair<RectangleF, Series>(r, legendItems[i].Value);
                }
                areaRect.Height -= boxH + 4;
            }
            area.Position.Set(areaRect, whole);

            Range(area.AxisX, Series.SelectMany(s => s.Points).Select(p => p.XValue));
            Range(area.AxisY, Series.SelectMany(s => s.Points).Select(p => p.YValues[0]));
            float yLabelW = Labels(area.AxisY, BaseStep(area.AxisY)).Select(l => g.MeasureString(l.Value, Font).Width).DefaultIfEmpty(0).Max();
            float xLabelW = Labels(area.AxisX, BaseStep(area.AxisX)).Select(l => g.MeasureString(l.Value, Font).Width).DefaultIfEmpty(0).Max();
            float yTitleH = area.AxisY.Title.Length > 0 ? (area.AxisY.TitleFont ?? Font).GetHeight(g) + 4 : 0;
            float xTitleH = area.AxisX.Title.Length > 0 ? (area.AxisX.TitleFont ?? Font).GetHeight(g) + 4 : 0;
            float left = areaRect.X + yTitleH + yLabelW + 6, top = areaRect.Y + fh / 2 + 2;
            float right = areaRect.Right - Math.Max(xLabelW / 2, 4) - 2, bottom = areaRect.Bottom - fh - xTitleH - 6;
            plot = RectangleF.FromLTRB(left, top, Math.Max(right, left + 1), Math.Max(bottom, top + 1));
            area.InnerPlotPosition.Set(plot, areaRect);

            area.AxisX.p0 = plot.Left;
            area.AxisX.p1 = plot.Right;
            area.AxisY.p0 = plot.Bottom;
            area.AxisY.p1 = plot.Top;
            xLabelStep = Thin(area.AxisX, BaseStep(area.AxisX), xLabelW + 8);
            yLabelStep = Thin(area.AxisY, BaseStep(area.AxisY), fh + 2);
        }

        /// <summary>The axis range in axis units: Minimum/Maximum where set, else the data's (whole decades on a log axis).</summary>
        static void Range(Axis a, IEnumerable<double> values)
        {
            // On a logarithmic axis, values of 0 or less are left out of the range, and Render
            // breaks the line at them. The library throws when a logarithmic axis holds such
            // values.
            List<double> v = values.Where(d => !double.IsNaN(d) && !double.IsInfinity(d) && (!a.IsLogarithmic || d > 0)).Select(a.ToAxis).ToList();
            double lo = !double.IsNaN(a.Minimum) ? a.ToAxis(a.Minimum) : v.Count > 0 ? v.Min() : 0;
            double hi = !double.IsNaN(a.Maximum) ? a.ToAxis(a.Maximum) : v.Count > 0 ? v.Max() : lo + (a.IsLogarithmic ? 2 : 100);
            if (a.IsLogarithmic)
            {
                if (double.IsNaN(a.Minimum))
                    lo = Math.Floor(lo);
                if (double.IsNaN(a.Maximum))
                    hi = Math.Ceiling(hi);
            }
            if (double.IsNaN(lo) || double.IsInfinity(lo))
                lo = 0;
            if (!(hi > lo) || double.IsInfinity(hi))
                hi = lo + 1;
            a.lo = lo;
            a.hi = hi;
        }

        /// <summary>The label step asked for: LabelStyle.Interval, else Interval, else a decade or a round tenth of the range.</summary>
        static double BaseStep(Axis a)
        {
            if (a.LabelStyle.Interval > 0)
                return a.LabelStyle.Interval;
            if (a.Interval > 0)
                return a.Interval;
            if (a.IsLogarithmic)
                return 1;
            double raw = (a.hi - a.lo) / 10, p = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            return raw <= p ? p : raw <= 2 * p ? 2 * p : raw <= 5 * p ? 5 * p : 10 * p;
        }

        /// <summary>Widens the step (×2, ×2.5, ×2, …) until labels of the given size no longer overlap.</summary>
        static double Thin(Axis a, double step, float labelSize)
        {
            double[] factors = { 2, 2.5, 2 };
            float length = Math.Abs(a.p1 - a.p0);
            for (int i = 0; (a.hi - a.lo) / step * labelSize > length && i < 60; i++)
                step *= factors[i % 3];
            return step;
        }

        /// <summary>Multiples of step within the axis range, at most 2000 of them.</summary>
        static IEnumerable<double> Steps(Axis a, double step)
        {
            if (!(step > 0) || (a.hi - a.lo) / step > 2000)
                yield break;
            for (double k = Math.Ceiling(a.lo / step - 1e-9); k * step <= a.hi + step * 1e-9; k++)
                yield return k * step;
        }

        static IEnumerable<KeyValuePair<double, string>> Labels(Axis a, double step)
        {
            string format = a.LabelStyle.Format;
            foreach (double v in Steps(a, step))
            {
                double value = a.ToValue(v);
                yield return new KeyValuePair<double, string>(v, string.IsNullOrEmpty(format) ? value.ToString() : value.ToString(format));
            }
        }

        /// <summary>
        /// Where the lines of a grid go, in axis units (decades on a log axis). Lines closer than 4
        /// pixels are left out.
        /// </summary>
        IEnumerable<double> GridValues(Axis a, Grid grid)
        {
            if (!grid.Enabled || a.Enabled == AxisEnabled.False)
                return Enumerable.Empty<double>();
            double major = a.MajorGrid.Interval > 0 ? a.MajorGrid.Interval : a.Interval > 0 ? a.Interval : a.vertical ? yLabelStep : xLabelStep;
            List<double> list = Steps(a, grid == a.MajorGrid ? major : grid.Interval > 0 ? grid.Interval : major / 5).ToList();
            float length = Math.Abs(a.p1 - a.p0);
            if (list.Count > 1 && length / list.Count < 4)
                return Enumerable.Empty<double>();
            return list;
        }

        static Pen MakePen(Color color, float width, ChartDashStyle dash)
        {
            Pen pen = new Pen(color, width);
            pen.DashStyle = dash == ChartDashStyle.Dash ? DashStyle.Dash : dash == ChartDashStyle.DashDot ? DashStyle.DashDot : dash == ChartDashStyle.Dot ? DashStyle.Dot : DashStyle.Solid;
            return pen;
        }

        static float Clamp(float v) => Math.Max(-1e5f, Math.Min(1e5f, v));

        void Render(Graphics g, Size size)
        {
            g.Clear(BackColor);
            Arrange(g, size);
            if (ChartAreas.Count == 0)
                return;
            ChartArea area = ChartAreas[0];
            Axis ax = area.AxisX, ay = area.AxisY;

            foreach (Axis a in new[] { ax, ay })
                foreach (Grid grid in new[] { a.MinorGrid, a.MajorGrid })
                    using (Pen pen = MakePen(grid.LineColor, 1, grid.LineDashStyle))
                        foreach (double v in GridValues(a, grid))
                        {
                            float p = a.ToPixel(v);
                            if (a.vertical)
                                g.DrawLine(pen, plot.Left, p, plot.Right, p);
                            else
                                g.DrawLine(pen, p, plot.Top, p, plot.Bottom);
                        }

            // Each series is drawn as polylines, broken where a point cannot be shown (a value
            // of 0 or less on a log axis).
            GraphicsState state = g.Save();
            g.SetClip(plot);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (Series s in Series)
                using (Pen pen = MakePen(SeriesColor(s), s.BorderWidth, ChartDashStyle.Solid))
                {
                    List<PointF> run = new List<PointF>();
                    foreach (DataPoint p in s.Points.Concat(new DataPoint[] { null }))
                    {
                        float px = p == null ? float.NaN : ax.ToPixel(ax.ToAxis(p.XValue));
                        float py = p == null ? float.NaN : ay.ToPixel(ay.ToAxis(p.YValues[0]));
                        if (float.IsNaN(px) || float.IsNaN(py) || float.IsInfinity(px) || float.IsInfinity(py))
                        {
                            if (run.Count > 1)
                                g.DrawLines(pen, run.ToArray());
                            run.Clear();
                        }
                        else
                            run.Add(new PointF(Clamp(px), Clamp(py)));
                    }
                }
            g.Restore(state);

            using (Brush text = new SolidBrush(ForeColor))
            {
                if (ax.Enabled != AxisEnabled.False)
                {
                    using (Pen pen = MakePen(Color.Black, 1, ax.LineDashStyle))
                        g.DrawLine(pen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                    StringFormat centre = new StringFormat { Alignment = StringAlignment.Center };
                    foreach (KeyValuePair<double, string> l in Labels(ax, xLabelStep))
                        g.DrawString(l.Value, Font, text, ax.ToPixel(l.Key), plot.Bottom + 3, centre);
                    if (ax.Title.Length > 0)
                        g.DrawString(ax.Title, ax.TitleFont ?? Font, text, (plot.Left + plot.Right) / 2, plot.Bottom + Font.GetHeight(g) + 5, centre);
                }
                if (ay.Enabled != AxisEnabled.False)
                {
                    using (Pen pen = MakePen(Color.Black, 1, ay.LineDashStyle))
                        g.DrawLine(pen, plot.Left, plot.Top, plot.Left, plot.Bottom);
                    StringFormat rightMiddle = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
                    foreach (KeyValuePair<double, string> l in Labels(ay, yLabelStep))
                        g.DrawString(l.Value, Font, text, plot.Left - 3, ay.ToPixel(l.Key), rightMiddle);
                    if (ay.Title.Length > 0)
                    {
                        // The title reads upwards, centred on the plot's height at the area's left edge.
                        state = g.Save();
                        g.TranslateTransform(areaRect.X, (plot.Top + plot.Bottom) / 2);
                        g.RotateTransform(-90);
                        g.DrawString(ay.Title, ay.TitleFont ?? Font, text, 0, 0, new StringFormat { Alignment = StringAlignment.Center });
                        g.Restore(state);
                    }
                }

                foreach (Cursor c in new[] { area.CursorX, area.CursorY })
                {
                    if (c.LineWidth <= 0 || double.IsNaN(c.Position))
                        continue;
                    float p = c.Axis.ToPixel(c.Position);
                    using (Pen pen = MakePen(c.LineColor, c.LineWidth, c.LineDashStyle))
                        if (c.Axis.vertical && p >= plot.Top && p <= plot.Bottom)
                            g.DrawLine(pen, plot.Left, p, plot.Right, p);
                        else if (!c.Axis.vertical && p >= plot.Left && p <= plot.Right)
                            g.DrawLine(pen, p, plot.Top, p, plot.Bottom);
                }

                if (legendItems.Count > 0)
                {
                    if (!Legends[0].BorderColor.IsEmpty)
                        using (Pen pen = new Pen(Legends[0].BorderColor))
                            g.DrawRectangle(pen, legendBox.X, legendBox.Y, legendBox.Width, legendBox.Height);
                    foreach (KeyValuePair<RectangleF, Series> item in legendItems)
                    {
                        RectangleF r = item.Key;
                        using (Pen pen = new Pen(SeriesColor(item.Value), 3))
                            g.DrawLine(pen, r.X + 2, r.Y + r.Height / 2, r.X + 20, r.Y + r.Height / 2);
                        g.DrawString(item.Value.Name, Font, text, r.X + 24, r.Y + 2);
                    }
                }
            }
        }
    }
}
