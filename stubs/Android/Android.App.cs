// Stand-in for Android.App: the activity and the application. The launcher plays the OS through
// the activity's host entry points (PerformCreate, PerformResume, PerformPause,
// PerformNewIntent, DispatchActivityResult, DispatchRequestPermissionsResult), which run the
// app's callbacks on the phone's main thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Phone;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public class Application : Context
    {
        static readonly object gate = new object();
        static Application instance;

        Application()
        {
        }

        /// <summary>The app's process-wide context.</summary>
        public static Context Context => Instance;

        internal static Application Instance
        {
            get
            {
                lock (gate) return instance ?? (instance = new Application());
            }
        }
    }

    public class Activity : Context
    {
        /// <summary>The intent that started the activity (the launcher sets a share's intent).</summary>
        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        public Application Application => Application.Instance;

        /// <summary>Kept; the stand-in screen does not rotate.</summary>
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>The result arrives later through OnActivityResult, on the main thread.</summary>
        public void StartActivityForResult(Intent intent, int requestCode) =>
            PhoneApps.StartForResult(this, intent, requestCode);

        /// <summary>
        /// Host entry point: whether the installed app's manifest declares this activity for the
        /// intent (its action, and its type against the filter's mime type, "image/*" style).
        /// </summary>
        public bool Handles(Intent intent)
        {
            return InstalledApp.Manifest.Filters.Exists(f =>
                string.Equals(f.Activity, GetType().FullName, StringComparison.OrdinalIgnoreCase) && f.Action == intent.Action &&
                (f.Mime == null || f.Mime == intent.Type || f.Mime.EndsWith("/*") && intent.Type != null && intent.Type.StartsWith(f.Mime.Substring(0, f.Mime.Length - 1))));
        }

        /// <summary>Host entry point: the OS creates the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnMainThread(() => OnCreate(savedInstanceState));

        /// <summary>Host entry point: the activity comes to the foreground.</summary>
        public void PerformResume() => OnMainThread(OnResume);

        /// <summary>Host entry point: the activity leaves the foreground.</summary>
        public void PerformPause() => OnMainThread(OnPause);

        /// <summary>
        /// Host entry point: a new intent for the running (singleTask) activity. Android pauses
        /// the activity before and resumes it after; the launcher calls those too.
        /// </summary>
        public void PerformNewIntent(Intent intent) => OnMainThread(() => OnNewIntent(intent));

        /// <summary>Host entry point: the result of StartActivityForResult.</summary>
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data) =>
            OnMainThread(() => OnActivityResult(requestCode, resultCode, data));

        /// <summary>Host entry point: the person answered a permission request.</summary>
        public void DispatchRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            OnMainThread(() => OnRequestPermissionsResult(requestCode, permissions, grantResults));

        static void OnMainThread(Action action)
        {
            if (MainLoop.IsMainThread)
                action();
            else
                MainLoop.Post(action);
        }
    }
}
