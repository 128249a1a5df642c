/*
 * Shows a student's meal statistics as a chart for one of three courses, plus absences, and reuses
 * one page instance across openings. Open stores the statistics on the shared page and pushes it.
 * OnAppearing then resets the course to 0 and publishes the report count. Each time CurrentDish is
 * set, the chart values are rebuilt from the matching fields. The constructor must keep its
 * insertion order, because UpdateChart writes the six value cells by fixed index.
 */
using KidsBook.Converters;
using Dortatro.Utils;
using Syncfusion.SfChart.XForms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortatro.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage {
        /// <summary>
        /// Created on the first Open and reused afterwards, so each call only replaces Data on the
        /// existing page.
        /// </summary>
        static StatisticsPage _page;
        int _currentdish;

        public static async System.Threading.Tasks.Task Open(INavigation navigation, Dtos.StudentStatistics data) {
            try {
                if (_page == null) {
                    _page = new StatisticsPage();
                }
                _page.Data = data;
                await System.Threading.Tasks.Task.Yield();
                // La carga de datos se realiza en OnAppearing, así la página de estadísticas se abre instantaneamente
                // en vez de esperar a que los datos sean devueltos.
                await navigation.PushAsyncSingle(_page, false);
            } catch (Exception ex) {
                // Any failure while creating or pushing the page is shown as an alert and is not
                // passed back to the caller.
                Acr.UserDialogs.UserDialogs.Instance.Alert(KidsBook.WebAPI.WebAPI.GetExceptionMessage(ex), "", "OK");
            }        
        }


        public Dtos.StudentStatistics Data { get; set; }

        public NotifyList<ChartData> ChartData { get; set; }

        public string Reports { get; set; }

        /// <summary>
        /// 0 selects the first dish and 1 the second dish; any other value selects dessert. The
        /// chart is refreshed only once both ChartData and Data exist, but the change notification
        /// is raised either way.
        /// </summary>
        public int CurrentDish {
            get { return _currentdish; }
            set {
                _currentdish = value;
                if (ChartData != null && Data != null) {
                    UpdateChart();
                }
                OnPropertyChanged(nameof(CurrentDish));
            }
        }

        public StatisticsPage() {
            InitializeComponent();

            ChartData = new NotifyList<ChartData>();

            // Indices 0 to 4 hold the five consumption levels in the order UpdateChart fills them,
            // placed on a three-row, five-column grid.
            ChartData.Add(new ChartData {
                Row = 0,
                Column = 2,
                Label = "Nada",
                Color = AppColors.Chart1
            });

            ChartData.Add(new ChartData {
                Row = 0,
                Column = 4,
                Label = "Poco",
                Color = AppColors.Chart2
            });

            ChartData.Add(new ChartData {
                Row = 2,
                Column = 0,
                Label = "Bastante",
                Color = AppColors.Chart3
            });

            ChartData.Add(new ChartData {
                Row = 2,
                Column = 2,
                Label = "Todo",
                Color = AppColors.Chart4
            });

            ChartData.Add(new ChartData {
                Row = 2,
                Column = 4,
                Label = "Repite",
                Color = AppColors.Chart5
            });

            // Index 5 shows absences, which come from Data.Absent whatever course is selected.
            ChartData.Add(new ChartData {
                Row = 0,
                Column = 0,
                Label = "Ausencias",
                Color = Color.White
            });

            // Columns 1 and 3 and row 1 hold divider cells with no value; they sit after the value
            // cells so indices 0 to 5 stay fixed.
            ChartData.Add(new ChartData {
                Row = 0,
                Column = 1,
                Color = Color.LightGray,
                IsSeparator = true,
                RowSpan = 3,
            });

            ChartData.Add(new ChartData {
                Row = 0,
                Column = 3,
                Color = Color.LightGray,
                IsSeparator = true,
                RowSpan = 3,
            });

            ChartData.Add(new ChartData {
                Row = 1,
                Column = 0,
                Color = Color.LightGray,
                IsSeparator = true,
                ColumnSpan = 5,
            });

            BindingContext = this;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // The setter always calls UpdateChart, so this refreshes the chart with the latest
            // Data even when the course was already 0. Data must be set before the page appears.
            CurrentDish = 0;
            Reports = Data.Reports.ToString();
            // Reports is a plain auto-property, so the binding is told of the change by hand.
            OnPropertyChanged(nameof(Reports));
        }

        void UpdateChart() {
            int ateNothing, ateLittle, ateEnough, ateAll, ateSeconds;
            // For example, CurrentDish = 1 copies SecondDish1 to SecondDish5 into cells 0 to 4.
            if (_currentdish == 0) {
                ateNothing = Data.FirstDish1;
                ateLittle = Data.FirstDish2;
                ateEnough = Data.FirstDish3;
                ateAll = Data.FirstDish4;
                ateSeconds = Data.FirstDish5;
            } else if (_currentdish == 1) {
                ateNothing = Data.SecondDish1;
                ateLittle = Data.SecondDish2;
                ateEnough = Data.SecondDish3;
                ateAll = Data.SecondDish4;
                ateSeconds = Data.SecondDish5;
            } else {
                ateNothing = Data.Dessert1;
                ateLittle = Data.Dessert2;
                ateEnough = Data.Dessert3;
                ateAll = Data.Dessert4;
                ateSeconds = Data.Dessert5;
            }


            ChartData[0].Value = ateNothing;
            ChartData[1].Value = ateLittle;
            ChartData[2].Value = ateEnough;
            ChartData[3].Value = ateAll;
            ChartData[4].Value = ateSeconds;
            ChartData[5].Value = Data.Absent;
            // A single notification is raised after all six values have been written.
            ChartData.Notify();
        }
    }
}
