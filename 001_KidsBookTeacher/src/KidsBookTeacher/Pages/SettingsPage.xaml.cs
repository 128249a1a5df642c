using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>The phone's settings of the app: whether the password is remembered, and the battery optimisation.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // "RememberPassword" defaults to true, as LoginPage reads it.
            RememberPassword.IsToggled = Preferences.Get("RememberPassword", true);
            BatteryLabel.Text = App.imagetool.IsBatteryOptimized() ? "Optimización de batería: activada" : "Optimización de batería: desactivada";
        }

        void RememberPassword_Toggled(object sender, ToggledEventArgs e)
        {
            Preferences.Set("RememberPassword", e.Value);
        }

        void Battery_Clicked(object sender, EventArgs e)
        {
            App.imagetool.OpenPowerSettings();
        }
    }
}
