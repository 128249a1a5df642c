// Stand-in for Google.Android.Material: the floating action button is a plain image view (Click,
// image and padding are kept; nothing is drawn).
using Android.Content;
using Android.Widget;

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageView
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public bool UseCompatPadding { get; set; }
    }
}
