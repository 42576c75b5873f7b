// Stand-in for the ScottPlot.WPF v4 plot control, written from its callers; it draws nothing but a transparent background.
namespace ScottPlot
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using ScottPlot.Control;

    /// <summary>
    /// Plot control: holds a <see cref="Plot"/> and maps the mouse to plot coordinates.
    /// </summary>
    public class WpfPlot : System.Windows.Controls.Control
    {
        public Plot Plot { get; private set; } = new Plot();

        public Configuration Configuration { get; } = new Configuration();

        public void Reset()
        {
            Plot = new Plot();
        }

        public void Refresh(bool lowQuality = false)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Mouse position over the control, mapped linearly onto the plot's axis limits.
        /// </summary>
        public (double x, double y) GetMouseCoordinates()
        {
            var p = Mouse.GetPosition(this);
            return (Plot.XMin + p.X / ActualWidth * (Plot.XMax - Plot.XMin),
                Plot.YMax - p.Y / ActualHeight * (Plot.YMax - Plot.YMin));
        }

        /// <summary>
        /// A transparent fill only, so that the control receives mouse events.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}

namespace ScottPlot.Control
{
    public class Configuration
    {
        public bool DoubleClickBenchmark { get; set; }

        public QualityMode Quality { get; set; }
    }

    public enum QualityMode
    {
        High,
    }
}
