using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeacherSelPage : ContentPage
    {
        static TeacherSelPage _instance;

        public static TeacherSelPage Instance()
        {
            if (_instance == null)
            {
                _instance = new TeacherSelPage();
            }
            return _instance;
        }

        public TeacherSelPage()
        {
            InitializeComponent();
        }
    }
}
