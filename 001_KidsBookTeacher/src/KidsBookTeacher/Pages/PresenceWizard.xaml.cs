using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PresenceWizard : ContentPage
    {
        public PresenceWizard()
        {
            InitializeComponent();
        }

        public static async System.Threading.Tasks.Task Open()
        {
            await App.Navigation.PushAsync(new PresenceWizard(), false);
        }
    }
}
