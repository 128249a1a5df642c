/*
 * Code-behind for a page that lists a group's students and acts on a GroupViewModel taken from
 * BindingContext. Tapping a student outside multi-select mode sets that student as
 * MasterViewModel's current student and opens a reused StudentPage. Toolbar handlers toggle
 * multi-select, set a presence filter, open a broadcast page, or show an action sheet whose
 * options depend on the school's features and the group type. Overflow actions can send every
 * report for today that is still in Editing status as one batch, or download reports and then open
 * the group report. Child pages are created on first use and kept in fields, so later visits reuse
 * the same instance.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using KidsBookTeacher.ViewModels;
using KidsBookTeacher.Model;
using Dortatro.Utils;
using KidsBookTeacher.Pages;
using KidsBookTeacher.Pages.Messaging;
using Acr.UserDialogs;
using Syncfusion.SfPullToRefresh.XForms;
using System.Threading.Tasks;
using KidsBook.WebAPI;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupPage : ContentPage
    {
        /// <summary>
        /// Each constructor call overwrites this, so Instance() returns the most recently built
        /// GroupPage, or null before any is built.
        /// </summary>
        static GroupPage _instance;

        public static GroupPage Instance()
        {
            return _instance;
        }

        /// <summary>
        /// These stay null until first needed, then live as long as this page does, so the same
        /// instance is re-initialised before each push instead of being rebuilt.
        /// </summary>
        StudentPage _studentpage;
        MultiReportPage _multireportpage;
        BroadcastMessagePage _broadcastmessagepage;
        ReportWizardPage _reportwizardpage;

        public GroupPage()
        {
            _instance = this;

            InitializeComponent();

            // The handler casts BindingContext to GroupViewModel, so that binding must be set
            // before the first tap; in multi-select mode a tap does nothing here.
            lstLiew.ItemTapped += async (sender, e) =>
            {
                if (!((GroupViewModel)this.BindingContext).IsMultiSelect)
                {
                    
                    var student = (Student)e.Item;
                    if (_studentpage == null)
                    {
                        _studentpage = new StudentPage();
                    }
                    var reportmodel = ReportViewModel.Instance;
                    var messagingmodel = MessagingViewModel.Instance;

                    // The current student is stored before Init runs, and Init receives whether
                    // that student has new messages.
                    MasterViewModel.Instance.CurrentStudent = student;
                    _studentpage.Init(student.HasNewMessages);
                    // Task.Yield returns control to the UI loop once before the push continues.
                    await Task.Yield();
                    await Navigation.PushAsyncSingle(_studentpage, false);
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The main page's current page is cast to MasterDetailPage, so the cast throws if it
            // is any other type; the swipe gesture is on while this page shows and is turned off
            // again in OnDisappearing.
            if (Application.Current.MainPage is NavigationPage)
            {
                var masterdetailpage = (MasterDetailPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
                masterdetailpage.IsGestureEnabled = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Application.Current.MainPage is NavigationPage)
            {
                var masterdetailpage = (MasterDetailPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
                masterdetailpage.IsGestureEnabled = false;
            }
        }

        public void OnMultiSelectClicked(object sender, EventArgs e)
        {
            // Only flips the flag; the tap and overflow handlers read it to decide which mode they
            // follow.
            var value = ((GroupViewModel)this.BindingContext).IsMultiSelect;
            ((GroupViewModel)this.BindingContext).IsMultiSelect = !value;
        }

        public async void OnFilterClicked(object sender, EventArgs e)
        {
            // The first option passes true to OnFilterMenuItemClicked to show only present
            // students, and the second passes false to show every student in the classroom.
            var actions = new ActionSheetConfig()
                .SetDestructive("Cancelar")
                .SetTitle("Filtro alumnos");

            actions.Add("Sólo alumnos presentes", () => OnFilterMenuItemClicked(true));
            actions.Add("Todos los alumnos del aula", () => OnFilterMenuItemClicked(false));

            UserDialogs.Instance.ActionSheet(actions);
        }

        /// <summary>
        /// Only writes the chosen value to the view model's PendingFiltered property.
        /// </summary>
        public void OnFilterMenuItemClicked(bool filtervalue)
        {
            ((GroupViewModel)this.BindingContext).PendingFiltered = filtervalue;
        }

        public async void OnSendBroadcastMessageClicked(object sender, EventArgs e)
        {
            // In multi-select mode at least two students must be selected, and with fewer the
            // alert shows and nothing opens; outside multi-select no selection check is made.
            if(((GroupViewModel)this.BindingContext).IsMultiSelect && ((GroupViewModel)this.BindingContext).SelectedStudents.Count < 2)
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert("Para una difusión debe seleccionar al menos dos estudiantes", "", "OK");
                return;
            }

            if (_broadcastmessagepage == null)
            {
                _broadcastmessagepage = new BroadcastMessagePage();
            }
            _broadcastmessagepage.Init();
            await Task.Yield();
            await Navigation.PushAsyncSingle(_broadcastmessagepage, false);
        }

        public async void OverflowMenuClicked(object sender, EventArgs e)
        {
            // In multi-select mode the multi-report page opens only when one or more students are
            // selected, and with none the click does nothing; no Init call is made on that page
            // here.
            if (((GroupViewModel)this.BindingContext).IsMultiSelect)
            {
                // Modo multiseleccion
                if (((GroupViewModel)this.BindingContext).SelectedStudents.Count>0)
                {
                    if (_multireportpage == null)
                    {
                        _multireportpage = new MultiReportPage();
                    }
                    await Task.Yield();
                    await Navigation.PushAsyncSingle(_multireportpage, false);
                }
            }
            else
            {
                // Modo normal
                var actions = new ActionSheetConfig()
                    .SetDestructive("Cancelar")
                    .SetTitle("Acciones");

                  // Dining-room wizard and pending-report send are always listed; roll call
                  // appears only when the school's Features flags include RollCall, and the group
                  // report only when groupType is Group. Each item passes a string key to
                  // OnOverflowMenuItemClicked.
                  actions.Add("Asistente de comedor", () => OnOverflowMenuItemClicked("WIZARD"));
     
                  if (App.CurrentSchool.Features.HasFlag(SchoolFeaturesEnum.RollCall))
                  {
                       actions.Add("Pasar lista", () => OnOverflowMenuItemClicked("PRESENCEWIZARD"));
                  }

               actions.Add("Enviar informes pendientes aula", () => OnOverflowMenuItemClicked("SENDALL"));

                if (MasterViewModel.Instance.groupType == GroupType.Group)
                {
                    actions.Add("Informe del aula", () => OnOverflowMenuItemClicked("GROUPREPORT"));
                }

                UserDialogs.Instance.ActionSheet(actions);
            }
        }

        /// <summary>
        /// Dispatches on the keys set in OverflowMenuClicked; a key not listed matches no case and
        /// has no effect.
        /// </summary>
        public async void OnOverflowMenuItemClicked(string action)
        {
            switch (action)
            {
                case "SENDALL":
                    await this.SendPendingReports();
                    break;
                case "WIZARD":
                    if (_reportwizardpage == null)
                    {
                        _reportwizardpage = new ReportWizardPage();
                    }
                    await Task.Yield();
                    // LoadData runs before every push, so the wizard reloads its data each time it
                    // opens.
                    _reportwizardpage.LoadData();
                    await Navigation.PushAsyncSingle(_reportwizardpage, false);
                    break;
                case "PRESENCEWIZARD":
                    await PresenceWizard.Open();
                    break;
                case "GROUPREPORT":
                    await this.SyncAndOpenGroupReport();
                    break;
            }
        }

        public async Task SendPendingReports()
        {
            // Picks the students whose report is still Editing, for example three out of eight;
            // with none, only the "no pending reports" alert is shown.
            var students = GroupViewModel.Instance.getStudentsInGroup().Where(x => x.Status == ReportStatus.Editing).ToList();
            if (students.Count > 0)
            {
                if (await UserDialogs.Instance.ConfirmAsync("¿Está seguro que quiere enviar todos los informes pendientes de este aula?", "Aviso", "SI", "NO"))
                {
                    using (var dlg = UserDialogs.Instance.Loading("Enviando", null, null, true))
                    {
                        // The whole send depends on CheckConnection(true); when it returns false
                        // the loading dialog closes and nothing is sent.
                        if (WebAPI.CheckConnection(true))
                        {
                            try
                            {
                                using (var api = new WebAPI())
                                {
                                    // Reports are synced first, and if that sync returns false the
                                    // batch send is skipped but the status reload below still
                                    // runs.
                                    if (await ReportViewModel.SyncReports(api))
                                    {
                                        var replist = new List<Report>();
                                        foreach (var student in students)
                                        {
                                            // One saved report per pending student is looked up
                                            // for today's date, so the batch holds exactly as many
                                            // reports as there are pending students.
                                            var report = ReportViewModel.GetSavedReport(student.ID, DateTime.Today);
                                            replist.Add(report);
                                        }
                                        var res = await api.getAPI.SendReports(replist.ToArray(), ReportViewModel.GetReportsStatus(MasterViewModel.Instance.CurrentTeacher.SchoolID));
                                        // Reports are marked sent only when the server result is
                                        // non-null, and that result is then merged into the local
                                        // reports for the teacher's school.
                                        if (res!=null)
                                        {
                                            foreach(var r in replist)
                                            {
                                                ReportViewModel.MarkAsSent(r);
                                            }
                                            ReportViewModel.UpdateReports (res, MasterViewModel.Instance.CurrentTeacher.SchoolID);
                                        }
                                    }
                                }
                                // These reloads run after the API block whether or not anything
                                // was sent, refreshing student statuses and both view models.
                                ReportViewModel.UpdateStudentsStatus();
                                MasterViewModel.Instance.LoadData();
                                GroupViewModel.Instance.LoadData(false, true);
                            }
                            catch (Exception ex)
                            {
                                // The loading dialog is hidden before the error alert so the two
                                // do not overlap; the reloads are skipped in this path because
                                // they sit inside the try.
                                dlg.Hide();
                                Acr.UserDialogs.UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                            }
                        }
                    }
                }
            }
            else
            {
                UserDialogs.Instance.Alert("No hay informes pendientes de enviar", "", "OK");
            }
          
        }

        async Task SyncAndOpenGroupReport()
        {
            // The loading dialog stays open through both the download and the opening of the group
            // report, which happens only if DownloadReports returns true.
            using (UserDialogs.Instance.Loading("Sincronizando", null, null, true))
            {
                var sync = await GroupViewModel.Instance.DownloadReports();
                if (sync)
                {
                    await GroupReportPage.Open();
                }
            }
            
        }

        async void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            // The finally clears the refresh indicator even if the download throws; the result of
            // DownloadReports is ignored here.
            GroupListView.IsRefreshing = true;
            try
            {
                await GroupViewModel.Instance.DownloadReports();
            }
            finally
            {
                GroupListView.IsRefreshing = false;
            }
        }
    }
}
