// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that shows
// a Xamarin.Forms Application on the phone's screen (Platform) and tells it about the activity's
// lifecycle.
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started;

        /// <summary>Layouts of the app bar and tabs; the stand-in screen keeps them, nothing is inflated.</summary>
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Platform.Show(this, application);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application == null) return;
            if (_started)
            {
                _application.SendResume();
            }
            else
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }
    }
}
