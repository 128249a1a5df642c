using System;
using Acr.UserDialogs;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>
    /// Shown after signing in with a device whose registration the school has not finished: no
    /// school data is synced until the server no longer reports it as registering.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeacherSelPage : ContentPage
    {
        static TeacherSelPage _instance;

        public static TeacherSelPage Instance()
        {
            if (_instance == null)
            {
                _instance = new TeacherSelPage();
            }
            return _instance;
        }

        public TeacherSelPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceLabel.Text = "Dispositivo " + App.CurrentTeacher?.Username;
        }

        /// <summary>Asks the server again; once registered, the device signs in as usual.</summary>
        async void OnRetryClicked(object sender, EventArgs e)
        {
            using (var dlg = UserDialogs.Instance.Loading("Comprobando"))
            {
                if (!WebAPI.CheckConnection(true)) return;
                try
                {
                    Teacher teacher;
                    using (var api = new WebAPI())
                    {
                        teacher = await api.getAPI.GetTeacher();
                    }
                    var stored = App.CurrentTeacher;
                    stored.AccountType = teacher.AccountType;
                    DBManager.getDB().Database.Update(stored);
                    if (teacher.AccountType != TeacherAccountType.RegisteringDevice)
                    {
                        Application.Current.MainPage = LoginPage.Instance();
                    }
                }
                catch (Exception ex)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                }
            }
        }
    }
}
