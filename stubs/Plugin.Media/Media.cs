// Stand-in for Plugin.Media: the phone's camera and gallery. Taking or picking a photo opens a
// Phone.Dialog of kind "file" where the person gives the path of the photo; cancelling gives null.
using System.IO;
using System.Threading.Tasks;
using Phone;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        /// <summary>The phone has a camera and a gallery, so there is nothing to set up.</summary>
        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>The camera: the person gives the photo they took. SaveToAlbum and the camera
        /// chosen are the camera app's business and change nothing here; RotateImage is not applied
        /// (the photo is returned as given).</summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => AskForPhoto("Cámara");

        /// <summary>The gallery: the person picks a photo. RotateImage and SaveMetaData are not
        /// applied (the photo is returned as given, with its metadata).</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => AskForPhoto("Galería");

        static Task<MediaFile> AskForPhoto(string title)
        {
            var answer = new TaskCompletionSource<MediaFile>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new Dialog { Kind = "file", Title = title, Message = "Ruta de la foto" };
            dialog.OnText = text =>
            {
                string path = FirstLine(text);
                if (File.Exists(path))
                {
                    answer.TrySetResult(new MediaFile(Path.GetFullPath(path)));
                }
                else
                {
                    Screen.Log("[" + title.ToLowerInvariant() + "] no existe el fichero " + path);
                    Dialogs.Show(dialog);
                }
            };
            dialog.OnCancel = () => answer.TrySetResult(null);
            Dialogs.Show(dialog);
            return answer.Task;
        }

        static string FirstLine(string text)
        {
            text = (text ?? "").Replace("\r", "");
            int end = text.IndexOf('\n');
            return (end < 0 ? text : text.Substring(0, end)).Trim();
        }
    }
}
