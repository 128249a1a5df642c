using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Dortatro.Media
{
    public static class Media
    {
        /// <summary>A new unique file name with the extension in the folder of that kind.</summary>
        public static string GetNewFilename(string extension, FolderTypeEnum foldertype)
        {
            return Path.Combine(DependencyService.Get<IImageResizer>().getFolder(foldertype), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>Compresses a recorded video into a new file, hands that to the callback and deletes the recording.</summary>
        public static async Task CompressSendVideoAndClean(string filename, EventHandler<List<string>> callback)
        {
            var compressed = GetNewFilename(".mp4", FolderTypeEnum.TEMP);
            using (UserDialogs.Instance.Loading("Comprimiendo"))
            {
                await DependencyService.Get<IImageResizer>().ConvertVideo(filename, compressed);
            }
            File.Delete(filename);
            callback(null, new List<string> { compressed });
        }
    }

    public static class DocumentUtils
    {
        /// <summary>The extension a file of that content type is stored with.</summary>
        public static string GetFileExtension(MessageContentType contenttype)
        {
            switch (contenttype)
            {
                case MessageContentType.Photo:
                    return ".jpg";
                case MessageContentType.Video:
                    return ".mp4";
                case MessageContentType.Audio:
                    return ".mp3";
                case MessageContentType.Document:
                    return ".pdf";
                case MessageContentType.HTML:
                    return ".html";
                default:
                    return "";
            }
        }
    }
}
