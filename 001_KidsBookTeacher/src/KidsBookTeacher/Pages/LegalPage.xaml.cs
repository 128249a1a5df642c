/*
 * Shows the legal consent screen. The two tap handlers open the terms and privacy documents
 * through the platform launcher. The button handler records consent in preferences and swaps the
 * app's root page only when both switches are on; otherwise it shows an alert and the page stays.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LegalPage : ContentPage
    {
        public LegalPage()
        {
            InitializeComponent();
            
            // Keeps content inside the iOS safe area, clear of notches and status bars.
            On<iOS>().SetUseSafeArea(true);
        }

        protected async void OnTapTerms(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("http://www.legal-docs.example/TermsOfService.aspx");
        }

        protected async void OnTapPrivacy(object sender, EventArgs e)
        {
            await Launcher.OpenAsync("http://www.legal-docs.example/Privacy.aspx");
        }

        async void OnClick(object sender, EventArgs e)
        {
            if (TermsOfService.IsToggled && PrivacyPolicy.IsToggled)
            {
                Preferences.Set("TermsAndConditions", "1");
                // Replacing MainPage removes this page from the app, so no back navigation returns
                // to it.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(MasterPage.Instance());
                });
            }
            else
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Debe aceptar los términos y condiciones y la política de privacidad", "", "OK");
            }
        }
    }
}
