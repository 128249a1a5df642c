/*
 * Lets a teacher enter, meal by meal, how much each present student ate today, with one tab per
 * meal. LoadData builds five parallel lists with one item per student in name order and fills them
 * from today's saved report. The tab commands set one value on every student in a list at once. On
 * save, SaveData writes the values back into single-character slots 2–7 of each report's Values
 * string. It then refreshes the dependent view models and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportWizardPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Filled by LoadData in the same student order as the other four lists, so index i refers
        /// to the same student in every list; SaveData relies on this.
        /// </summary>
        public NotifyList<ReportWizardItem> Breakfasts { get; set; }
        public NotifyList<ReportWizardItem> FirstDishes { get; set; }
        public NotifyList<ReportWizardItem> SecondDishes { get; set; }
        public NotifyList<ReportWizardItem> Desserts { get; set; }
        public NotifyList<ReportWizardItem> Snacks { get; set; }

        /// <summary>
        /// Each command takes a numeric string from the view and applies it to every item in its
        /// list, e.g. a parameter of "2" sets Value to 2 for all breakfasts; non-numeric text makes
        /// int.Parse throw.
        /// </summary>
        public ICommand BreakfastLiquidClickedCommand { get; protected set; }
        public ICommand BreakfastSolidClickedCommand { get; protected set; }

        public ICommand FirstDishClickedCommand { get; protected set; }
        public ICommand SecondDishClickedCommand { get; protected set; }
        public ICommand DessertClickedCommand { get; protected set; }
        public ICommand SnackClickedCommand { get; protected set; }
        /// <summary>
        /// Five layout bounds whose x steps by 0.2 from 0.2 to 1.0, with y fixed at 0.5 and
        /// autosized width and height.
        /// </summary>
        public Rectangle[] Rating_Inc { get; set; }

        public ReportWizardPage()
        {
            InitializeComponent();

            // On Android the tab bar sits at the bottom and tab changes do not animate.
            On<Android>()
                .SetToolbarPlacement(ToolbarPlacement.Bottom)
                .DisableSmoothScroll();

            Breakfasts = new NotifyList<ReportWizardItem>();
            FirstDishes = new NotifyList<ReportWizardItem>();
            SecondDishes = new NotifyList<ReportWizardItem>();
            Desserts = new NotifyList<ReportWizardItem>();
            Snacks = new NotifyList<ReportWizardItem>();
            
            BreakfastLiquidClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < Breakfasts.Count; i++)
                {
                    Breakfasts[i].Value = int.Parse(value);
                }
            });
            // Solid breakfast goes to Value2, while the liquid command above writes Value on the
            // same items.
            BreakfastSolidClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < Breakfasts.Count; i++)
                {
                    Breakfasts[i].Value2 = int.Parse(value);
                }
            });
            FirstDishClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < FirstDishes.Count; i++)
                {
                    FirstDishes[i].Value = int.Parse(value);
                }
            });
            SecondDishClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < SecondDishes.Count; i++)
                {
                    SecondDishes[i].Value = int.Parse(value);
                }
            });
            DessertClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < Desserts.Count; i++)
                {
                    Desserts[i].Value = int.Parse(value);
                }
            });
            SnackClickedCommand = new Command<string>((value) =>
            {
                for (int i = 0; i < Snacks.Count; i++)
                {
                    Snacks[i].Value = int.Parse(value);
                }
            });
            Rating_Inc = new Rectangle[] { new Rectangle(0.2f, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                new Rectangle(0.4f, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                new Rectangle(0.6f, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                new Rectangle(0.8f, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                new Rectangle(1.0, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize) };
            
            // XAML bindings resolve against this page's own properties, which is why LoadData
            // raises OnPropertyChanged on itself.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Editions other than advanced or premium lose the first tab. The count check stops a
            // second removal when the page appears again.
            if (Children.Count == 5 && !App.AdvancedOrPremiumEdition)
            {
                Children.Remove(Children[0]);
            }

            // Always reopens on the first remaining tab.
            CurrentPage = Children[0];
        }

        async void OnSaveClicked(object sender, EventArgs e)
        {
            // Saving must finish before the status update and reloads, which read the stored
            // reports.
            SaveData();
            ReportViewModel.UpdateStudentsStatus();
            MasterViewModel.Instance.LoadData();
            GroupViewModel.Instance.LoadData(false, true);
            // Yielding once gives pending UI work a turn before the page is popped without
            // animation.
            await Task.Yield();
            await Navigation.PopAsync(false);
        }

        public void LoadData()
        {
            // Absent students and those with the Bottle food type get no rows at all.
            var students = GroupViewModel.Instance.getStudentsInGroup().Where(x => !(x.IsAbsent) && x.FoodType != FoodTypeEnum.Bottle).OrderBy(x => x.Name);

            Breakfasts.Clear();
            FirstDishes.Clear();
            SecondDishes.Clear();
            Desserts.Clear();
            Snacks.Clear();
            foreach (var st in students)
            {
                // Only students with the Food type can enter a liquid breakfast; for others the
                // slot stays disabled and is left untouched on save.
                bool breakfastEnabled = st.FoodType == FoodTypeEnum.Food;
                int breakfastLiquid = 0, breakfastSolid = 0;
                int firstDish = 0,
                        secondDish = 0,
                        dessert = 0,
                        snack = 0;

                var report = ReportViewModel.GetSavedReport(st.ID, DateTime.Today);
                // A saved report is used only if its Values string has at least 8 characters, so
                // indexes 2–7 exist. Otherwise every count stays 0.
                if (report != null && report.Values != null && report.Values.Length > 7)
                {
                    if (st.FoodType == FoodTypeEnum.Food)
                    {
                        // Each slot is one character parsed as an integer, so '3' gives 3, while a
                        // non-digit character falls back to 0.
                        if (!int.TryParse(report.Values[2].ToString(), out breakfastLiquid)) breakfastLiquid = 0;
                    }

                    if (!int.TryParse(report.Values[3].ToString(), out breakfastSolid)) breakfastSolid = 0;
                    if (!int.TryParse(report.Values[4].ToString(), out firstDish)) firstDish = 0;
                    if (!int.TryParse(report.Values[5].ToString(), out secondDish)) secondDish = 0;
                    if (!int.TryParse(report.Values[6].ToString(), out dessert)) dessert = 0;
                    if (!int.TryParse(report.Values[7].ToString(), out snack)) snack = 0;
                }

                Breakfasts.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = breakfastLiquid, Value2 = breakfastSolid, ValueEnabled = breakfastEnabled });
                FirstDishes.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = firstDish });
                SecondDishes.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = secondDish });
                Desserts.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = dessert });
                Snacks.Add(new ReportWizardItem() { StudentID = st.ID, Name = st.Name, Value = snack });
            }

            // Raised after the lists are refilled so the bindings pick up the new contents.
            OnPropertyChanged(nameof(Breakfasts));
            OnPropertyChanged(nameof(FirstDishes));
            OnPropertyChanged(nameof(SecondDishes));
            OnPropertyChanged(nameof(Desserts));
            OnPropertyChanged(nameof(Snacks));
        }

        void SaveData()
        {
            // FirstDishes drives the loop, and the same index i reads the other four lists for the
            // same student.
            for (int i = 0; i < FirstDishes.Count; i++)
            {
                var report = ReportViewModel.GetSavedReport(FirstDishes[i].StudentID, DateTime.Today);
                if (report != null && report.Values != null && report.Values.Length > 7)
                {
                    // Values is edited as a character array so that only slots 2–7 change and the
                    // other characters stay as stored.
                    var chars = report.Values.ToCharArray();
                    if (Breakfasts[i].ValueEnabled)
                    {
                        // Only the first character of each number's text is stored; for example,
                        // Value 4 writes '4'.
                        chars[2] = Breakfasts[i].Value.ToString()[0];
                    }
                    chars[3] = Breakfasts[i].Value2.ToString()[0];
                    chars[4] = FirstDishes[i].Value.ToString()[0];
                    chars[5] = SecondDishes[i].Value.ToString()[0];
                    chars[6] = Desserts[i].Value.ToString()[0];
                    chars[7] = Snacks[i].Value.ToString()[0];
                    report.Values = new string(chars);
                    // The comparison is made against a fresh read of the stored report. If the
                    // edited copy differs, Sent is cleared. The update runs either way.
                    if (ReportViewModel.IsReportChanged(ReportViewModel.GetSavedReport(FirstDishes[i].StudentID, DateTime.Today), report))
                    {
                        report.Sent = false;
                    }
                    DBManager.getDB().Database.Update(report);
                }
                else
                {
                    // With no usable report for today, a new one is built from the student's empty
                    // report, taking its food type and ID.
                    int studID = FirstDishes[i].StudentID;
                    var student = DBManager.getDB().Database.Table<Student>().Where(x => (x.ID == studID)).FirstOrDefault();
                    report = ReportViewModel.GetEmptyReport(student);
                    report.Sent = false;
                    report.StudentID = student.ID;
                    report.FoodType = student.FoodType;

                    var chars = report.Values.ToCharArray();
                    if (Breakfasts[i].ValueEnabled)
                    {
                        chars[2] = Breakfasts[i].Value.ToString()[0];
                    }
                    chars[3] = Breakfasts[i].Value2.ToString()[0];
                    chars[4] = FirstDishes[i].Value.ToString()[0];
                    chars[5] = SecondDishes[i].Value.ToString()[0];
                    chars[6] = Desserts[i].Value.ToString()[0];
                    chars[7] = Snacks[i].Value.ToString()[0];
                    report.Values = new string(chars);

                    // Passing null as the saved side means the new report is inserted only when
                    // IsReportChanged judges it different from nothing, so whether an untouched
                    // empty report is stored depends on that method.
                    if (ReportViewModel.IsReportChanged(null, report))
                    {
                        DBManager.getDB().Database.Insert(report);
                    }
                }
            }
        }
    }
}
