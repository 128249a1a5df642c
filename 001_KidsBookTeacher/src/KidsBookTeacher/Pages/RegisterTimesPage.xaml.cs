/*
 * A page with entry and exit buttons that sends a time record to the server. It adds the phone's
 * location when the constructor asked for it, closes and confirms on success, and shows the
 * server's error text on failure.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using KidsBook.WebAPI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>The teacher's entry and exit, recorded on the server, with the phone's location when geolocalization.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterTimesPage : ContentPage
    {
        /// <summary>
        /// Set by the caller through Open; it decides whether the location is read at all.
        /// </summary>
        readonly bool _geolocalization;

        public RegisterTimesPage(string title, string message, bool geolocalization)
        {
            InitializeComponent();
            TitleLabel.Text = title;
            MessageLabel.Text = message;
            _geolocalization = geolocalization;
        }

        /// <summary>
        /// Pushes the page with no animation.
        /// </summary>
        public static async Task Open(INavigation navigation, string title, string message, bool geolocalization)
        {
            await navigation.PushAsync(new RegisterTimesPage(title, message, geolocalization), false);
        }

        async void Entry_Clicked(object sender, EventArgs e)
        {
            await Register(true);
        }

        async void Exit_Clicked(object sender, EventArgs e)
        {
            await Register(false);
        }

        async Task Register(bool entry)
        {
            // The loading dialog stays up until the using block ends, on every path.
            using (var dlg = UserDialogs.Instance.Loading("Enviando"))
            {
                if (WebAPI.CheckConnection(true))
                {
                    try
                    {
                        // Without a fix the location goes empty and the server says why it refuses.
                        Location location = _geolocalization ? await Geolocation.GetLocationAsync() : null;
                        bool registered;
                        using (WebAPI api = new WebAPI())
                        {
                            // Latitude and longitude are sent as null when there is no location.
                            registered = await api.getAPI.RegisterTime(entry, location?.Latitude, location?.Longitude);
                        }
                        // When the server returns false, the page stays open and no message is
                        // shown.
                        if (registered)
                        {
                            // The page closes first, then the alert shows the phone's time, for
                            // example "Entrada registrada a las 08:05".
                            await Navigation.PopAsync(false);
                            UserDialogs.Instance.Alert((entry ? "Entrada" : "Salida") + " registrada a las " + DateTime.Now.ToString("HH:mm"), "", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The loading dialog is hidden so the error alert is not covered; the
                        // dispose at the end of the using block hides it again.
                        dlg.Hide();
                        UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                    }
                }
            }
        }
    }
}
