using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextSentViewCell : ViewCell
    {
        public TextSentViewCell()
        {
            InitializeComponent();
        }
    }
}
