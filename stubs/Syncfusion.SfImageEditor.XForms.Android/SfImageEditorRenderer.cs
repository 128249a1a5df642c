// Stand-in for Syncfusion's Android renderer of SfImageEditor: it keeps the editor element and
// the Android context it is shown in; the editing itself is done by the SfImageEditor stand-in.
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Syncfusion.SfImageEditor.XForms.Droid
{
    public class SfImageEditorRenderer : ViewRenderer<Syncfusion.SfImageEditor.XForms.SfImageEditor, Android.Views.View>
    {
        public SfImageEditorRenderer(Context context) : base(context)
        {
        }
    }
}
