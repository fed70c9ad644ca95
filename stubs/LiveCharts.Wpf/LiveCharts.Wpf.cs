// Stand-in for LiveCharts.Wpf, which no registry serves here (a renderer: it draws nothing).
// Only the members and XAML names DalriRex uses: LineSeries, CartesianChart (Series, DataTooltip,
// DataClick) and DefaultTooltip.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public IEnumerable<double> Values { get; set; }

        public double LineSmoothness { get; set; }
    }

    public class DefaultTooltip : UserControl
    {
    }

    public class CartesianChart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register("Series", typeof(SeriesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public UserControl DataTooltip { get; set; }

        public event DataClickHandler DataClick;
    }
}
