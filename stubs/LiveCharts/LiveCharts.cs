// Stand-in for the LiveCharts core assembly, which no registry serves here.
// Only the members DalriRex uses: ChartValues<T>, SeriesCollection and ChartPoint.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface ISeriesView
    {
        IEnumerable<double> Values { get; set; }
    }

    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    public class ChartPoint
    {
        public double X { get; set; }
    }

    public delegate void DataClickHandler(object sender, ChartPoint chartPoint);
}
