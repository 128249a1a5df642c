/*
 * Replaces the default Android renderer for every Xamarin.Forms Editor. The native text field's
 * keyboard action becomes Done once the renderer property changes.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(KidsBookTeacher.Droid.Renderers.KeyUpFixEditorRenderer))]

namespace KidsBookTeacher.Droid.Renderers {
	class KeyUpFixEditorRenderer : EditorRenderer {
		public KeyUpFixEditorRenderer(Android.Content.Context context) : base(context) {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
			base.OnElementPropertyChanged(sender, e);
			// The lowercased comparison matches the "Renderer" property name in any casing; other
			// property changes leave the keyboard action alone.
			if (e.PropertyName.ToLower() == "renderer") {
				Control.ImeOptions = ImeAction.Done;
			}
		}
    }
}
