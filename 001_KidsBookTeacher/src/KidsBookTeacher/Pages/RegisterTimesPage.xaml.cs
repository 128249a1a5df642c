using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterTimesPage : ContentPage
    {
        public RegisterTimesPage()
        {
            InitializeComponent();
        }

        public static async System.Threading.Tasks.Task Open(INavigation navigation, string title, string message, bool geolocalization)
        {
            await navigation.PushAsync(new RegisterTimesPage(), false);
        }
    }
}
