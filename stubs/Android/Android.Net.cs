// Stand-in for Android.Net.Uri: parses the URI text the way Android does (scheme, then an
// optional //authority, then the path) and keeps the original text for ToString().
using System.Linq;
using Android.OS;

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
            int colon = text.IndexOf(':');
            int slash = text.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
                Scheme = text.Substring(0, colon);
            var rest = Scheme == null ? text : text.Substring(colon + 1);
            int end = rest.IndexOfAny(new[] { '?', '#' });
            if (end >= 0)
                rest = rest.Substring(0, end);
            if (rest.StartsWith("//"))
            {
                int pathStart = rest.IndexOf('/', 2);
                Path = pathStart < 0 ? "" : System.Uri.UnescapeDataString(rest.Substring(pathStart));
            }
            else if (Scheme == null || rest.StartsWith("/"))
            {
                Path = System.Uri.UnescapeDataString(rest);
            }
            // else: an opaque URI such as tel:123 has no path (null), as on Android.
        }

        public string Scheme { get; }

        public string Path { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file)
        {
            var segments = file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString);
            return new Uri("file://" + string.Join("/", segments));
        }

        public override string ToString() => text;
    }
}
