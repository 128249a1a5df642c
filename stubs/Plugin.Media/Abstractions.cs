// Stand-in for Plugin.Media.Abstractions: the options the app sets and the photo handed back.
namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool RotateImage { get; set; }
    }

    public class PickMediaOptions
    {
        public bool RotateImage { get; set; }
        public bool SaveMetaData { get; set; }
    }

    /// <summary>A photo from the camera or the gallery, by its path on the phone.</summary>
    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
