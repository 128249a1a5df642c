/*
 * Registers an Android renderer for CustomImageEditor that extends the Syncfusion image editor
 * renderer and stores its Android context each time its element changes.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Dortatro.Controls;
using Syncfusion.SfImageEditor.XForms.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SfImageEditor = Syncfusion.SfImageEditor.XForms.SfImageEditor;

[assembly: ExportRenderer(typeof(CustomImageEditor), typeof(KidsBookTeacher.Droid.Renderers.CustomViewEditorRenderer))]

namespace KidsBookTeacher.Droid.Renderers {
    public class CustomViewEditorRenderer : SfImageEditorRenderer {
		/// <summary>
		/// Static, so all instances share it: it holds the context of the renderer whose element
		/// changed most recently, and it stays null until that has happened once.
		/// </summary>
		internal static Android.Content.Context NativeContext;
		public CustomViewEditorRenderer(Android.Content.Context context) : base(context) {
        }
		protected override void OnElementChanged(ElementChangedEventArgs<SfImageEditor> e) {
			base.OnElementChanged(e);
			NativeContext = this.Context;
		}

	}
}
