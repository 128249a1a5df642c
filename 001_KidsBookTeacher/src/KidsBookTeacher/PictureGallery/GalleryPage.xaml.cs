using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;

namespace KidsBookTeacher.PictureGallery
{
    /// <summary>The photos and videos of the current conversation, two a row.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryPage : ContentPage
    {
        public GalleryPage()
        {
            InitializeComponent();
            BindingContext = GalleryViewModel.Instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GalleryViewModel.Instance.LoadData();
        }

        /// <summary>Opens the photo of the message GalleryViewModel.SelectedPhotoID in the viewer.</summary>
        public static async System.Threading.Tasks.Task OpenPhotoViewer(INavigation navigation)
        {
            var photo = DBManager.getDB().Database.Find<Message>(GalleryViewModel.Instance.SelectedPhotoID);
            await ZoomViewerPage.OpenPhoto(photo.ImageFileName);
        }
    }
}
