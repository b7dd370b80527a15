// Stand-in for the package LiveCharts.Wpf 0.9 (not served by NuGet here).
// Holds only the chart, series and axis types and members that 001_Advanced's MeuNegocioWindow uses
// (Series, DataClick, Title, Values, Fill, DataLabels, Tag, Labels, LabelFormatter).
// Does: keeps what is set. Doesn't: draw charts (a renderer: plain stand-in), so DataClick is never raised.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Events;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement, ISeriesView
    {
        public string Title { get; set; }
        public IChartValues Values { get; set; }
        public Brush Fill { get; set; }
        public bool DataLabels { get; set; }
    }

    public class ColumnSeries : Series { }

    public class PieSeries : Series { }

    public class Axis : FrameworkElement
    {
        public IList<string> Labels { get; set; }
        public Func<double, string> LabelFormatter { get; set; }
    }

    public class AxesCollection : List<Axis> { }

    public abstract class Chart : Control
    {
        public SeriesCollection Series { get; set; }
        public event DataClickHandler DataClick;
    }

    public class CartesianChart : Chart
    {
        public AxesCollection AxisX { get; set; } = new AxesCollection();
        public AxesCollection AxisY { get; set; } = new AxesCollection();
    }

    public class PieChart : Chart { }
}
