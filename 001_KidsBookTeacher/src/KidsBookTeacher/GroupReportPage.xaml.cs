/*
 * Builds a group attendance report with a chart of present versus absent students and a bound list
 * counting present students per food menu. One shared page instance is created on first Open and
 * pushed each time; every appearance rebuilds the data from the group's current students.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Dortatro;
using Dortatro.Utils;
using KidsBookTeacher.ViewModels;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupReportPage : ContentPage
    {
        /// <summary>
        /// Reused across Open calls, so the page and its Menus survive between visits.
        /// </summary>
        static GroupReportPage page;

        public ObservableCollection<GroupReportData> Menus { get; set; }

        public static async Task Open()
        {
            if (page == null)
            {
                page = new GroupReportPage();
            }

            await Task.Yield();
            await App.Navigation.Navigation.PushAsyncSingle(page, false);
        }

        public GroupReportPage()
        {
            InitializeComponent();
            Menus = new ObservableCollection<GroupReportData>();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading here rather than in the constructor keeps the reused page current.
            LoadData();
        }

        void LoadData()
        {
            var list = GroupViewModel.Instance.getStudentsInGroup();
            var absent = list.Where(x => x.IsAbsent).Count();

            var reportList = new List<GroupReportData>();
            // Present count is the total minus the absent count.
            reportList.Add(new GroupReportData() { Name = "en clase", Value = list.Count - absent });
            reportList.Add(new GroupReportData() { Name = "ausentes", Value = absent });

            Chart1.ItemsSource = reportList;

            Menus.Clear();
            // Index i is compared with each student's DefaultMenu, so entries follow FoodMenuTypes
            // order; blank names and menus with no present students are skipped. For example,
            // types ["A","","B"] with two present students on menu 2 give one entry, B=2.
            for(int i=0; i<MasterViewModel.Instance.FoodMenuTypes.Count; i++)
            {
                if(String.IsNullOrEmpty(MasterViewModel.Instance.FoodMenuTypes[i]))
                {
                    continue;
                }
                var count = list.Where(x => !x.IsAbsent && x.DefaultMenu == i).Count();
                if(count < 1)
                {
                    continue;
                }
                Menus.Add(new GroupReportData()
                {
                    Name = MasterViewModel.Instance.FoodMenuTypes[i],
                    Value = count
                });
            }
        }
    }
}
