/*
 * Interfaces through which shared code reaches each platform's file, media, battery and audio
 * features, plus the enums and picked-file type they exchange. Shared code holds an IImageResizer
 * (App.imagetool in MessagingPage) and copies picked files out through GetStreamFromURI into
 * folders from getFolder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dortatro.Media
{
    /// <summary>The phone's file, image and video services, implemented by each platform.</summary>
    public interface IImageResizer
    {
        /// <summary>
        /// Returns whether the resized image was written to targetFile.
        /// </summary>
        bool ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight, int quality, bool crop);
        void RateApp();
        void OpenFile(string filename);
        void ScanMediaFile(string filename);
        void Share(string filename);
        Task<bool> SaveVideoThumnail(string sourceFile, string destfilename, int quality);
        /// <summary>
        /// onProgress is optional and receives progress values while the conversion runs.
        /// </summary>
        Task<bool> ConvertVideo(string inputFile, string ouputFile, Action<double> onProgress = null);
        long GetVideoDuration(string filename);
        bool IsBatteryOptimized();
        void OpenPowerSettings();
        /// <summary>
        /// The caller owns the returned stream: MessagingPage reads it inside a using block.
        /// </summary>
        System.IO.Stream GetStreamFromURI(string URI);
        void ResetOrientation();
        /// <summary>
        /// The picked files come back as names plus URIs, not paths; MessagingPage treats a null
        /// result as no files.
        /// </summary>
        Task<List<PickedFileData>> OpenPhotoGallery();
        Task<List<PickedFileData>> OpenPDFGallery();
        void CloseApp();
        string getFolder(FolderTypeEnum foldertype);
    }

    /// <summary>The phone's microphone and player.</summary>
    public interface IAudioService
    {
        event EventHandler Recorded;
        event EventHandler FinishedPlaying;
        string Filename();
        void RecordAudio(int maxduration);
        void StopRecording();
        void PlayAudio(string filename);
        void StopPlaying();
    }

    /// <summary>
    /// Selects the folder getFolder returns; TEMP is where MessagingPage copies picked files before
    /// sending them.
    /// </summary>
    public enum FolderTypeEnum
    {
        PHOTO,
        THUMBNAIL,
        DOCUMENTS,
        TEMP
    }

    /// <summary>
    /// The numbers are explicit, so reordering the members does not change any stored or
    /// transmitted value.
    /// </summary>
    public enum MessageContentType
    {
        Text = 0,
        Photo = 1,
        Video = 2,
        Audio = 3,
        Document = 4,
        HTML = 5,
        URL = 6
    }

    /// <summary>A file picked on the phone: its name and the URI to read it from.</summary>
    public class PickedFileData
    {
        public PickedFileData(string filename, string uri)
        {
            Filename = filename;
            URI = uri;
        }

        public string Filename { get; set; }
        public string URI { get; set; }
    }
}
