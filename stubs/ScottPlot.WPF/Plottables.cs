// Stand-in for the ScottPlot.WPF v4 plot control, written from its callers; these plottables hold values and draw nothing.
namespace ScottPlot.Plottable
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public interface IPlottable
    {
    }

    public abstract class AxisLine : IPlottable
    {
        public Func<double, string> PositionFormatter { get; set; }
    }

    public class VLine : AxisLine
    {
        public double X { get; set; }
    }

    public class HLine : AxisLine
    {
    }

    public class Crosshair : IPlottable
    {
        public double X { get; set; }

        public double Y { get; set; }

        public bool IsVisible { get; set; } = true;

        public Color Color { get; set; }

        public VLine VerticalLine { get; } = new VLine();

        public HLine HorizontalLine { get; } = new HLine();
    }

    public class Polygon : IPlottable
    {
        public double[] Xs { get; internal set; }
    }

    public class ScatterPlot : IPlottable
    {
    }

    public class BubblePlot : IPlottable
    {
        internal readonly List<(double X, double Y)> Points = new List<(double X, double Y)>();

        public void Add(double x, double y, double radius, Color fillColor, double edgeWidth, Color edgeColor)
        {
            // Only the position is kept; ScottPlot also stores each bubble's radius and colours.
            Points.Add((x, y));
        }
    }
}
