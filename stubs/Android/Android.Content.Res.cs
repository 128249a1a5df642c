// Stand-in for Android.Content.Res: plain holders; the app's resources are looked up by the
// Xamarin.Forms platform stand-in, nothing is drawn.
using Android.Graphics;

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        readonly Color color;

        ColorStateList(Color color)
        {
            this.color = color;
        }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }
}
