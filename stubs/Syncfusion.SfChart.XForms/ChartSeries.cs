// Stand-in for Syncfusion.SfChart.XForms' series: they hold their data source (bound in XAML or set
// from code), the binding paths and the look the XAML gives; no segments are drawn.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public ChartColorModel ColorModel { get; set; }
    }

    public class DoughnutSeries : ChartSeries
    {
        View centerView;

        public double DoughnutCoefficient { get; set; }

        /// <summary>The view shown in the doughnut's hole; the chart shows it as its content.</summary>
        public View CenterView
        {
            get { return centerView; }
            set
            {
                centerView = value;
                OnPropertyChanged();
            }
        }
    }
}
