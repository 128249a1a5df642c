/*
 * An about screen shown modally: a click handler closes it, and two tap handlers open the terms
 * and privacy web pages outside the app through the Xamarin.Essentials launcher.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // Keeps iOS content clear of the notch and status bar.
            On<iOS>().SetUseSafeArea(true);
        }

        private void OnClick(object sender, EventArgs e)
        {
            // Pops the modal stack, so this page must have been pushed modally.
            Navigation.PopModalAsync();
        }

        protected async void OnTapTerms(object sender, EventArgs e)
        {
            // Hands the address to the system, which opens it in an external app.
            await Launcher.OpenAsync(new Uri("http://www.kidsapp.example/TermsOfService.aspx"));
        }

        protected async void OnTapPrivacy(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(new Uri("http://www.kidsapp.example/Privacy.aspx"));
        }
    }
}
