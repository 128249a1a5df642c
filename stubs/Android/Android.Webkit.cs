// Stand-in for Android.Webkit: a web view that keeps its zoom settings; pages are shown by the
// Xamarin.Forms platform stand-in, nothing is drawn.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : View
    {
        int initialScale;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>Initial zoom in percent.</summary>
        public void SetInitialScale(int scaleInPercent)
        {
            initialScale = scaleInPercent;
        }
    }

    public sealed class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool BuiltInZoomControls { get; set; }

        public bool DisplayZoomControls { get; set; } = true;
    }
}
