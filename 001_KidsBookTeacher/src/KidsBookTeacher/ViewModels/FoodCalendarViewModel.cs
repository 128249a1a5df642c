using System;
using System.Linq;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;

namespace KidsBookTeacher.ViewModels
{
    /// <summary>The school's food menus from today on, and the menu being edited.</summary>
    class FoodCalendarViewModel : BaseViewModel
    {
        static FoodCalendarViewModel _instance;

        public static FoodCalendarViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new FoodCalendarViewModel();
                return _instance;
            }
        }

        public NotifyList<FoodMenu> Menus { get; } = new NotifyList<FoodMenu>();

        /// <summary>The menu MenuEditorPage edits; ID 0 is a new one.</summary>
        public FoodMenu Current_Menu { get; set; }

        public void LoadData()
        {
            Menus.Clear();
            var today = DateTime.Today;
            Menus.AddRange(DBManager.getDB().Database.Table<FoodMenu>()
                .Where(x => !x.Deleted && x.SchoolID == App.CurrentTeacher.SchoolID && x.Date >= today)
                .OrderBy(x => x.Date).ThenBy(x => x.MenuType).ToList());
            Menus.Notify();
        }

        /// <summary>Stores the menu as the server now has it and lists the menus again.</summary>
        public void SaveFoodMenu(FoodMenu menu)
        {
            DBManager.getDB().Database.InsertOrReplace(menu);
            LoadData();
        }
    }
}
