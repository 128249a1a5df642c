/*
 * A message cell built entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextReceivedViewCell : ViewCell
    {
        public TextReceivedViewCell()
        {
            InitializeComponent();
        }
    }
}
