// Stand-in for Android.Widget: plain views that hold their state, and toasts, which the phone
// shows on its screen (Phone.Screen).
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Phone;

namespace Android.Widget
{
    public class ImageView : View
    {
        /// <summary>The image shown: a drawable resource id or a drawable (the last one set).</summary>
        object image;

        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageResource(int resId)
        {
            image = resId;
        }

        public void SetImageDrawable(Drawable drawable)
        {
            image = drawable;
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public ImeAction ImeOptions { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    /// <summary>Shows the camera preview while recording; no video is shown on the stand-in.</summary>
    public class VideoView : View
    {
        public VideoView(Context context) : base(context)
        {
        }

        public ISurfaceHolder Holder { get; } = new SurfaceHolder();

        public void StopPlayback()
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Screen.Log("[toast] " + text);
    }
}
