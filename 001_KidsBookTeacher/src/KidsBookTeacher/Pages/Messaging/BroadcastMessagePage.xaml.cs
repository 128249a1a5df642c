using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages.Messaging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcastMessagePage : ContentPage
    {
        public BroadcastMessagePage()
        {
            InitializeComponent();
        }

        public void Init()
        {
            inputBox.Text = "";
        }
    }
}
