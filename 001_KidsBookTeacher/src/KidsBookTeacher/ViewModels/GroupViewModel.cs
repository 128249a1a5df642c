/*
 * Keeps one shared list of the students for the teacher's current group or student property.
 * LoadData builds that list from the local database, filters it by a name prefix and a pending
 * filter, sorts it and splits it into sections. Changing the multi-select mode, either filter, or
 * MasterViewModel's CurrentGroup all lead to a reload, because each of them sets IsMultiSelect.
 * DownloadReports syncs reports through the web API, updates student status and reloads the list,
 * with IsBusy stopping overlapping runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using Dortatro.Media;
using Dortatro.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace KidsBookTeacher.ViewModels
{
    class GroupViewModel : BaseViewModel
    {
        static GroupViewModel _instance;
    

        public static GroupViewModel Instance
        {
            get
            {
                // The instance is created on first access, and the private constructor makes this
                // the only way to get one. Creating it also subscribes to MasterViewModel, which
                // creates that singleton too.
                if(_instance == null) _instance = new GroupViewModel();
                return _instance;
            }
        }

        public NotifyList<Grouping<string, Student>> Students { get; protected set; }
        bool _pendingfiltered;
        string _namefilter;
        bool _ismultiselect;
        public ICommand FilterClickedCommand { get; protected set; }
        public ICommand ToolBarActionCommand { get; protected set; }
        public ICommand SelectStudentsCommand { get; protected set; }

        /// <summary>
        /// Flattens every section and keeps the students whose Checked flag is set; LoadData
        /// assigns Checked only in multi-select mode.
        /// </summary>
        public List<Student> SelectedStudents { get { return Students.SelectMany(x => x).Where(x => x.Checked).ToList(); } }
        public string ToolBarActionIcon
        {
            get { if (IsMultiSelect) return "ic_mode_edit.png"; else return "ic_more_vert.png"; }
            private set { }
        }

        public bool IsMultiSelect
        {
            get { return _ismultiselect; }
            set
            {
                _ismultiselect = value;
                // The reload is handed to the main thread because it changes the bound Students
                // list; the new mode decides whether Checked flags get reset.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    LoadData(value);
                });
                OnPropertyChanged();
                OnPropertyChanged("ToolBarActionIcon");
            }
        }

        public string NameFilter
        {
            get { return _namefilter; }
            set
            {
                // A null value is stored as an empty string, so the LIKE pattern that LoadData
                // builds is just the wildcard and matches any name.
                if (value == null) _namefilter = ""; else _namefilter = value;
                // The new filter takes effect through this assignment: it leaves multi-select and
                // reloads the list.
                IsMultiSelect = false;
            }
        }
        public bool PendingFiltered
        {
            get { return _pendingfiltered; }
            set
            {
                _pendingfiltered = value;
                IsMultiSelect = false;
            }
        }

        private GroupViewModel()
        {
            Students = new NotifyList<Grouping<string, Student>>();
            _namefilter = "";
            _pendingfiltered = true;
            FilterClickedCommand = new Command(() =>
            {
                PendingFiltered = !PendingFiltered;
            });
            SelectStudentsCommand = new Command<bool>((bool selected) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Reloads in the current mode with every student's Checked set to the command
                    // argument. Outside multi-select the flag is left alone, so this selects or
                    // clears all students only while multi-select is on.
                    LoadData(_ismultiselect, selected);
                });
            });

            MessagingCenter.Subscribe<string, string>(this, "NewMessages", (sender, arg) =>
            {
                // Assigning false while already out of multi-select changes no state, but it still
                // runs the setter, which reloads the list so new-message flags and ordering are
                // refreshed.
                if (!IsMultiSelect) IsMultiSelect = false;
            });
            
            // Subscribe to MasterViewModel events
            MasterViewModel.Instance.PropertyChanged += MasterView_PropertyChanged;
        }

        private void MasterView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentGroup")
            {
                // Switching group or property leaves multi-select and reloads students for the new
                // selection; MasterViewModel raises CurrentGroup for property changes as well.
                IsMultiSelect = false;
            }
        }

        public List<Student> getStudentsInGroup()
        {
            // Makes the same selection as LoadData but without the name and pending filters or
            // sorting. Property mode tests one bit, and CurrentProperty is 1-based, so property 3
            // gives the mask 1 << 2 = 4.
            if (MasterViewModel.Instance.groupType == GroupType.Property) return DBManager.getDB().Database.Query<Student>("SELECT * FROM Students WHERE Properties & ? AND NOT Frozen", 1 << (MasterViewModel.Instance.CurrentProperty - 1)).ToList();
            else return DBManager.getDB().Database.Query<Student>("SELECT * FROM Students WHERE GroupID = ? AND NOT Frozen", MasterViewModel.Instance.CurrentGroup.ID).ToList();
        }

        public void LoadData(bool ismultiselect = false, bool default_selection = true)
        {
            Students.Clear();
            List<Student> students;
            if (MasterViewModel.Instance.groupType == GroupType.Property)
            {
                MasterViewModel.Instance.CurrentGroupName = MasterViewModel.StudentProperties[MasterViewModel.Instance.CurrentProperty - 1];
                // The third parameter is !_pendingfiltered. With the filter off it is true and
                // every student passes; with it on, only students with IsAbsent = 0, Status = 2 or
                // new messages remain. The name match is a prefix: the filter "An" binds "An%".
                students = DBManager.getDB().Database.Query<Student>("SELECT * FROM Students WHERE Properties & ? AND NOT Frozen AND Name like ? AND (? OR (IsAbsent = 0) OR (Status = 2) OR HasNewMessages)", 1 << (MasterViewModel.Instance.CurrentProperty - 1), _namefilter + "%", !_pendingfiltered).ToList(); 
            }
            else
            {
                MasterViewModel.Instance.CurrentGroupName = MasterViewModel.Instance.CurrentGroup.Name;
                students = DBManager.getDB().Database.Query<Student>("SELECT * FROM Students WHERE GroupID = ? AND NOT Frozen AND Name like ? AND (? OR (IsAbsent = 0) OR (Status = 2) OR HasNewMessages)", MasterViewModel.Instance.CurrentGroup.ID, _namefilter + "%", !_pendingfiltered).ToList();
            }

            if (ismultiselect)
            {
                foreach (Student s in students) s.Checked = default_selection;
            }

            // Students with new messages come first, because false sorts before true on the
            // negated flag; then they are ordered by Status and Name. GroupBy keeps keys in order
            // of first appearance, so section order follows this sort.
            var sorted = students.OrderBy(student => !student.HasNewMessages)
                .ThenBy(student => student.Status)
                .ThenBy(student => student.Name)
                .GroupBy(student => student.NameSort).Select(section => new Grouping<string, Student>(section.Key, section.ToList())).ToList();
            Students.AddRange(sorted);
            Students.Notify();
            // Raised here because the PendingFiltered setter does not raise it.
            OnPropertyChanged("PendingFiltered");

        }

        public async Task<bool> DownloadReports()
        {
            if (IsBusy) return false;
            IsBusy = true;

            try
            {
                if (WebAPI.CheckConnection(showmessage: true))
                {

                    using (WebAPI api = new WebAPI())
                    {
                        // Reports are synced first and student status is updated next, so the
                        // reload that follows sees the updated rows.
                        await ReportViewModel.SyncReports(api);
                        ReportViewModel.UpdateStudentsStatus();
                        Instance.LoadData();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
            }
            finally
            {
                // Runs on every exit path, including the successful return inside the using block,
                // so IsBusy is cleared whenever this method returns.
                IsBusy = false;
            }

            return false;
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;

                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
    }
}
