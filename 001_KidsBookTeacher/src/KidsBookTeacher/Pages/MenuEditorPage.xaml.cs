/*
 * Edits one school food menu, held in the shared FoodCalendarViewModel singleton as Current_Menu,
 * which is also the page's binding context. Each time the page appears, it picks between a date
 * picker and a fixed date label and fills each dish field's data source from earlier menus of the
 * same school and menu type. Saving and deleting both go through Send. Send posts the menu to the
 * web API, stores the returned record through the view model and closes the page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using KidsBookTeacher.ViewModels;
using KidsBookTeacher.Model;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using Dortatro.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuEditorPage : ContentPage
    {
        public MenuEditorPage ()
		{
			InitializeComponent ();

            this.BindingContext = FoodCalendarViewModel.Instance;

        }

		protected override void OnAppearing()
		{
			base.OnAppearing();

            FoodMenu menu = FoodCalendarViewModel.Instance.Current_Menu;

            // An ID of 0 marks a menu not yet stored, so only a new menu can have its date chosen,
            // and only a stored one can be deleted.
            datePicker.IsVisible = (menu.ID == 0);
            LabelDate.IsVisible = !datePicker.IsVisible;

            DeleteButton.IsVisible = (menu.ID != 0);
            var listmenu = DBManager.getDB().Database.Table<FoodMenu>().Where(i => i.SchoolID == App.CurrentTeacher.SchoolID && i.MenuType == menu.MenuType).ToList();

            // Names are trimmed and compared ignoring case, so "Sopa " and "sopa" give one entry,
            // spelled as first met.
            var listBreakfast = listmenu.Where(x => !string.IsNullOrWhiteSpace(x.Breakfast)).Select(x => x.Breakfast.Trim()).Distinct(StringComparer.OrdinalIgnoreCase);
            var listFirstDish = listmenu.Where(x => !string.IsNullOrWhiteSpace(x.FirstDish)).Select(x => x.FirstDish.Trim()).Distinct(StringComparer.OrdinalIgnoreCase);
            var listSecondDish = listmenu.Where(x => !string.IsNullOrWhiteSpace(x.SecondDish)).Select(x => x.SecondDish.Trim()).Distinct(StringComparer.OrdinalIgnoreCase);
            var listDesert = listmenu.Where(x => !string.IsNullOrWhiteSpace(x.Desert)).Select(x => x.Desert.Trim()).Distinct(StringComparer.OrdinalIgnoreCase);
            var listSnack = listmenu.Where(x => !string.IsNullOrWhiteSpace(x.Snack)).Select(x => x.Snack.Trim()).Distinct(StringComparer.OrdinalIgnoreCase);

            // A field with no earlier entries gets null rather than an empty list.
            this.Breakfast.DataSource = listBreakfast.Any() ? listBreakfast.ToList() : null;
            this.FirstDish.DataSource = listFirstDish.Any() ? listFirstDish.ToList() : null;
            this.SecondDish.DataSource = listSecondDish.Any() ? listSecondDish.ToList() : null;
            this.Desert.DataSource = listDesert.Any() ? listDesert.ToList() : null;
            this.Snack.DataSource = listSnack.Any() ? listSnack.ToList() : null;

        }

		private async void Save_Clicked(object sender, EventArgs e)
		{
			var foodmenu = FoodCalendarViewModel.Instance.Current_Menu;
			await Send(foodmenu);
		}

		private async void Delete_Clicked(object sender, EventArgs e)
		{
			bool confirm = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("¿ Está seguro que quiere eliminar este menú ?", "Aviso", "SI", "NO");

			if (confirm)
			{
				var foodmenu = FoodCalendarViewModel.Instance.Current_Menu.CloneJson<FoodMenu, FoodMenu>();
				// Deletion goes through the same SetMenu call as saving: a copy of the record is
				// flagged Deleted and its dishes blanked, so a failed call leaves the edited menu
				// as it was.
				foodmenu.Deleted = true;
				foodmenu.Breakfast = "";
				foodmenu.FirstDish = "";
				foodmenu.SecondDish = "";
				foodmenu.Desert = "";
				foodmenu.Snack = "";

				await Send(foodmenu);
			}

		}

		private async Task Send(FoodMenu foodmenu)
		{

			// Disposing the loading dialog closes it on every path; the catch hides it first so
			// the alert can be seen.
			using (var dlg = Acr.UserDialogs.UserDialogs.Instance.Loading("Enviando"))
			{
				// Without a connection nothing is sent and the page stays open.
				if (WebAPI.CheckConnection(true))
				{
					try
					{
						int itemId;

						using (WebAPI api = new WebAPI())
						{
							itemId = await api.getAPI.SetMenu(foodmenu);
						}

						// A negative id sends nothing to local storage, leaves the page open and
						// shows no message.
						if (itemId > -1)
						{
							// The server id replaces the local one, so a new menu with ID 0 is
							// stored under its server id.
							foodmenu.ID = itemId;
							FoodCalendarViewModel.Instance.SaveFoodMenu(foodmenu);
							await this.Navigation.PopAsync(false);
						}
					}
					catch (Exception ex)
					{
						dlg.Hide();
						Acr.UserDialogs.UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
					}
				}
			}

		}

	}
}
