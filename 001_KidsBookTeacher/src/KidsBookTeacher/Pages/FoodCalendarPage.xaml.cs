using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FoodCalendarPage : ContentPage
    {
        public FoodCalendarPage()
        {
            InitializeComponent();
        }
    }
}
