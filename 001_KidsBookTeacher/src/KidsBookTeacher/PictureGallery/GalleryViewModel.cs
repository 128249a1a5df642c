using System.Linq;
using Dortatro.Media;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Helpers;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;

namespace KidsBookTeacher.PictureGallery
{
    /// <summary>The photos and videos of the current conversation, in pairs for the gallery's rows.</summary>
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

        public NotifyList<Photogrouper> Photos { get; } = new NotifyList<Photogrouper>();

        /// <summary>The message whose photo the viewer opens.</summary>
        public int SelectedPhotoID { get; set; }

        /// <summary>The pupil's photo and video messages with a picture here, oldest first.</summary>
        public void LoadData()
        {
            var studentID = MasterViewModel.Instance.CurrentStudent.ID;
            var media = DBManager.getDB().Database.Table<Message>()
                .Where(x => x.StudentID == studentID && (x.ContentType == MessageContentType.Photo || x.ContentType == MessageContentType.Video))
                .OrderBy(x => x.Timestamp).ToList().Where(x => x.IsImageVisible).ToList();
            Photos.Clear();
            // A row holds one kind, as GalleryViewCell shows it: an item pairs only with a next one of its kind.
            for (int i = 0; i < media.Count; i++)
            {
                Photos.Add(new Photogrouper { Photo1 = media[i], Photo2 = i + 1 < media.Count && media[i + 1].ContentType == media[i].ContentType ? media[++i] : null });
            }
            Photos.Notify();
        }
    }
}
