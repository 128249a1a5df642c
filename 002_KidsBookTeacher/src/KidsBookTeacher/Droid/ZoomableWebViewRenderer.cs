/*
 * Replaces the Android renderer for every Xamarin.Forms WebView so pages open at 140 percent scale
 * and allow pinch zoom with no on-screen zoom buttons.
 */
using Android.Content;
using Android.Webkit;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(KidsBookTeacher.Droid.ZoomableWebViewRenderer))]

namespace KidsBookTeacher.Droid {
	class ZoomableWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer {
		public ZoomableWebViewRenderer(Context context) : base(context) {

		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Runs on every property change before the base handler. Control is null until the
			// native view exists.
			if (Control != null) {
				Control.SetInitialScale(140);
				Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = false;
			}

			base.OnElementPropertyChanged(sender, e);
		}
	}
}
