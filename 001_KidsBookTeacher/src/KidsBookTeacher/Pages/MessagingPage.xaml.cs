using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingPage : ContentPage
    {
        public MessagingPage()
        {
            InitializeComponent();
        }
    }
}
