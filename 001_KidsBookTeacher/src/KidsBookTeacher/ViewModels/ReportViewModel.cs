/*
 * Backs the teacher's daily report screen for one student. It loads the stored report for the
 * selected date into bindable arrays and flags, writes edits back to the local database, and
 * uploads the report through the web API. Changing CurrentDate, or a CurrentStudent change
 * reported by MasterViewModel, rebuilds the week strip and reloads every field. Only today's
 * report is ever written locally. Report items are kept as one character per ReportItemType index
 * in a Values string, and food, poo and sleep times are JSON arrays of minutes since midnight.
 * Before an upload or download, unsent local edits are merged three ways with the server copy,
 * using a stored base copy of the last server version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using KidsBookTeacher.Model;
using KidsBookTeacher.Database;
using Newtonsoft;
using Newtonsoft.Json;
using Dortatro;
using Dortatro.Utils;
using KidsBook.WebAPI;
using KidsBookTeacher.Pages;
using KidsBookTeacher.Utils;

namespace KidsBookTeacher.ViewModels
{
    class ReportViewModel : BaseViewModel
    {
        /// <summary>
        /// There is a single shared instance, created on first read of Instance. The private
        /// constructor subscribes to MasterViewModel.PropertyChanged and App.Navigation.Popped, so
        /// those handlers stay attached to this one object.
        /// </summary>
        static ReportViewModel _instance;
        public static ReportViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new ReportViewModel();
                return _instance;
            }
        }

        #region Commands
        public ICommand DayClickedCommand { get; protected set; }
        public ICommand DateClicked { get; protected set; }
        public Command SendReportCommand { get; protected set; }
        public Command NextStudentCommand { get; protected set; }
        #endregion

        #region Properties
        /// <summary>
        /// Starts at today. The constructor never assigns CurrentDate, so the first full reload
        /// happens when the setter first runs, for example from MasterView_PropertyChanged.
        /// </summary>
        DateTime _currentdate = DateTime.Today;
        public DateTime CurrentDate
        {
            get { return _currentdate; }
            set
            {
                // The time of day is dropped so comparisons with DateTime.Today and with stored
                // Date values match. IsToday is set before LoadData runs, because LoadData uses it
                // to choose between editable and read-only flags.
                _currentdate = value.Date;
                IsToday = CurrentDate == DateTime.Today;
                OnPropertyChanged("CurrentDate");
                OnPropertyChanged("IsToday");
                LoadWeekCalendar();
                LoadData();
                // SendReportCommand's CanExecute depends on IsToday, so it is queried again after
                // every date change.
                SendReportCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True unless the school's settings include RegisterOnlyDuration. In this class it only
        /// changes the three sleep row titles, set once in the constructor.
        /// </summary>
        public bool RegisterSleepHours { get; protected set; }

        public bool IsToday { get; protected set; } = true;
        /// <summary>
        /// Holds the seven dates Monday to Sunday of the week that contains CurrentDate.
        /// BorderColor and DayColor are parallel arrays with the same indexes, rebuilt together in
        /// LoadWeekCalendar.
        /// </summary>
        public DateTime[] Day { get; protected set; }
        public Color[] BorderColor { get; protected set; }
        public Color[] DayColor { get; protected set; }

        /// <summary>
        /// Stays empty for today. For a past day, LoadData fills it with the send time or a
        /// not-sent text.
        /// </summary>
        public String ReportTime { get; protected set; }

        /// <summary>
        /// Holds one NotifyInt for each ReportItemType index below the largest enum value. Index 0
        /// is the absence flag. Each value must stay in 0..20 so it can be encoded as a single
        /// character of the Values string.
        /// </summary>
        NotifyInt[] _reportvalues;
        public NotifyInt[] ReportValues
        {
            get { return _reportvalues; }
            set { _reportvalues = value; OnPropertyChanged("ReportValues"); }
        }

        public ICommand TimesClickedCommand { get; protected set; }
        public ICommand SelectFoodMenuCommand { get; protected set; }
        public ICommand SleepTimesClickedCommand { get; protected set; }
        public ICommand PooTimesClickedCommand { get; protected set; }

        public bool FoodMenuSelectorIsVisible { get; set; }

        /// <summary>
        /// Minutes since midnight, with 0 meaning not recorded. For example, 9:30 is 570.
        /// </summary>
        public int EnterTime { get; set; }
        public int ExitTime { get; set; }
        /// <summary>
        /// An empty report gives 7 food slots, 5 poo slots and 8 sleep slots. SleepTimes is read as
        /// pairs at indexes 0-1, 2-3 and 4-5, one pair for each sleep row on screen.
        /// </summary>
        public int[] FoodTimes { get; protected set; }
        public int[] SleepTimes { get; protected set; }
        public int[] PooTimes { get; protected set; }

        /// <summary>
        /// Exposes slot 1 so that setting it also refreshes the visibility of the next sleep rows.
        /// While SleepTimes is null, the getter returns 0 and the setter does nothing.
        /// </summary>
        public int SleepTimes1 { get { return SleepTimes != null ? SleepTimes[1] : 0; }
            set
            {
                if (SleepTimes != null)
                {
                    SleepTimes[1] = value;
                    OnPropertyChanged("SleepTimes1");
                    OnPropertyChanged("SleepRow2Visible");
                    OnPropertyChanged("SleepRow3Visible");
                }
            }
        }

        public int SleepTimes3 { get { return SleepTimes != null ? SleepTimes[3] : 0; }
            set
            {
                if (SleepTimes != null)
                {
                    SleepTimes[3] = value;
                    OnPropertyChanged("SleepTimes3");
                    OnPropertyChanged("SleepRow2Visible");
                    OnPropertyChanged("SleepRow3Visible");
                }
            }
        }

        /// <summary>
        /// For today, row 2 appears once row 1's second value is set or row 2 already holds data,
        /// so a new row opens only after the previous one is filled. On past days a row shows only
        /// if it holds data. For example, with SleepTimes [600,660,0,…] today, SleepTimes1 is 660,
        /// so row 2 is visible.
        /// </summary>
        public bool SleepRow2Visible { get { return IsToday ? 
                                                             (SleepTimes1 > 0) || ((SleepTimes != null) && SleepTimes[2] > 0) :
                                                             (SleepTimes[2] > 0); }
        }
        public bool SleepRow3Visible { get { return IsToday ?
                                                               (SleepTimes3 > 0) || ((SleepTimes != null) && SleepTimes[4] > 0) :
                                                               (SleepTimes[4] > 0); }
        }

        /// <summary>
        /// The number of depositions, stored in the ResultFecal slot of ReportValues. Lowering it
        /// clears the times and the per-deposition values from the new count upward.
        /// </summary>
        public int PooValue
        {
            get { return ReportValues != null ? ReportValues[(int)ReportItemType.ResultFecal].Value : 0; }
            set
            {
                if (ReportValues != null)
                {
                    ReportValues[(int)ReportItemType.ResultFecal].Value = value;

                    // With 5 PooTimes slots and a new value of 2, the loop runs for i = 2 and 3,
                    // zeroing those times and the values at Deposition1+2 and Deposition1+3.
                    if (PooTimes != null)
                        for (int i = value; i < PooTimes.Length-1; i++)
                        {
                            PooTimes[i] = 0;
                            ReportValues[(int)ReportItemType.Deposition1+i].Value = 0;
                        }

                    OnPropertyChanged("PooTimes");
                    OnPropertyChanged("PooValue");
                }
            }
        }


        /// <summary>
        /// These flags decide which food widgets the page shows, and LoadData sets them from the
        /// student's FoodType. The Rating variants apply to today and the Text variants to past
        /// days.
        /// </summary>
        public bool FirstFood_Bottle { get; protected set; }
        public bool FirstFood_Rating { get; protected set; }
        public bool FirstFood_Text { get; protected set; }

        public bool ShowBreakFast { get; protected set; }

        public bool MainFood_Bottle { get; protected set; }
        public bool MainFood_Rating { get; protected set; }
        public bool MainFood_Text { get; protected set; }
        public bool ShowMilk { get; protected set; }


        public String Breakfast { get; set; }
        public String FoodNote { get; set; }
        public String ReportMessage { get; set; }

        public ObservableCollection<string> PooValues { get; set; }
        public ObservableCollection<string> AttitudeValues { get; set; }

        /// <summary>
        /// Reads through to MasterViewModel's static list on every access.
        /// </summary>
        public string[] CustomAlerts{ get { return MasterViewModel.CustomAlerts; } }
        /// <summary>
        /// Foodmenu is the student's default menu for the shown date. The three dish menus are the
        /// menus chosen for each course, and each is null when no menu of that type exists for the
        /// date.
        /// </summary>
        public FoodMenu Foodmenu { get; protected set; }
        public FoodMenu Firstdish_Foodmenu { get; protected set; }
        public FoodMenu Seconddish_Foodmenu { get; protected set; }
        public FoodMenu Dessertdish_Foodmenu { get; protected set; }

        public string Sleep1Title { get; protected set; }
        public string Sleep2Title { get; protected set; }
        public string Sleep3Title { get; protected set; }

        /// <summary>
        /// Also true for a future date, so no report area is shown for days that cannot have a
        /// report yet.
        /// </summary>
        public bool IsEmpty
        {
            get { return ReportValues == null || ReportValues.Length == 0 || CurrentDate > DateTime.Today; }
        }

        public bool IsReportVisible
        {
            get { return !IsAbsentReport && !IsEmpty; }
        }

        #endregion

        private ReportViewModel()
        {
            // The picker options are the PooTypeEnum names. LoadData relabels slot 0 depending on
            // whether today is shown.
            PooValues = new ObservableCollection<string>(Enum.GetNames(typeof(PooTypeEnum)));

            AttitudeValues = new ObservableCollection<string>();

            // Read once at construction, so a later change to CurrentSchool.Settings does not
            // change the titles.
            RegisterSleepHours= !MasterViewModel.Instance.CurrentSchool.Settings.HasFlag(SettingsEnum.RegisterOnlyDuration);
            if (RegisterSleepHours)
            {
                Sleep1Title = "     Hora fin";
                Sleep2Title = "     Hora fin";
                Sleep3Title = "     Hora fin";
            }
            else
            {
                Sleep1Title = "1. Duración";
                Sleep2Title = "2. Duración";
                Sleep3Title = "3. Duración";
            }

            // Dates after today are ignored. The current report is saved before switching, because
            // the CurrentDate setter reloads every field from the database and would otherwise
            // discard the edits.
            DayClickedCommand = new Command<DateTime>((DateTime newdate) =>
            {
                if (newdate <= DateTime.Today)
                {
                    SaveData();
                    CurrentDate = newdate;
                }
            });

            // Sending is allowed only for today and only while no send or download is running. Any
            // code that changes IsBusy or CurrentDate must call ChangeCanExecute for the button
            // state to follow.
            SendReportCommand = new Command(SendReport, () => { return !IsBusy && IsToday; });

            // Parameter 0 or 1 stamps the current minute as the enter or exit time (14:05 becomes
            // 845). Parameter 2 or 3 clears that time back to 0.
            TimesClickedCommand = new Command<int>((int i) =>
            {
                switch (i)
                {
                    case 0:
                        EnterTime = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                        break;
                    case 1:
                        ExitTime = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                        break;
                    case 2:
                        EnterTime = 0;
                        break;
                    case 3:
                        ExitTime = 0;
                        break;
                }
                OnPropertyChanged("EnterTime");
                OnPropertyChanged("ExitTime");
            });


            // Slots 1 and 3 are set through SleepTimes1 and SleepTimes3 so the next row's
            // visibility updates. Any other index is written straight into the array.
            SleepTimesClickedCommand = new Command<int>((int i) =>
            {
                if (SleepTimes != null)
                {
                    switch (i)
                    {
                        case 1:
                            SleepTimes1 = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                            break;
                        case 3:
                            SleepTimes3 = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                            break;
                        default:
                            SleepTimes[i] = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                            OnPropertyChanged("SleepTimes");
                            break;
                    }
                }
            });

            // Stamps the current minute since midnight into the given PooTimes slot and notifies
            // the whole array.
            PooTimesClickedCommand = new Command<int>((int i) =>
            {
                if (PooTimes != null)
                {
                    PooTimes[i] = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                    OnPropertyChanged("PooTimes");
                }
            });

            // menutype chooses the course: 1 is the first dish, 2 the second dish and 3 the
            // dessert.
            SelectFoodMenuCommand = new Command<int>((int menutype) =>
            {
                var actionSheetConfig = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Seleccionar menú");
                // Adds one option for each configured menu type index that has a non-blank name
                // and a menu stored for this school and date. The menu currently chosen for the
                // course is prefixed with "> ".
                for (int i=0; i<MasterViewModel.Instance.FoodMenuTypes.Count; i++)
                {
                    var foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(x => x.SchoolID== MasterViewModel.Instance.CurrentStudent.SchoolID && x.MenuType== i && x.Date== CurrentDate.Date).FirstOrDefault();
                    if (foodmenu != null && !String.IsNullOrWhiteSpace(MasterViewModel.Instance.FoodMenuTypes[i]))
                    {
                        // The loop variable is copied because a C# for-loop variable is shared
                        // across iterations. Without the copy, every option's callback would see
                        // the final value of i.
                        int index = i;
                        string option = "";
                        switch (menutype)
                        {
                            case 1:
                                if (Firstdish_Foodmenu != null && (foodmenu.MenuType == Firstdish_Foodmenu.MenuType))
                                {
                                    option = "> ";
                                }
                                option += foodmenu.FirstDish;
                                break;

                            case 2:
                                if (Seconddish_Foodmenu != null && (foodmenu.MenuType == Seconddish_Foodmenu.MenuType))
                                {
                                    option = "> ";
                                }
                                option += foodmenu.SecondDish;
                                break;

                            case 3:
                                if (Dessertdish_Foodmenu != null && (foodmenu.MenuType == Dessertdish_Foodmenu.MenuType))
                                {
                                    option = "> ";
                                }
                                option += foodmenu.Desert;
                                break;
                        }
                        // Choosing an option looks the menu up again by type index in
                        // OnMenuTypeClicked and stores it for that course.
                        actionSheetConfig.Add(option, () => { OnMenuTypeClicked(menutype, index); });
                    }
                }
                UserDialogs.Instance.ActionSheet(actionSheetConfig);
            });

            // Saves and marks messages read before switching student. When MasterViewModel reports
            // a CurrentStudent change, this instance resets CurrentDate and reloads, which would
            // drop unsaved fields.
            NextStudentCommand = new Command(() =>
            {
                Instance.SaveData();
                MessagingViewModel.Instance.MarkMessagesAsReaded();
                // The grouped students are flattened into display order. If the current student is
                // not found, FindIndex returns -1 and the first student is chosen. On the last
                // student nothing changes.
                List<Student> students = GroupViewModel.Instance.Students.SelectMany(x => x).ToList();
                int index = students.FindIndex(x => x.ID == MasterViewModel.Instance.CurrentStudent.ID);
                if (students.Count > index + 1)
                {
                    MasterViewModel.Instance.CurrentStudent = students[index + 1];
                }
            });

            MasterViewModel.Instance.PropertyChanged += MasterView_PropertyChanged;
            App.Navigation.Popped += StudentPage_Popped;
        }

        /// <summary>
        /// menuid is a menu type index, not a row ID. The stored course menu becomes null when no
        /// menu of that type exists for the shown date.
        /// </summary>
        public void OnMenuTypeClicked(int menutype, int menuid)
        {
            var foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => 
                                                i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID &&
                                                i.MenuType == menuid && 
                                                i.Date == CurrentDate.Date).
                                                FirstOrDefault();
            switch (menutype)
            {
                case 1:
                    Firstdish_Foodmenu = foodmenu;
                    OnPropertyChanged("Firstdish_Foodmenu");
                    break;
                case 2:
                    Seconddish_Foodmenu = foodmenu;
                    OnPropertyChanged("Seconddish_Foodmenu");
                    break;
                case 3:
                    Dessertdish_Foodmenu = foodmenu;
                    OnPropertyChanged("Dessertdish_Foodmenu");
                    break;
            }

        }

        /// <summary>
        /// Any change of student resets the view to today, and the CurrentDate setter then reloads
        /// the calendar and report for that student.
        /// </summary>
        void MasterView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentStudent")
            {
                CurrentDate = DateTime.Today;
            }
        }

        /// <summary>
        /// Leaving StudentPage saves the report, then reloads the master and group data so their
        /// lists reflect the saved state.
        /// </summary>
        void StudentPage_Popped(object sender, NavigationEventArgs e)
        {
            if (e.Page is StudentPage)
            {
                Instance.SaveData();
                MessagingViewModel.Instance.MarkMessagesAsReaded();
                MasterViewModel.Instance.LoadData();
                GroupViewModel.Instance.LoadData(false, true);
            }
        }

        private void LoadWeekCalendar()
        {
            // Steps back to Monday, counting Sunday as day 7. Wednesday (DayOfWeek 3) gives
            // AddDays(-2), Sunday gives AddDays(-6) and Monday gives AddDays(0).
            DateTime startdate = CurrentDate.AddDays(1 - (CurrentDate.DayOfWeek==DayOfWeek.Sunday ? 7 : (int)CurrentDate.DayOfWeek));
            var events = GetWeekEvents(startdate);

            List<DateTime> day = new List<DateTime>();
            List<Color> bordercolor = new List<Color>();
            List<Color> daycolor = new List<Color>();

            for (int i=0; i<7; i++)
            {
                var d = startdate.AddDays(i);
                Color bcolor = getBorderColor(d);
                // Only the first matching event of a day sets its color. Further events on the
                // same day have no effect.
                Color dcolor = getDayColor(events.Where(x => x.Date == d).FirstOrDefault());

                day.Add(d);
                bordercolor.Add(bcolor);
                daycolor.Add(dcolor);
            }

            Day = day.ToArray();
            BorderColor = bordercolor.ToArray();
            DayColor = daycolor.ToArray();

            OnPropertyChanged("Day");
            OnPropertyChanged("DayColor");
            OnPropertyChanged("BorderColor");
        }

        Color getBorderColor(DateTime d)
        {
            // The selected day's border takes priority over today's highlight.
            return d.Date == CurrentDate.Date ? AppColors.Primary : (d.Date == DateTime.Today ? AppColors.CalendarCurrentDay : AppColors.CalendarBackground);
        }

        /// <summary>
        /// Closed, meeting and excursion events each get their own color, and any other event type
        /// gets the normal event color. A null event gives the plain background.
        /// </summary>
        internal static Color getDayColor(CalendarEvent calendarevent)
        {
            if (calendarevent != null)
            return (calendarevent.EventType == CalendarEventType.Closed ? AppColors.CalendarClosedEventLight :
                                                     (calendarevent.EventType == CalendarEventType.Meeting ? Color.Orange :
                                                     (calendarevent.EventType == CalendarEventType.Excursion ? Color.Green : AppColors.CalendarNormalEventLight)));
            else
                return AppColors.CalendarBackground;
        }

        /// <summary>
        /// Returns events from date through date plus 6 days that are not deleted and belong to the
        /// student's school. An event is included if it is school-wide (GroupID null or 0) or
        /// belongs to the student's group. LoadWeekCalendar passes a midnight value, so the range
        /// covers whole days.
        /// </summary>
        List<CalendarEvent> GetWeekEvents(DateTime date)
        {
            var startdate = date.Date;
            var enddate = date.AddDays(6);
            return DBManager.getDB().Database.Table<CalendarEvent>().Where(i => !i.Deleted && i.Date >= startdate && i.Date <= enddate && 
                                                                                i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID && 
                                                                                (i.GroupID == null || i.GroupID == 0 || i.GroupID == MasterViewModel.Instance.CurrentStudent.GroupID)).ToList();
        }

        /// <summary>
        /// Absence is stored as value 1 in slot 0 of ReportValues. Until values are loaded, the
        /// getter returns false and the setter does nothing.
        /// </summary>
        public bool IsAbsentReport
        {
            set
            {
                if (ReportValues != null && ReportValues.Length > 0)
                {
                    ReportValues[0].Value = value ? 1 : 0;
                    // Switching to absent sends the report at once, after SendReport asks for
                    // confirmation. This happens only when the report was not already absent at
                    // load time, as recorded in IsAbsentReport_Flag.
                    if (value && value != IsAbsentReport_Flag)
                    {
                        SendReport();
                    }

                    OnPropertyChanged("IsAbsentReport");
                    OnPropertyChanged("IsReportVisible");
                }
            }
            get { return ReportValues != null && ReportValues.Length > 0 && ReportValues[0].Value == 1; }
        }

        /// <summary>
        /// Looks at today's row for the current student, whatever date is on screen. Dates are
        /// compared as tick counts.
        /// </summary>
        public bool IsReportSent()
        {
            return DBManager.getDB().Database.ExecuteScalar<int>("SELECT Sent FROM REPORT2 WHERE StudentID = ? AND date = ?", MasterViewModel.Instance.CurrentStudent.ID, DateTime.Today.Ticks) == 1;
        }

        public bool IsReportChanged(Report currentreport)
        {
            return IsReportChanged(GetSavedReport(), currentreport);
        }

        /// <summary>
        /// With a saved copy, any difference in the listed fields counts as a change. The time
        /// arrays and Values are compared as their serialized strings. Without a saved copy, the
        /// report counts as changed unless every field still matches the empty report's shape.
        /// </summary>
        public static bool IsReportChanged(Report savedreport, Report currentreport)
        {
            bool ischanged = true;
            if (savedreport != null)
                ischanged = !(currentreport.Message == savedreport.Message &&
                              currentreport.EnterTime == savedreport.EnterTime &&
                              currentreport.ExitTime == savedreport.ExitTime &&
                              currentreport.Breakfast == savedreport.Breakfast &&
                              currentreport.FoodNote == savedreport.FoodNote &&
                              currentreport.FoodTimes == savedreport.FoodTimes &&
                              currentreport.PooTimes == savedreport.PooTimes &&
                              currentreport.SleepTimes == savedreport.SleepTimes &&
                              currentreport.FirstDishMenu == savedreport.FirstDishMenu &&
                              currentreport.SecondDishMenu == savedreport.SecondDishMenu &&
                              currentreport.DessertMenu == savedreport.DessertMenu &&
                              currentreport.Values == savedreport.Values);
            else
            {
                // For example, with no saved row and EnterTime 540, the EnterTime clause is false,
                // so the report counts as changed and SaveData will insert it.
                ischanged = !((currentreport.Message == null || currentreport.Message.Length == 0) &&
                              (currentreport.EnterTime==0 && currentreport.ExitTime==0) &&
                              (currentreport.Breakfast == null || currentreport.Breakfast.Length==0) &&
                              (currentreport.FoodNote == null || currentreport.FoodNote.Length == 0) &&
                              (currentreport.FoodTimes ==  JsonConvert.SerializeObject(new List<int>{0,0,0,0,0,0,0})) &&
                              (currentreport.SleepTimes ==  JsonConvert.SerializeObject(new List<int>{0,0,0,0,0,0,0,0})) &&
                              (currentreport.PooTimes ==  JsonConvert.SerializeObject(new List<int>{0,0,0,0,0})) &&
                              (currentreport.Values ==  new string('0',Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max())));
            }

            return ischanged;
        }

        /// <summary>
        /// All three menus default to the student's DefaultMenu. The time arrays have fixed sizes:
        /// 7 food, 5 poo and 8 sleep. Values is all '0', with one character per ReportItemType
        /// index below the largest enum value.
        /// </summary>
        public static Report GetEmptyReport(Student student)
        {
            return new Report()
            {
                Date = DateTime.Today,
                FirstDishMenu = student.DefaultMenu,
                SecondDishMenu = student.DefaultMenu,
                DessertMenu = student.DefaultMenu,
                Values = new string('0', Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max()),
                FoodTimes = JsonConvert.SerializeObject(new List<int> { 0, 0, 0, 0, 0, 0, 0 }),
                PooTimes = JsonConvert.SerializeObject(new List<int> { 0, 0, 0, 0, 0 }),
                SleepTimes = JsonConvert.SerializeObject(new List<int> { 0, 0, 0, 0, 0, 0, 0, 0 }),
                Breakfast = "",
                FoodNote = "",
                Message = ""
            };
        }

        /// <summary>
        /// The report is always dated today, whatever CurrentDate is. SaveData writes it only while
        /// today is shown.
        /// </summary>
        public Report GetCurrentReport()
        {
            Report report = new Report();

            report.StudentID = MasterViewModel.Instance.CurrentStudent.ID;
            report.Date = DateTime.Today;
            report.FoodType = MasterViewModel.Instance.CurrentStudent.FoodType;
            report.EnterTime = EnterTime;
            report.ExitTime = ExitTime;
            // A course with no chosen menu falls back to the student's DefaultMenu.
            report.FirstDishMenu = Firstdish_Foodmenu != null ? Firstdish_Foodmenu.MenuType : MasterViewModel.Instance.CurrentStudent.DefaultMenu;
            report.SecondDishMenu = Seconddish_Foodmenu != null ? Seconddish_Foodmenu.MenuType : MasterViewModel.Instance.CurrentStudent.DefaultMenu;
            report.DessertMenu = Dessertdish_Foodmenu != null ? Dessertdish_Foodmenu.MenuType : MasterViewModel.Instance.CurrentStudent.DefaultMenu;

            report.Breakfast = Breakfast;
            report.FoodNote = FoodNote;
            report.Message = ReportMessage;

            report.FoodTimes = JsonConvert.SerializeObject(FoodTimes);
            report.PooTimes = JsonConvert.SerializeObject(PooTimes);
            report.SleepTimes = JsonConvert.SerializeObject(SleepTimes);

            // Each value becomes the character at that position in the digit alphabet, so 3
            // becomes '3' and 10 becomes 'A'. When ReportValues is null, every position stays '0'.
            var sb = new StringBuilder(new string('0', Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max()));
            if (ReportValues != null)
                for (int i = 0; i < Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max(); i++)
                {
                    sb[i] = ("0123456789ABCDEFGHIJK"[ReportValues[i].Value]);
                }

            report.Values = sb.ToString();

            return report;
        }

        private Report GetSavedReport()
        {
            return GetSavedReport(MasterViewModel.Instance.CurrentStudent.ID, CurrentDate);
        }

        /// <summary>
        /// Matches on the date part only, so any time of day in date finds that day's row. Returns
        /// null when there is none.
        /// </summary>
        public static Report GetSavedReport(int studentID, DateTime date)
        {
            var dat = date.Date;
            return DBManager.getDB().Database.Table<Report>().Where(i => i.StudentID == studentID && i.Date == dat).FirstOrDefault();
        }

        public static Report_Base GetSaved_BaseReport(int studentID, DateTime date)
        {
            var dat = date.Date;
            return DBManager.getDB().Database.Table<Report_Base>().Where(i => i.StudentID == studentID && i.Date == dat).FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds every bound field from the saved report for CurrentDate, then raises change
        /// notifications for all of them in one burst at the end. It relies on IsToday already
        /// matching CurrentDate.
        /// </summary>
        public void LoadData()
        {
            // The backing field is cleared without a notification. The burst at the end of the
            // method covers it.
            _reportvalues = null;
            ReportTime = "";
            ReportMessage = "";
            Foodmenu = null;
            FoodMenuSelectorIsVisible = false;
            // Slot 0 of PooValues is the "no value" entry; on past days it is shown blank. It is set
            // before ReportValues: a picker of PooValues drops its selection when the list changes.
            if (IsToday)
            {
                PooValues[0] = "<Sin Valor>";
            }
            else
            {
                PooValues[0] = "";
            }

            // When no row exists, today gets a blank report to edit. A past day keeps ReportValues
            // null, so IsEmpty is true and the report area is hidden.
            Report r = GetSavedReport();

            // No hay informe. Creamos uno en blanco para la escritora
            if (r == null && _currentdate == DateTime.Today)
            {
                r = GetEmptyReport(MasterViewModel.Instance.CurrentStudent);
            }

            if (r != null)
            {
                if (_currentdate != DateTime.Today)
                {
                    // Mostramos un mensaje con la hora a la que se envió el informe
                    if (r.Time > 0)
                    {
                        // Time holds minutes since midnight, so 570 is shown as "09:30".
                        ReportTime = "Informe enviado a las " + TimeSpan.FromMinutes(r.Time).ToString(@"hh\:mm");
                    }
                    else
                    {
                        ReportTime = "INFORME NO ENVIADO";
                    }
                }

                EnterTime = r.EnterTime;
                ExitTime = r.ExitTime;

                // Each JSON array falls back to a zero array of its usual size when the stored
                // text is missing or not valid JSON.
                try
                {
                    FoodTimes = JsonConvert.DeserializeObject<Int32[]>(r.FoodTimes);
                }
                catch (Exception)
                {
                    FoodTimes = new Int32[7];
                }
                try
                {
                    PooTimes = JsonConvert.DeserializeObject<Int32[]>(r.PooTimes);
                }
                catch (Exception)
                {
                    PooTimes = new Int32[5];
                }
                try
                {
                    SleepTimes = JsonConvert.DeserializeObject<Int32[]>(r.SleepTimes);
                }
                catch (Exception)
                {
                    SleepTimes = new Int32[8];
                }
                // Menus are looked up only when the report's food type is not Bottle. Every lookup
                // is for the current student's school and the shown date.
                if (r.FoodType != FoodTypeEnum.Bottle)
                {
                    Foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID== MasterViewModel.Instance.CurrentStudent.SchoolID && i.MenuType == MasterViewModel.Instance.CurrentStudent.DefaultMenu && i.Date == CurrentDate.Date).FirstOrDefault();
                    Firstdish_Foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID && i.MenuType == r.FirstDishMenu && i.Date == CurrentDate.Date).FirstOrDefault();
                    Seconddish_Foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID && i.MenuType == r.SecondDishMenu && i.Date == CurrentDate.Date).FirstOrDefault();
                    Dessertdish_Foodmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID && i.MenuType == r.DessertMenu && i.Date == CurrentDate.Date).FirstOrDefault();
                    if (IsToday)
                    {
                        // The menu selector is offered only for today, and only if the school has
                        // some menu type other than the student's default for this date.
                        FoodMenuSelectorIsVisible = (DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID == MasterViewModel.Instance.CurrentStudent.SchoolID && i.MenuType !=MasterViewModel.Instance.CurrentStudent.DefaultMenu && i.Date == CurrentDate.Date).Count() > 0);
                    }
                }
                Breakfast = String.IsNullOrEmpty(r.Breakfast) ? "" : r.Breakfast;
                FoodNote = r.FoodNote;
                ReportMessage = String.IsNullOrEmpty(r.Message) ? "" : r.Message;

                // These flags use the student's current FoodType, not the FoodType stored in the
                // report.
                FirstFood_Bottle = MasterViewModel.Instance.CurrentStudent.FoodType != default(FoodTypeEnum);
                FirstFood_Rating = !FirstFood_Bottle && IsToday;
                FirstFood_Text = !FirstFood_Bottle && !IsToday;

                MainFood_Bottle = MasterViewModel.Instance.CurrentStudent.FoodType == FoodTypeEnum.Bottle;
                MainFood_Rating = !MainFood_Bottle && IsToday;
                MainFood_Text = !MainFood_Bottle && !IsToday;
                ShowMilk = MasterViewModel.Instance.CurrentStudent.FoodType == FoodTypeEnum.SolidFood;

                // Breakfast is shown for students who are not bottle-fed, either for today or when
                // text was saved. For today with a menu loaded, it is shown only if that menu has
                // no breakfast of its own.
                ShowBreakFast = !MainFood_Bottle && (IsToday || Breakfast.Length > 0) &&
                                (IsToday && Foodmenu != null ? String.IsNullOrWhiteSpace(Foodmenu.Breakfast) : true);

                // A stored Values string shorter than the enum range is padded with 0. A character
                // outside the alphabet makes IndexOf return -1, which is reset to 0. For example,
                // "1A" gives values 1 and 10, and the rest are 0.
                int sz = r.Values.Length;
                List<NotifyInt> values = new List<NotifyInt>();
                for (int i = 0; i < Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max(); i++)
                {
                    int value = 0;
                    if (i < sz)
                    {
                        value = "0123456789ABCDEFGHIJK".IndexOf(r.Values[i]);
                    }
                    if (value < 0) value = 0;
                    values.Add(new NotifyInt(value));
                }
                ReportValues = values.ToArray();

                // Records whether the loaded report was already absent, so the IsAbsentReport
                // setter can send only on a new absence.
                IsAbsentReport_Flag = IsAbsentReport;
            }

            OnPropertyChanged("IsEmpty");
            OnPropertyChanged("IsReportVisible");
            OnPropertyChanged("IsAbsentReport");
            OnPropertyChanged("EnterTime");
            OnPropertyChanged("ExitTime");
            OnPropertyChanged("FoodMenuSelectorIsVisible");
            OnPropertyChanged("Foodmenu");
            OnPropertyChanged("Firstdish_Foodmenu");
            OnPropertyChanged("Seconddish_Foodmenu");
            OnPropertyChanged("Dessertdish_Foodmenu");
            OnPropertyChanged("Breakfast");
            OnPropertyChanged("FoodNote");
            OnPropertyChanged("Sleep");
            OnPropertyChanged("ReportMessage");
            OnPropertyChanged("FirstFood_Bottle");
            OnPropertyChanged("FirstFood_Rating");
            OnPropertyChanged("FirstFood_Text");
            OnPropertyChanged("MainFood_Bottle");
            OnPropertyChanged("MainFood_Rating");
            OnPropertyChanged("MainFood_Text");
            OnPropertyChanged("ShowMilk");
            OnPropertyChanged("ShowBreakFast");
            OnPropertyChanged("AllBottle");
            OnPropertyChanged("ReportTime");
            OnPropertyChanged("ReportValues");
            OnPropertyChanged("FoodTimes");
            OnPropertyChanged("PooTimes");
            OnPropertyChanged("SleepTimes");
            OnPropertyChanged("SleepTimes1");
            OnPropertyChanged("SleepTimes3");
            OnPropertyChanged("SleepRow2Visible");
            OnPropertyChanged("SleepRow3Visible");
            OnPropertyChanged("PooValue");
            OnPropertyChanged("PooValues");

            OnPropertyChanged("FoodNote_Enabled");
        }

        /// <summary>
        /// Written only by LoadData and read by the IsAbsentReport setter.
        /// </summary>
        public bool IsAbsentReport_Flag = false;

        /// <summary>
        /// Builds the report from the on-screen fields and saves it as unsent, subject to the
        /// checks in the overload below.
        /// </summary>
        public void SaveData()
        {
            SaveData(false, GetCurrentReport());
        }

        /// <summary>
        /// Only today's report is written, and only when it is being marked sent or differs from
        /// the stored copy. The old row is deleted and the new one inserted. Unless the report is
        /// being marked sent with its new send time, the stored Time is carried over so a send
        /// time is not lost.
        /// </summary>
        public void SaveData(bool sent, Report currentreport)
        {

            if (_currentdate == DateTime.Today && (sent || IsReportChanged(currentreport)))
            {

                // Guardamos en la base de datos
                Report sr = GetSavedReport();

                if (sr != null)
                {
                    DBManager.getDB().Database.Delete(sr);
                    if (!sent)
                    {
                        // For example, a report sent at minute 570 and then edited keeps Time 570
                        // while Sent becomes false.
                        currentreport.Time = sr.Time;
                    }
                }

                currentreport.Sent = sent;
                DBManager.getDB().Database.Insert(currentreport);
                // Recomputes every student's status columns from today's rows, so the student list
                // follows the save.
                UpdateStudentsStatus();

            }
        }

        /// <summary>
        /// Only a report dated today is stamped: Time gets the current minute and Sent becomes
        /// true. Update writes to the row matching the report's key, so the report must already be
        /// stored.
        /// </summary>
        public static void MarkAsSent(Report rep)
        {
            if (rep.Date == DateTime.Today)
            {
                rep.Time = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                rep.Sent = true;
                DBManager.getDB().Database.Update(rep);
                UpdateStudentsStatus();
            }
        }

        /// <summary>
        /// For each student, Status becomes 4 if today's row is sent, 2 if it is unsent and 1 if
        /// there is none. IsAbsent becomes 1 when Values starts with '1', meaning the absence slot
        /// is set. LastReportTime takes the stored Time, or 0 if there is no row. The same tick
        /// value fills all three placeholders.
        /// </summary>
        public static void UpdateStudentsStatus()
        {
            // Actualizamos el status de los alumnos. Solo para hoy
            DBManager.getDB().Database.Execute("UPDATE Students SET Status = COALESCE((SELECT CASE WHEN Sent = 1 THEN 4 ELSE 2 END FROM [Report2] WHERE StudentID = Students._id AND date = ?),1), IsAbsent = COALESCE((SELECT CASE WHEN [Values] LIKE '1%' THEN 1 ELSE 0 END FROM [Report2] WHERE StudentID = Students._id AND date = ? ),0), LastReportTime = COALESCE((SELECT Time FROM [Report2] WHERE StudentID = Students._id AND date = ? ),0) ", DateTime.Today.Ticks, DateTime.Today.Ticks, DateTime.Today.Ticks);
        }

        /// <summary>
        /// Jumps to the latest stored report before the shown date, skipping days that have no row.
        /// Nothing happens if there is none.
        /// </summary>
        public void NavigateToPreviousReport()
        {
            Report rep = DBManager.getDB().Database.Table<Report>().Where(i => i.StudentID == MasterViewModel.Instance.CurrentStudent.ID && i.Date < CurrentDate.Date).OrderByDescending(i => i.Date).FirstOrDefault();
            if (rep != null)
            {
                SaveData();
                CurrentDate = rep.Date;
            }
        }

        /// <summary>
        /// The order matters. Local edits are saved, SyncReports merges server changes into them,
        /// the merged report is reloaded and rebuilt, and only then is it uploaded. This way the
        /// upload carries changes from both sides.
        /// </summary>
        private async void SendReport()
        {
            if (IsBusy) return;

            if (IsAbsentReport)
            {
                if (! await UserDialogs.Instance.ConfirmAsync("¿Confirma la ausencia?\r\n\r\nEn caso afirmativo el resto del informe se enviará en blanco", null, "SI", "NO")) return;
            }

            Report currentreport = GetCurrentReport();
            // Asks before resending only when today's report is already marked sent and nothing
            // has changed since.
            if (IsReportSent() && IsReportChanged(currentreport) == false)
            {
                if (! await UserDialogs.Instance.ConfirmAsync("Este informe ya se ha enviado\r\n¿Desea volver a enviarlo?", null, "Aceptar", "Cancelar")) return;
            }

            // Busy is set only after the dialogs, so cancelling a confirmation leaves the command
            // enabled.
            IsBusy = true;
            SendReportCommand.ChangeCanExecute();

            try
            {
                // The loading dialog is disposed when the block ends. On an error it is hidden
                // first so the alert can be seen.
                using (var dlg = UserDialogs.Instance.Loading("Enviando", null, null, true, null))
                {
                    if (WebAPI.CheckConnection(true))
                    {
                        try
                        {
                            SaveData();
                            using (WebAPI api = new WebAPI())
                            {
                                // SyncReports returns true whenever it completes, and its failures
                                // arrive as exceptions handled by the catch below.
                                if (await SyncReports(api))
                                {
                                    // Reloads so the screen shows the merged report, then rebuilds
                                    // currentreport from that merged state for the upload.
                                    LoadData();
                                    currentreport = GetCurrentReport();
                                    // The second argument is the report row version to sync from,
                                    // computed the same way as in SyncReports.
                                    var res = await api.getAPI.SendReports(new Model.Report[] { currentreport }, GetReportsStatus(MasterViewModel.Instance.CurrentTeacher.SchoolID));
                                    // A non-null result counts as success. The report is then
                                    // saved as sent with the current minute, the returned reports
                                    // are merged, statuses are refreshed and the page is closed.
                                    if (res != null)
                                    {
                                        currentreport.Time = (int)DateTime.Now.TimeOfDay.TotalMinutes;
                                        SaveData(true, currentreport);
                                        UpdateReports(res, MasterViewModel.Instance.CurrentTeacher.SchoolID);
                                        UpdateStudentsStatus();

                                        await App.Navigation.PopAsync(false);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Busy is cleared here before the alert and again in finally. The
                            // second reset does nothing, because the IsBusy setter ignores an
                            // unchanged value.
                            IsBusy = false;
                            SendReportCommand.ChangeCanExecute();

                            dlg.Hide();

                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                        }
                    }
                } 
            }
            finally
            {
                IsBusy = false;
                SendReportCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Runs the same sync as SendReport without uploading. Local edits are saved first so
        /// UpdateReports can merge them with the server copy, and the screen is reloaded
        /// afterwards.
        /// </summary>
        public async void DownloadReport()
        {
            if (IsBusy) return;

            IsBusy = true;
            SendReportCommand.ChangeCanExecute();

            try
            {
                if (WebAPI.CheckConnection(true))
                {
                    using (WebAPI api = new WebAPI())
                    {
                        // Must come before SyncReports: UpdateReports reads the locally saved row
                        // to decide which fields were edited here.
                        SaveData();
                        if (await SyncReports(api))
                        {
                            UpdateStudentsStatus();
                            LoadData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                SendReportCommand.ChangeCanExecute();

                UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
            }
            finally
            {
                IsBusy = false;
                SendReportCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Asks the server for FoodMenu and Report changes since the local status and applies them
        /// in one transaction. Report rows are requested from the version that GetReportsStatus
        /// returns.
        /// </summary>
        public static async Task<bool> SyncReports(WebAPI api)
        {
            Teacher teacher = MasterViewModel.Instance.CurrentTeacher;

            DataModelManager dmm = new DataModelManager(teacher.SchoolID);

            dmm.AddTableType(typeof(FoodMenu));
            dmm.AddTableType(typeof(Report), GetReportsStatus(teacher.SchoolID));

            var status = dmm.getStatus();

            var res = await api.getAPI.GetReportsStatus(status);

            if (res != null && !res.isEmpty())
            {
                // Commit runs in finally, so rows written before an exception are committed
                // anyway, and the exception then reaches the caller.
                DBManager.getDB().Database.BeginTransaction();
                try
                {
                    LoginPage.InsertOrUpdate<FoodMenu>(res.FoodMenus);
                    UpdateReports(res.Reports, teacher.SchoolID);
                }
                finally
                {
                    DBManager.getDB().Database.Commit();
                }
            }

            // Returns true in every case that completes, including when the server had nothing
            // new.
            return true;

        }

        /// <summary>
        /// Retorna la versión de informes desde la que sincronizar, anterior a los informes pendientes de enviar
        /// </summary>
        public static string GetReportsStatus(int schoolID)
        {
            // The smallest row version among unsent reports dated before today, or an empty string
            // when there are none.
            string minReportRowversion = DBManager.getDB().Database.ExecuteScalar<string>("SELECT COALESCE(MIN(RowVersion),'') FROM Report2 WHERE SchoolID = ? AND Date < ? AND Sent = 0", schoolID, DateTime.Today.Ticks);

            // For example, with equal-length versions, if unsent past rows have "05" and "07" and
            // other rows have "03", "04" and "09", the minimum is "05" and the result is "04".
            // With no unsent past rows, the result is the largest version, or an empty string for
            // an empty table.
            if (String.IsNullOrWhiteSpace(minReportRowversion))
            {
                return DBManager.getDB().Database.ExecuteScalar<string>("SELECT COALESCE(MAX(RowVersion),'') FROM Report2 WHERE SchoolID = ?", schoolID);
            }
            else
            {
                return DBManager.getDB().Database.ExecuteScalar<string>("SELECT COALESCE(MAX(RowVersion),'') FROM Report2 WHERE SchoolID = ? AND RowVersion < ?", schoolID, minReportRowversion);
            }
        }

        /// <summary>
        /// Base copies are only read when merging today's reports, so rows for earlier days are
        /// dropped.
        /// </summary>
        public static void ClearOldReportBase()
        {
            DBManager.getDB().Database.Execute("DELETE FROM Report_Base WHERE date < ?", DateTime.Today.Ticks);
        }


        /// <summary>
        /// Each server report dated before today replaces the local row and is marked sent. For
        /// today, it also replaces a local row that is missing or already sent. An unsent local row
        /// for today is merged three ways against the base copy, with local edits winning over
        /// server values. The old local row and old base are then deleted and the results are
        /// inserted.
        /// </summary>
        public static void UpdateReports(List<Model.Report> reports, int schoolid)
        {
            foreach (var rep in reports)
            {
                var date = rep.Date.Date;
                Report saved_report = GetSavedReport(rep.StudentID, date);

                // 1. Recuperamos el informe guardado en la tabla "base" (asociada al último informe pedido al servidor)
                Report_Base saved_report_base = null;
                Report_Base rep_base = null;
                if (date < DateTime.Today)
                {
                    rep.Sent = true;
                }
                else
                {
                    saved_report_base = GetSaved_BaseReport(rep.StudentID, date);
                    // rep_base is built here, before the merge below changes rep, and is inserted
                    // afterwards as the base for the next merge.
                    rep_base = rep.CloneJson<Report, Report_Base>();
                    if (saved_report == null || saved_report.Sent)
                    {
                        rep.Sent = true;
                    }
                    else
                    {

                        // Si es el primer informe del día que me llega del server, el informe base es un informe vacío
                        if (saved_report_base == null)
                        {
                            // This is the first server report of the day for this student, so the
                            // base is an empty report. Every non-empty local field then counts as
                            // a local edit.
                            saved_report_base = GetEmptyReport(DBManager.getDB().Database.Table<Student>().Where(x => x.ID == rep.StudentID).FirstOrDefault()).CloneJson<Report, Report_Base>();
                        }

                        // Comparamos los ítems unito a unito. Para los que sean diferentes, respetamos el informe de la escritora

                        if (saved_report_base.EnterTime != saved_report.EnterTime)
                        {
                            // A field whose local value differs from the base was edited locally,
                            // so it overrides the server value. The same rule applies to the exit
                            // time and the three menus below.
                            rep.EnterTime = saved_report.EnterTime;
                        }
                        if (saved_report_base.ExitTime != saved_report.ExitTime)
                        {
                            rep.ExitTime = saved_report.ExitTime;
                        }
                        if (saved_report_base.FirstDishMenu != saved_report.FirstDishMenu)
                        {
                            rep.FirstDishMenu = saved_report.FirstDishMenu;
                        }
                        if (saved_report_base.SecondDishMenu != saved_report.SecondDishMenu)
                        {
                            rep.SecondDishMenu = saved_report.SecondDishMenu;
                        }
                        if (saved_report_base.DessertMenu != saved_report.DessertMenu)
                        {
                            rep.DessertMenu = saved_report.DessertMenu;
                        }

                        var rep_values = rep.Values.ToCharArray();

                        // Walks item indexes from Absent up to below the largest enum value. Pee
                        // and Deposition6 merge as counts. Deposition1 through ResultFecal are
                        // skipped here because they are rebuilt from the merged poo times below.
                        // The remaining items take the local value when it differs from the base.
                        for (ReportItemType rit = ReportItemType.Absent; (int)rit < Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max(); rit++)
                        {
                            if (rit == ReportItemType.Pee || rit == ReportItemType.Deposition6)
                            {
                                // Estos valores se informan sumando lo recibido a lo del informe original
                                int local_change = int.Parse(saved_report.Values[(int)rit].ToString()) - int.Parse(saved_report_base.Values[(int)rit].ToString());
                                // The server value plus the local change, clamped to 0..4. For
                                // example, base 1, local 3 and server 2 give 2 + 2 = 4. Base 3,
                                // local 1 and server 1 give -1, which becomes 0.
                                int new_val = int.Parse(rep_values[(int)rit].ToString()) + local_change;
                                if (new_val < 0)
                                {
                                    new_val = 0;
                                }
                                else
                                    if (new_val > 4)
                                {
                                    new_val = 4;
                                }
                                rep_values[(int)rit] = new_val.ToString()[0];
                            }
                            else if (!(rit >= ReportItemType.Deposition1 && rit <= ReportItemType.ResultFecal))
                            {
                                // El resto de valores se informan cambiando el valor del informe en curso si el valor en el informe base y el de la escritora es diferente
                                if (saved_report_base.Values[(int)rit] != saved_report.Values[(int)rit])
                                {
                                    rep_values[(int)rit] = saved_report.Values[(int)rit];
                                }
                            }
                        }

                        // Para la comida, el resultado final debe ser, borrar las tomas que se quitaron en el informe guardado, e introducir las nuevas.
                        if (rep.FoodType == FoodTypeEnum.MorningBottleFood || rep.FoodType == FoodTypeEnum.Bottle)
                        {
                            // Food times are merged only for bottle-type reports, with 2 slots for
                            // MorningBottleFood and 7 for Bottle. Each time is paired with its
                            // value, starting at the Breaktfast index.
                            int num_foodtimes = rep.FoodType == FoodTypeEnum.MorningBottleFood ? 2 : 7;

                            var base_foodtimes = TimesArrayAndValuesToTuple(DeserializeTimes(saved_report_base.FoodTimes, num_foodtimes), saved_report_base.Values, (int)ReportItemType.Breaktfast);
                            var saved_foodtimes = TimesArrayAndValuesToTuple(DeserializeTimes(saved_report.FoodTimes, num_foodtimes), saved_report.Values, (int)ReportItemType.Breaktfast);
                            var rep_foodtimes = TimesArrayAndValuesToTuple(DeserializeTimes(rep.FoodTimes, num_foodtimes), rep.Values, (int)ReportItemType.Breaktfast);

                            var res_foodtimes = MergeTimes(base_foodtimes, saved_foodtimes, rep_foodtimes);
                            // Writes the merged times back and overwrites the matching value
                            // characters in rep_values.
                            rep.FoodTimes = JsonConvert.SerializeObject(TupleToTimesArrayAndValuesUpdate(res_foodtimes, num_foodtimes, num_foodtimes, ref rep_values, (int)ReportItemType.Breaktfast));
                        }

                        // Informes de caca o pipi. El resultado final debe ser, borrar las tomas que se quitaron en el informe guardado, e introducir las nuevas.
                        var base_poos_times = TimesArrayAndValuesToTuple(DeserializeTimes(saved_report_base.PooTimes, 4), saved_report_base.Values, (int)ReportItemType.Deposition1);
                        // Poo times are read as 4 slots but written back as 5. The merged
                        // ResultFecal count decides how many merged entries are kept.
                        var saved_poos_times = TimesArrayAndValuesToTuple(DeserializeTimes(saved_report.PooTimes, 4), saved_report.Values, (int)ReportItemType.Deposition1);
                        var rep_poos_times = TimesArrayAndValuesToTuple(DeserializeTimes(rep.PooTimes, 4), rep.Values, (int)ReportItemType.Deposition1);

                        var res_poos_times = MergeTimes(base_poos_times, saved_poos_times, rep_poos_times);
                        // For example, with 3 merged entries and ResultFecal '2', slots 0 and 1
                        // are filled, while slots 2 to 4 get time 0 and value '0'.
                        rep.PooTimes = JsonConvert.SerializeObject(TupleToTimesArrayAndValuesUpdate(res_poos_times, 5, int.Parse(rep_values[(int)ReportItemType.ResultFecal].ToString()), ref rep_values, (int)ReportItemType.Deposition1));

                        // rep.Values is replaced only after every item and time merge has written
                        // into rep_values.
                        rep.Values = new string(rep_values);

                        if (saved_report_base.Message != saved_report.Message)
                        {
                            rep.Message = saved_report.Message;
                        }
                        if (saved_report_base.Breakfast != saved_report.Breakfast)
                        {
                            rep.Breakfast = saved_report.Breakfast;
                        }
                        if (saved_report_base.FoodNote != saved_report.FoodNote)
                        {
                            rep.FoodNote = saved_report.FoodNote;
                        }


                        // Sleep times are merged as pairs taken from the first 6 slots, and at
                        // most 3 pairs are written back. The written array has 6 entries.
                        var base_sleep_times = TimesArrayToTuple(DeserializeTimes(saved_report_base.SleepTimes, 6));
                        var saved_sleep_times = TimesArrayToTuple(DeserializeTimes(saved_report.SleepTimes, 6));
                        var rep_sleep_times = TimesArrayToTuple(DeserializeTimes(rep.SleepTimes, 6));

                        var res_sleep_times = MergeTimes(base_sleep_times, saved_sleep_times, rep_sleep_times);
                        rep.SleepTimes = JsonConvert.SerializeObject(TuplesToTimesArray(res_sleep_times, 3));
                        // The merged report stays unsent because it holds local edits that have
                        // not been uploaded yet.
                        rep.Sent = false;
                    }

                }
                // Delete saved report
                if (saved_report != null)
                {
                    DBManager.getDB().Database.Delete(saved_report);
                }
                // Delete saved report_base
                if (saved_report_base != null && saved_report_base.ID > 0)
                {
                    DBManager.getDB().Database.Delete(saved_report_base);
                }

                // The caller's school is stamped on the row so later queries filtered by SchoolID
                // find it.
                rep.SchoolID = schoolid;
                DBManager.getDB().Database.Insert(rep);

                if (rep_base != null)
                {
                    rep_base.SchoolID = schoolid;
                    DBManager.getDB().Database.Insert(rep_base);
                }

            }
        }

        /// <summary>
        /// Works as a set-based three-way merge that changes rep_times in place. Tuples compare by
        /// value, so an entry matches only if both time and value are equal. For example, base
        /// {(540,1)}, saved {(540,1),(600,2)} and rep {(540,1),(700,1)} give to_add {(600,2)}, and
        /// the result is (540,1),(600,2),(700,1).
        /// </summary>
        private static List<Tuple<int, int>> MergeTimes(List<Tuple<int, int>> base_times, List<Tuple<int, int>> saved_times, List<Tuple<int, int>> rep_times)
        {
            // Si en saved_times falta un elemento que existe en base_times, hay que borrarlo también del servidor. 
            // Si hay un elemento de saved_times que no existe en base_times, hay que añadirlo al servidor.

            List<Tuple<int, int>> to_remove = new List<Tuple<int, int>>();
            List<Tuple<int, int>> to_add = new List<Tuple<int, int>>();

            foreach (var x in base_times)
            {
                if (!saved_times.Contains(x)) to_remove.Add(x);
            }
            foreach (var x in saved_times)
            {
                if (!base_times.Contains(x)) to_add.Add(x);
            }

            foreach (var x in to_remove)
            {
                if (rep_times.Contains(x)) rep_times.Remove(x);
            }

            foreach (var x in to_add)
            {
                if (!rep_times.Contains(x)) rep_times.Add(x);
            }

            // The result is sorted by time so slot order follows time of day.
            return rep_times.OrderBy(x => x.Item1).ToList();
        }

        /// <summary>
        /// Copies the first num_values numbers. A null string, invalid JSON or a shorter array
        /// makes the code throw, the exception is caught, and the result is all zeros. Extra
        /// entries are dropped.
        /// </summary>
        private static int[] DeserializeTimes(String times, int num_values)
        {
            int[] result = new int[num_values];
            try
            {
                int[] parsed = JsonConvert.DeserializeObject<Int32[]>(times);
                for (int i = 0; i < num_values; i++)
                {
                    result[i] = parsed[i];
                }
                return result;
            }
            catch (Exception)
            {
                return new int[num_values];
            }
        }

        /// <summary>
        /// Reads consecutive pairs and drops pairs that are both 0, so empty rows take no part in a
        /// merge. For example, [600,660,0,0,700,720] gives (600,660) and (700,720).
        /// </summary>
        private static List<Tuple<int, int>> TimesArrayToTuple(int[] times)
        {
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();

            for (int i = 0; i < times.Length; i = i + 2)
            {
                if (times[i] != 0 || times[i + 1] != 0)
                {
                    result.Add(new Tuple<int, int>(times[i], times[i + 1]));
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs beyond num_tuples are dropped, and positions after the last pair stay zero.
        /// </summary>
        private static int[] TuplesToTimesArray(List<Tuple<int, int>> times, int num_tuples)
        {
            int[] arraytimes = new int[num_tuples * 2];
            int size = Math.Min(times.Count, num_tuples);
            for (int i = 0; i < size; i++)
            {
                arraytimes[i * 2] = times[i].Item1;
                arraytimes[i * 2 + 1] = times[i].Item2;
            }
            return arraytimes;
        }

        /// <summary>
        /// Builds one entry per slot from the slot's time and the value decoded from values at
        /// value_base_index + i. A slot is kept when either its time or its value character is
        /// non-zero. For example, times [540,0,0] with value characters "210" give (540,2) and
        /// (0,1).
        /// </summary>
        private static List<Tuple<int, int>> TimesArrayAndValuesToTuple(int[] times, String values, int value_base_index)
        {
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();

            for (int i = 0; i < times.Length; i = i + 1)
            {
                if (times[i] != 0)
                {
                    result.Add(new Tuple<int, int>(times[i], "0123456789ABCDEFGHIJK".IndexOf(values[value_base_index + i])));
                }
                else
                {
                    if (values[value_base_index + i] != '0')
                    {
                        result.Add(new Tuple<int, int>(times[i], "0123456789ABCDEFGHIJK".IndexOf(values[value_base_index + i])));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inverse of TimesArrayAndValuesToTuple. It writes array_size times and also overwrites
        /// array_size value characters in values. Slots past the first min(count, num_tuples)
        /// become time 0 and '0'. Each value must be in 0..20 to index the digit alphabet.
        /// </summary>
        private static int[] TupleToTimesArrayAndValuesUpdate(List<Tuple<int, int>> times, int array_size, int num_tuples, ref char[] values, int value_base_index)
        {
            int[] arraytimes = new int[array_size];
            // For example, poo merging passes array_size 5 with num_tuples equal to ResultFecal.
            // With 4 merged tuples and a count of 3, size is 3.
            int size = Math.Min(Math.Min(times.Count, num_tuples), array_size);

            int slot_time, slot_value;
            for (int i = 0; i < array_size; i++)
            {
                if (i < size)
                {
                    slot_time = times[i].Item1;
                    slot_value = times[i].Item2;
                }
                else
                {
                    slot_time = 0;
                    slot_value = 0;
                }

                arraytimes[i] = slot_time;
                values[value_base_index + i] = "0123456789ABCDEFGHIJK"[slot_value];
            }

            return arraytimes;
        }

        /// <summary>
        /// Created on first read and reused for every later read.
        /// </summary>
        public ICommand RemoveSleepCommand
        {
            get
            {
                return removeSleepCommand ?? (removeSleepCommand = new Command<int>(RemoveSleep));
            }
        }

        /// <summary>
        /// Removes sleep row `row` (0 to 2) by shifting later pairs down one row and clearing the
        /// last pair. For example, removing row 0 from [600,660,700,720,800,830] gives
        /// [700,720,800,830,0,0].
        /// </summary>
        void RemoveSleep(int row)
        {
            if (SleepTimes != null)
            {
                for (int i = row; i < 2; i++)
                {
                    SleepTimes[2 * i] = SleepTimes[2 * (i + 1)];
                    SleepTimes[2 * i + 1] = SleepTimes[2 * (i + 1) + 1];
                }
                SleepTimes[4] = 0;
                SleepTimes[5] = 0;
                OnPropertyChanged("SleepTimes");
                OnPropertyChanged("SleepTimes1");
                OnPropertyChanged("SleepTimes3");
            }
        }

        private ICommand removeSleepCommand;


        bool isBusy;

        /// <summary>
        /// The setter ignores an unchanged value, so repeated resets raise no extra notifications.
        /// </summary>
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
