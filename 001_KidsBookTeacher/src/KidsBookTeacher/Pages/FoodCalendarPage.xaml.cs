using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>The school's food menus from today on, by day and menu type; a tap edits one, the button adds one.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodCalendarPage : ContentPage
    {
        public FoodCalendarPage()
        {
            InitializeComponent();
            BindingContext = FoodCalendarViewModel.Instance;

            // Clearing the selection lets the same row be tapped again.
            lstLiew.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            lstLiew.ItemTapped += async (sender, e) =>
            {
                await OpenEditor((FoodMenu)e.Item);
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read again from the database, so a menu left unsaved in the editor shows as stored.
            FoodCalendarViewModel.Instance.LoadData();
        }

        void FAB_Clicked(object sender, EventArgs e)
        {
            ActionSheetConfig config = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Tipo de menú");
            for (int i = 0; i < MasterViewModel.Instance.FoodMenuTypes.Count; i++)
            {
                // A blank name is a menu type the school does not use.
                if (!string.IsNullOrEmpty(MasterViewModel.Instance.FoodMenuTypes[i]))
                {
                    // New menus start today; ID 0 marks them new for MenuEditorPage.
                    FoodMenu menu = new FoodMenu { SchoolID = App.CurrentTeacher.SchoolID, MenuType = i, Date = DateTime.Today };
                    config.Add(MasterViewModel.Instance.FoodMenuTypes[i], async () => await OpenEditor(menu));
                }
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        async Task OpenEditor(FoodMenu menu)
        {
            // The editor binds Current_Menu when it is created, so each menu gets its own editor.
            FoodCalendarViewModel.Instance.Current_Menu = menu;
            await Navigation.PushAsync(new MenuEditorPage(), false);
        }
    }
}
