using KidsBookTeacher.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    public partial class ReportPage : ContentPage
    {
    }
}
