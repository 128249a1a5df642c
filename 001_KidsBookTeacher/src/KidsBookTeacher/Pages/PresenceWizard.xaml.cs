/*
 * Roll call for the current group: it lists the pupils by name with their absence flag, lets each
 * tap toggle it, and on save writes the flag into today's report for each pupil. It then refreshes
 * the report status, the master data and the group list before closing.
 */
using System;
using System.Linq;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>Roll call: the pupils of the class, each present or absent (Value 1, as the report's Absent item).</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PresenceWizard : ContentPage
    {
        /// <summary>
        /// Bound by the XAML list, with one item per pupil.
        /// </summary>
        public NotifyList<ReportWizardItem> Students { get; set; }

        public PresenceWizard()
        {
            InitializeComponent();
            Students = new NotifyList<ReportWizardItem>();
            // The page is its own binding context, so the XAML binds directly to Students.
            BindingContext = this;
        }

        /// <summary>
        /// LoadData runs before the push, so the list is already full when the page appears.
        /// </summary>
        public static async System.Threading.Tasks.Task Open()
        {
            var page = new PresenceWizard();
            page.LoadData();
            await App.Navigation.PushAsync(page, false);
        }

        void LoadData()
        {
            foreach (var st in GroupViewModel.Instance.getStudentsInGroup().OrderBy(x => x.Name))
            {
                // The initial value comes from the pupil's current IsAbsent flag.
                Students.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = st.IsAbsent ? 1 : 0 });
            }
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (ReportWizardItem)e.Item;
            // Each tap toggles between 0 (present) and 1 (absent).
            item.Value = item.Value == 1 ? 0 : 1;
        }

        /// <summary>
        /// Writes the Absent item of today's reports. A report whose absence changes is left unsent;
        /// a present pupil with no report gets none.
        /// </summary>
        async void OnSaveClicked(object sender, EventArgs e)
        {
            foreach (var item in Students)
            {
                // Only today's report is affected; saved is kept so the code can later choose
                // between insert and update.
                var saved = ReportViewModel.GetSavedReport(item.StudentID, DateTime.Today);
                var report = saved;
                if (report == null)
                {
                    // sqlite-net Get throws when no row has this ID.
                    var student = DBManager.getDB().Database.Get<Student>(item.StudentID);
                    // A new report takes the pupil's ID and food type.
                    report = ReportViewModel.GetEmptyReport(student);
                    report.StudentID = student.ID;
                    report.FoodType = student.FoodType;
                }
                char absent = item.Value == 1 ? '1' : '0';
                // When the flag matches what is already stored, nothing is written, so a present
                // pupil with no report gets no row.
                if (report.Values[(int)ReportItemType.Absent] != absent)
                {
                    // The first character becomes the new flag and the rest of Values stays: for
                    // example, "0345" becomes "1345".
                    report.Values = absent + report.Values.Substring(1);
                    // Marked unsent so the changed report is sent again.
                    report.Sent = false;
                    if (saved == null)
                        DBManager.getDB().Database.Insert(report);
                    else
                        DBManager.getDB().Database.Update(report);
                }
            }
            // Everything is refreshed after all the writes, then the page closes.
            ReportViewModel.UpdateStudentsStatus();
            MasterViewModel.Instance.LoadData();
            GroupViewModel.Instance.LoadData(false, true);
            await Navigation.PopAsync(false);
        }
    }
}
