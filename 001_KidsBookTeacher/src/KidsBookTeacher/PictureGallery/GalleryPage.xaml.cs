using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.PictureGallery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPage : ContentPage
    {
        public GalleryPage()
        {
            InitializeComponent();
        }

        public static async System.Threading.Tasks.Task OpenPhotoViewer(INavigation navigation)
        {
            var photo = KidsBookTeacher.Database.DBManager.getDB().Database.Find<KidsBookTeacher.Model.Message>(GalleryViewModel.Instance.SelectedPhotoID);
            await ZoomViewerPage.OpenPhoto(photo.ImageFileName);
        }
    }
}
