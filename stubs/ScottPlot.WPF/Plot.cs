// Stand-in for the ScottPlot.WPF v4 plot control, written from its callers; the plot keeps what is added and draws nothing.
namespace ScottPlot
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using ScottPlot.Plottable;
    using ScottPlot.Renderable;

    /// <summary>
    /// Plot model: the plottables added, the labels, the axes and their limits.
    /// </summary>
    public class Plot
    {
        internal readonly List<IPlottable> Plottables = new List<IPlottable>();
        internal string TitleText;
        internal string YLabelText;
        internal Style CurrentStyle;
        internal double XMin = -10, XMax = 10, YMin = -10, YMax = 10;
        private bool _xFitted;

        public Axis XAxis { get; } = new Axis();

        public Axis YAxis { get; } = new Axis();

        public void Clear() => Plottables.Clear();

        public void Style(Style style) => CurrentStyle = style;

        public void Title(string label) => TitleText = label;

        public void YLabel(string label) => YLabelText = label;

        public void SetAxisLimitsY(double yMin, double yMax)
        {
            YMin = yMin;
            YMax = yMax;
        }

        public void Remove(IPlottable plottable) => Plottables.Remove(plottable);

        /// <summary>
        /// Always gives SteelBlue at the given alpha, while ScottPlot takes the next colour of its
        /// palette.
        /// </summary>
        public Color GetNextColor(double alpha) => Color.FromArgb((int)(alpha * 255), Color.SteelBlue);

        public Crosshair AddCrosshair(double x, double y) => Add(new Crosshair { X = x, Y = y });

        /// <summary>
        /// Color, width and line style are ignored here; ScottPlot applies them to the line.
        /// </summary>
        public VLine AddVerticalLine(double x, Color? color, float width, LineStyle style) => Add(new VLine { X = x });

        public BubblePlot AddBubblePlot() => Add(new BubblePlot());

        public Polygon AddPolygon(double[] xs, double[] ys, Color? fillColor = null, double lineWidth = 0, Color? lineColor = null)
        {
            // Only the X values are kept; ScottPlot also keeps the Ys, the fill and the outline.
            return Add(new Polygon { Xs = xs });
        }

        /// <summary>
        /// Adds a two-point line; the X limits widen to cover every line added.
        /// </summary>
        public ScatterPlot AddLine(double x1, double y1, double x2, double y2, Color? color, float lineWidth = 1)
        {
            XMin = _xFitted ? Math.Min(XMin, Math.Min(x1, x2)) : Math.Min(x1, x2);
            XMax = _xFitted ? Math.Max(XMax, Math.Max(x1, x2)) : Math.Max(x1, x2);
            _xFitted = true;
            return Add(new ScatterPlot());
        }

        private T Add<T>(T plottable) where T : IPlottable
        {
            Plottables.Add(plottable);
            return plottable;
        }
    }

    public sealed class Style
    {
        public static readonly Style Gray2 = new Style();

        private Style()
        {
        }
    }

    public enum LineStyle
    {
        Dot,
    }
}

namespace ScottPlot.Renderable
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Axis settings, stored only.
    /// </summary>
    public class Axis
    {
        internal CultureInfo Culture;
        internal bool IsDateTime;
        internal double TickSpacing;
        internal Func<double, string> Formatter;

        public void SetCulture(CultureInfo culture) => Culture = culture;

        public void DateTimeFormat(bool enable) => IsDateTime = enable;

        public void MinimumTickSpacing(double spacing) => TickSpacing = spacing;

        public void TickLabelFormat(Func<double, string> tickFormatter) => Formatter = tickFormatter;
    }
}
