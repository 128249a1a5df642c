/*
 * Keeps the list of upcoming calendar events for the current teacher's school, showing either one
 * selected group's events or the school-wide ones. The list reloads on three occasions: when the
 * view model is built, when SelectedGroup is set and after an event is saved. Each reload clears
 * Events, queries the database, fills the list, then raises the change notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.Utils;

namespace KidsBookTeacher.ViewModels
{
    class HomeViewModel : BaseViewModel
    {
        public static HomeViewModel Instance { get; protected set; }
        public Dortatro.Utils.NotifyList<CalendarEvent> Events { get; protected set; }
        public bool NoEvents { get; protected set; }

        Group _selectedGroup;
        public Group SelectedGroup
        {
            get
            {
                return _selectedGroup;
            }
            set
            {
                // The field is set before LoadData runs because the query reads _selectedGroup,
                // not the property.
                _selectedGroup = value;
                OnPropertyChanged(nameof(CurrentGroupName));
                OnPropertyChanged(nameof(CanEdit));
                LoadData();
            }
        }

        public bool CanEdit
        {
            get
            {
                // Any selected group allows editing, but with no group only directors or teachers
                // holding EditEvents can edit.
                return (_selectedGroup != null ||App.CurrentTeacher.IsDirector || App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.EditEvents));
            }
        }

        public HomeViewModel()
        {
            // Each new instance replaces the static Instance, so the last one built wins.
            Instance = this;
            Events = new Dortatro.Utils.NotifyList<CalendarEvent>();
            LoadData();
        }

        public void LoadData()
        {
            Events.Clear();
            // A value of 0 means no group is selected.
            int selgrpid = 0;
            if (_selectedGroup != null)
            {
                selgrpid = _selectedGroup.ID;
            }

            // Keeps events that are not deleted, dated today or later and in the teacher's school.
            // With no group it takes only events whose GroupID is null or 0, otherwise only that
            // group's events, ordered by date.
            var lstevents = DBManager.getDB().Database.Table<CalendarEvent>().Where(i => !i.Deleted && i.Date >= DateTime.Today && i.SchoolID == MasterViewModel.Instance.CurrentTeacher.SchoolID && ((selgrpid == 0 && (i.GroupID == null || i.GroupID == 0)) || (selgrpid != 0 && i.GroupID == selgrpid))).OrderBy(i => i.Date).ToList();
            NoEvents = lstevents.Count() == 0;
            if (lstevents.Count() > 0)
            {
                Events.AddRange(lstevents);
            }
      
            Events.Notify();
            OnPropertyChanged(nameof(NoEvents));
        }

        public string CurrentGroupName
        {
            get
            {
                if (SelectedGroup != null)
                {
                    return SelectedGroup.Name;
                }
                else
                {
                    return "CENTRO EDUCATIVO";
                }
            }
        }

        public void SaveCalendarEvent(CalendarEvent calevent)
        {
            // Looks the event up by ID, updating it if it exists and inserting it if not.
            var stored = DBManager.getDB().Database.Table<CalendarEvent>().Where(i => i.ID == calevent.ID).FirstOrDefault();
            if (stored != null)
            {
                DBManager.getDB().Database.Update(calevent);
            }
            else
            {
                DBManager.getDB().Database.Insert(calevent);
            }
            LoadData();           
        }

    }
}
