using KidsBookTeacher.ViewModels;

namespace KidsBookTeacher.PictureGallery
{
    /// <summary>The photos and videos of the current conversation.</summary>
    class GalleryViewModel : BaseViewModel
    {
        static GalleryViewModel _instance;

        public static GalleryViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new GalleryViewModel();
                return _instance;
            }
        }

        /// <summary>The message whose photo the viewer opens.</summary>
        public int SelectedPhotoID { get; set; }
    }
}
