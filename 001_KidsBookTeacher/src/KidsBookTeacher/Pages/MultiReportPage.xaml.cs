/*
 * Lets a teacher fill in one daily report and apply it to every student selected in GroupViewModel
 * at once. The page is its own binding context. OnAppearing resets all input properties to blanks
 * and zeros each time the page is shown, and the bound controls and the two cached commands then
 * edit them. OnSaveClicked encodes the item values as a string of single characters and, inside
 * one database transaction, either merges them into each student's saved report for now or inserts
 * a new report. Merging only adds: blank texts, zero times and '0' items never overwrite saved
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dortatro.Utils;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiReportPage : ContentPage
    {
        /// <summary>
        /// Backing store with one NotifyInt per report item, indexed by casting a ReportItemType to
        /// int; it stays null until the first OnAppearing.
        /// </summary>
        private NotifyInt[] _reportvalues;

        public NotifyInt[] ReportValues
        {
            get { return _reportvalues; }
            set
            {
                _reportvalues = value;
                OnPropertyChanged("ReportValues");
            }
        }

        public bool AdvancedOrPremiumEdition => App.AdvancedOrPremiumEdition;
        public string ReportMessage { get; set; }
        public string Breakfast { get; set; }
        public string FoodNote { get; set; }
        public int EnterTime { get; set; }
        public int ExitTime { get; set; }
        public int[] SleepTimes { get; protected set; }
        public bool RegisterSleepHours { get; protected set; }

        public bool IsAbsentReport
        {
            get
            {
                // The null and length checks let bindings that are read before OnAppearing get
                // false instead of failing.
                return (ReportValues != null && ReportValues.Length > 0 && ReportValues[(int) ReportItemType.Absent].Value == 1);
            }
            set
            {
                ReportValues[(int)ReportItemType.Absent].Value = (value ? 1 : 0);
                OnPropertyChanged("IsAbsentReport");
            }
        }

        #region SLEEP
        public int SleepTimes1
        {
            get
            {
                // Index 1 is the second entry of the first pair in the layout RemoveSleep uses;
                // before the array exists this reads 0.
                return SleepTimes == null ? 0 : SleepTimes[1];
            }
            set
            {
                // Before OnAppearing creates the array, the assignment is dropped without notice;
                // SleepRow2Visible is raised too because it is derived from this value.
                if (SleepTimes != null)
                {
                    SleepTimes[1] = value;
                    OnPropertyChanged("SleepTimes1");
                    OnPropertyChanged("SleepRow2Visible");
                }
            }
        }

        /// <summary>
        /// The second sleep row shows only once the first row's second entry is positive.
        /// </summary>
        public bool SleepRow2Visible => SleepTimes1 > 0;
        #endregion

        #region COMMANDS

        public MultiReportPage()
        {
            InitializeComponent();
            // Computed once per page instance, unlike the inputs that OnAppearing resets on every
            // showing.
            RegisterSleepHours = !(MasterViewModel.Instance.CurrentSchool.Settings).HasFlag(SettingsEnum.RegisterOnlyDuration);
            // Bindings and commands in the XAML resolve against this page's own properties.
            BindingContext = this;
            inputBox.TextChanged += (sender, args) =>
            {
                var value = inputBox.Text;
                const int MAXLEN = AppData.MAX_REPORT_MESSAGE_LENGHT;

                if (value != null && value.Length > MAXLEN)
                {
                    // Drops the last character wherever the cursor is; assigning Text raises
                    // TextChanged again, so an overlong paste is trimmed one character per pass
                    // until it fits MAXLEN.
                    value = value.Remove(value.Length - 1); // Remove Last Character
                    inputBox.Text = value; // Set the Old value
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var valuesList = new List<NotifyInt>();
            // The slot count equals the largest enum value, covering indexes 0 to max-1; a maximum
            // of 20 gives 20 slots.
            var maxEnumValue = Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max();
            for (var i = 0; i < maxEnumValue; i++)
                valuesList.Add(new NotifyInt(0));
            ReportValues = valuesList.ToArray();
            ReportMessage = "";
            Breakfast = "";
            FoodNote = "";
            EnterTime = 0;
            ExitTime = 0;
        
            // Eight ints, which RemoveSleep treats as pairs at 0-1, 2-3 and 4-5.
            SleepTimes = new int[8];
            // These properties have plain setters that raise nothing, so the reset must be
            // announced here for the bound controls to clear.
            OnPropertyChanged("ReportMessage");
            OnPropertyChanged("Breakfast");
            OnPropertyChanged("FoodNote");
            OnPropertyChanged("EnterTime");
            OnPropertyChanged("ExitTime");
            OnPropertyChanged("SleepTimes");
            OnPropertyChanged("SleepTimes1");
            OnPropertyChanged("SleepRow2Visible");
            OnPropertyChanged("IsAbsentReport");
            OnPropertyChanged("FoodNote_Enabled");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                inputBox.CursorPosition = 0;
                inputBox.SelectionLength = 0;
                BreakEntry.CursorPosition = 0;
                BreakEntry.SelectionLength = 0;
                FoodNoteEntry.CursorPosition = 0;
                FoodNoteEntry.SelectionLength = 0;
            }
            // Any departure from the page, after a save or by going back, ends multi-select mode.
            GroupViewModel.Instance.IsMultiSelect = false;
        }

        private void OnSaveClicked(object sender, EventArgs e)
        {
            // Starts with one '0' per slot, so if ReportValues is null every item is saved as
            // unset.
            var valueString = new System.Text.StringBuilder(new string('0', Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max()));

            if (ReportValues != null)
            {
                var maxReportType = Enum.GetValues(typeof(ReportItemType)).Cast<int>().Max();
                // Each slot contributes only the first character of its value's text; a value of 3
                // becomes '3'.
                for (var i = 0; i < maxReportType; i++)
                    valueString[i] = ReportValues[i].Value.ToString()[0];
            }

            var newValueString = valueString.ToString();

            // A single transaction wraps the whole batch of students.
            DBManager.getDB().Database.BeginTransaction();

            try
            {
                foreach (var student in GroupViewModel.Instance.SelectedStudents)
                {
                    var savedReport = ReportViewModel.GetSavedReport(student.ID, DateTime.Now);
                    // Merging happens only when the saved Values string reaches past the NoWipes
                    // index; a missing report, or one with null or shorter Values, falls to the
                    // else branch, which inserts a new report.
                    if (savedReport != null && savedReport.Values != null && savedReport.Values.Length > (int) ReportItemType.NoWipes)
                    {
                        var valueArray = savedReport.Values.ToCharArray();
                        
                        // For a student already saved as absent, only the message and the
                        // NoWipes..Potty items below are merged.
                        if (savedReport.Values[(int) ReportItemType.Absent] != '1')
                        {
                            for (var i = ReportItemType.Absent; i <= ReportItemType.Litter; i++)
                            {
                                // A '0' means the teacher left the item unset; it never clears a
                                // saved value.
                                if (newValueString[(int) i] <= '0')
                                    continue;

                                // Absent and every item from Outdoor on are always copied;
                                // Milk1..Milk2 are copied only for SolidFood students, and
                                // Diaper1..Sleep only for students who are not Bottle.
                                if (i == ReportItemType.Absent ||
                                    (i >= ReportItemType.Milk1 && i <= ReportItemType.Milk2 &&
                                        student.FoodType == FoodTypeEnum.SolidFood) ||
                                    (i >= ReportItemType.Diaper1 && i <= ReportItemType.Sleep &&
                                        student.FoodType != FoodTypeEnum.Bottle) ||
                                    i >= ReportItemType.Outdoor)
                                {
                                    valueArray[(int) i] = newValueString[(int) i];
                                }
                            }

                           
                            int[] sleepTimes;
                            try
                            {
                                // Saved sleep JSON that fails to parse is replaced by eight zeros.
                                sleepTimes = JsonConvert.DeserializeObject<int[]>(savedReport.SleepTimes);
                            }
                            catch (Exception)
                            {
                                sleepTimes = new int[8];
                            }

                            // Only positive page entries overwrite saved ones: saved
                            // [600,660,0,0,...] and page [0,0,720,750,...] give
                            // [600,660,720,750,...].
                            for (var i = 0; i < SleepTimes.GetLength(0); i++)
                            {
                                if (SleepTimes[i] > 0)
                                    sleepTimes[i] = SleepTimes[i];
                            }
                            savedReport.SleepTimes = JsonConvert.SerializeObject(sleepTimes);

                            // Texts and times follow the same rule: a blank text or a zero time
                            // keeps the saved value.
                            if (!string.IsNullOrWhiteSpace(Breakfast))
                                savedReport.Breakfast = Breakfast;

                            if (!string.IsNullOrWhiteSpace(FoodNote))
                                savedReport.FoodNote = FoodNote;
                            
                            if (EnterTime > 0)
                                savedReport.EnterTime = EnterTime;
                            
                            if (ExitTime > 0)
                                savedReport.ExitTime = ExitTime;

                        }

                        if (!string.IsNullOrWhiteSpace(ReportMessage))
                            savedReport.Message = ReportMessage;

                        // These items merge even for absent students and regardless of food type.
                        for (var i = ReportItemType.NoWipes; i <= ReportItemType.Potty; i++)
                        {
                            if (newValueString[(int)i] > '0')
                                valueArray[(int)i] = newValueString[(int)i];
                        }

                        savedReport.Values = new string(valueArray);
                        // Clearing Sent marks the changed report as not yet sent.
                        savedReport.Sent = false;
                        DBManager.getDB().Database.Update(savedReport);

                    }
                    else
                    {
                        var newReport = ReportViewModel.GetEmptyReport(student);
                        newReport.Sent = false;

                        var values = newValueString;
                        // Bottle students get Milk1 through Sleep forced to '0', other
                        // non-solid-food students Milk1 through Milk2; SolidFood students keep
                        // every item as entered.
                        if (student.FoodType != FoodTypeEnum.SolidFood)
                        {
                            var newArray = newValueString.ToArray();
                            var lastIndexToClear = (int) (student.FoodType == FoodTypeEnum.Bottle              
                                ? ReportItemType.Sleep
                                : ReportItemType.Milk2);
                            for(var i = (int) ReportItemType.Milk1; i <= lastIndexToClear; i++) 
                                newArray[i] = '0';
                            values = new string(newArray);
                        }
                        newReport.Values = values;
                        
                        newReport.StudentID = student.ID;
                        newReport.FoodType = student.FoodType;
                        // A new report takes all eight page sleep entries, zeros included, because
                        // there is nothing saved to preserve.
                        newReport.SleepTimes = JsonConvert.SerializeObject(SleepTimes);

                        if (!string.IsNullOrWhiteSpace(ReportMessage))
                            newReport.Message = ReportMessage;

                        if (!string.IsNullOrWhiteSpace(Breakfast))
                            newReport.Breakfast = Breakfast;

                        if (!string.IsNullOrWhiteSpace(FoodNote))
                            newReport.FoodNote = FoodNote;

                        if (EnterTime > 0)
                            newReport.EnterTime = EnterTime;

                        if (ExitTime > 0)
                            newReport.ExitTime = ExitTime;

                        DBManager.getDB().Database.Insert(newReport);
                    }
                }
            }
            finally
            {
                // Because this runs in finally, the status refresh and the commit also happen when
                // a student throws, so rows written earlier stay committed while the exception
                // continues and PopAsync is skipped.
                ReportViewModel.UpdateStudentsStatus();
                DBManager.getDB().Database.Commit();
            }
            // Not awaited; returns to the previous page without animation.
            Navigation.PopAsync(false);
            
        }
        
        /// <summary>
        /// Deletes the pair at row 0..2 by shifting later pairs up and zeroing pair 4-5; row 0 with
        /// [a,b,c,d,e,f,...] gives [c,d,e,f,0,0,...], row 2 only clears, and indexes 6-7 are
        /// untouched.
        /// </summary>
        private void RemoveSleep(int row)
        {
            if (SleepTimes != null)
            {
                for (var i = row; i < 2; i++)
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

        /// <summary>
        /// Created on first read and cached in removeSleepCommand; its parameter is the row to
        /// remove.
        /// </summary>
        public ICommand RemoveSleepCommand => removeSleepCommand ?? (removeSleepCommand = new Command<int>(RemoveSleep));

        /// <summary>
        /// Cases 0 and 1 stamp the current time as minutes since midnight (08:30 gives 510); cases
        /// 2 and 3 reset to 0, which saving treats as not entered; any other value only re-raises
        /// the notifications.
        /// </summary>
        private void TimesClicked(int i)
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
        }

        private ICommand removeSleepCommand;
        private ICommand timesClickedCommand;
        /// <summary>
        /// Cached the same way as RemoveSleepCommand; its parameter selects the case in
        /// TimesClicked.
        /// </summary>
        public ICommand TimesClickedCommand => timesClickedCommand ?? (timesClickedCommand = new Command<int>(TimesClicked));

        #endregion
    }
}
