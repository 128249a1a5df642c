// Stand-in for AndroidX.Core: the app's FileProvider (content URIs for its own files, checked
// against the providers of the installed manifest) and ViewCompat.
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Uri = Android.Net.Uri;

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// A content:// URI for <paramref name="file"/> that other apps (and the app's own
        /// ContentResolver) can read; the provider shares the whole file system ("root" path).
        /// </summary>
        public static Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!InstalledApp.Manifest.Authorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException(
                    "Couldn't find meta-data for provider with authority " + authority);
            var segments = System.Array.ConvertAll(file.AbsolutePath.Split('/'), System.Uri.EscapeDataString);
            var uri = Uri.Parse("content://" + authority + "/root" + string.Join("/", segments));
            ContentResolver.Register(uri, file.AbsolutePath);
            return uri;
        }
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tint)
        {
            view.BackgroundTint = tint;
        }
    }
}
