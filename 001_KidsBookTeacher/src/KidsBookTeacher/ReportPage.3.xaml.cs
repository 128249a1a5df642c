using KidsBookTeacher.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
    }
}
