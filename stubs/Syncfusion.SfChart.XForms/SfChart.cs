// Stand-in for Syncfusion.SfChart.XForms' SfChart: a container holding its legend and series with
// the values the XAML and code give them. The chart itself is not drawn; the centre view of a
// series (given in XAML) is shown as the chart's content so its labels stay on the page.
using System.Collections.Specialized;
using System.ComponentModel;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : ContentView
    {
        ChartSeriesCollection series;

        public SfChart()
        {
            SyncfusionLicenseProvider.ControlCreated();
            Series = new ChartSeriesCollection();
        }

        public ChartLegend Legend { get; set; }

        public Thickness ChartPadding { get; set; }

        public ChartSeriesCollection Series
        {
            get { return series; }
            set
            {
                if (series != null)
                {
                    series.CollectionChanged -= OnSeriesChanged;
                    foreach (var s in series)
                    {
                        s.PropertyChanged -= OnSeriesPropertyChanged;
                    }
                }
                series = value ?? new ChartSeriesCollection();
                series.CollectionChanged += OnSeriesChanged;
                foreach (var s in series)
                {
                    Attach(s);
                }
                ShowCenterView();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var s in series)
            {
                SetInheritedBindingContext(s, BindingContext);
            }
        }

        void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ChartSeries s in e.OldItems)
                {
                    s.PropertyChanged -= OnSeriesPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ChartSeries s in e.NewItems)
                {
                    Attach(s);
                }
            }
            ShowCenterView();
        }

        void Attach(ChartSeries s)
        {
            s.PropertyChanged -= OnSeriesPropertyChanged;
            s.PropertyChanged += OnSeriesPropertyChanged;
            SetInheritedBindingContext(s, BindingContext);
        }

        void OnSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DoughnutSeries.CenterView))
            {
                ShowCenterView();
            }
        }

        /// <summary>Shows the centre view of the first series that has one as the chart's content.</summary>
        void ShowCenterView()
        {
            View view = null;
            foreach (var s in series)
            {
                view = view ?? (s as DoughnutSeries)?.CenterView;
            }
            if (Content != view)
            {
                Content = view;
            }
        }
    }
}
