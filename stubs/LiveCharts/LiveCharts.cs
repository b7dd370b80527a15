// Stand-in for the package LiveCharts 0.9 (not served by NuGet here; the served LiveChartsCore 2.x has another API).
// Holds only the types and members that 001_Advanced's MeuNegocioWindow calls: series collections, chart values,
// chart points and the DataClick handler type. It keeps the values; it draws nothing (see LiveCharts.Wpf).
namespace LiveCharts
{
    public interface ISeriesView
    {
        string Title { get; }
    }

    public interface IChartValues { }

    public class ChartValues<T> : List<T>, IChartValues
    {
        public ChartValues() { }
        public ChartValues(IEnumerable<T> valores) : base(valores) { }
    }

    public class SeriesCollection : List<ISeriesView> { }

    public class ChartPoint
    {
        public double X { get; set; }
        public ISeriesView SeriesView { get; set; }
    }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value) => Value = value;
        public double Value { get; set; }
    }
}

namespace LiveCharts.Events
{
    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);
}
