/*
 * Acts as the Android entry point: it starts Xamarin.Forms and its plugins, accepts images, PDFs
 * and plain text shared from other apps, and returns gallery picks to waiting code. OnCreate sets
 * up the platform, records version and device details on App, and passes a launching share intent
 * to OnNewIntent before LoadApplication builds App. OnNewIntent places a shared file in static App
 * fields, and OnResume reads them to show a one-time toast. OnActivityResult fills
 * ImageResizer_Android's task completion source with the picked files, and getFilename resolves
 * each file's display name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Plugin.Media;
using Plugin.Permissions;
using PanCardView.Droid;
using Plugin.PushNotification;
using Xamarin.Forms.Platform.Android;
using Dortatro;
using Dortatro.Droid;
using Dortatro.Utils;

namespace KidsBookTeacher.Droid
{
    /// <summary>
    /// With SingleTask, a share sent while the activity already exists reaches that instance
    /// through OnNewIntent, not through a new OnCreate; the three intent filters make the activity
    /// a share target for images, plain text and PDF.
    /// </summary>
    [Activity(
            Label = "Dortatro Profesor",
            Icon = "@drawable/icon",
            RoundIcon = "@drawable/icon_round",
            MainLauncher = true,
            LaunchMode = LaunchMode.SingleTask,
            Theme = "@style/MyTheme.Splash",
            ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenSize
        )]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "image/*")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/plain")]
    [IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "application/pdf")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Static, so it outlives activity recreation within the process and the plugins below are
        // set up only once.
        private static bool _hasEverInited = false;
        protected override void OnCreate(Bundle bundle)
        {
            // Both layout resources must be set before base.OnCreate, because that call is where
            // the Forms activity reads them.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            base.OnCreate(bundle);
            global::Xamarin.Essentials.Platform.Init(this, bundle);
            // Flags only take effect when set before Forms.Init.
            Xamarin.Forms.Forms.SetFlags("MediaElement_Experimental");
            global::Xamarin.Forms.Forms.Init(this, bundle);
            CrossCurrentActivity.Current.Init(this, bundle);
            if (!_hasEverInited) { 
                FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);        
                Acr.UserDialogs.UserDialogs.Init(this.Application);
                CrossMedia.Current.Initialize();
                PushNotificationManager.Initialize(this, new PushNotificationListener(), true);
                _hasEverInited = true;
            }
            var AccentColor = Xamarin.Forms.Color.Transparent;
            // Reflection sets the static Color.Accent to transparent for the whole process, so
            // anything drawn with the default accent colour shows none.
            typeof(Xamarin.Forms.Color).GetProperty("Accent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).SetValue(null, AccentColor); 
            // The integer version code becomes a string, for example 12 becomes "12".
            App.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionCode.ToString();
            // Joined with hyphens, for example manufacturer "Acme", model "X1" and release "10"
            // give "Acme-X1-10".
            App.DeviceInfo = Build.Manufacturer.ToStringNullSafe() + "-" + Build.Model.ToStringNullSafe() + "-" + Build.VERSION.Release.ToStringNullSafe();
            // A launching share is handled before LoadApplication, so the shared-file fields on
            // App are already set when App is built.
            if (Intent.Action == Intent.ActionSend)
            {
                OnNewIntent(Intent);
            }
            LoadApplication(new App());
            
            // Lets a launch caused by a notification tap be handled as a notification.
            PushNotificationManager.ProcessIntent(this, Intent, true);
        }

        protected override void OnPause()
        {
            App.isInBackground = true;
            base.OnPause();
        }

        protected override void OnResume()
        {
            App.isInBackground = false;
            base.OnResume();
            // The toast appears only on the first resume after a file share; clearing the flag
            // stops it on later resumes.
            if(App.SharedFileType == SharedFileTypeEnum.File && App.ShowSharedFileMessage)
            {
                Toast.MakeText(this.ApplicationContext, "Fichero recibido, adjuntelo para enviar", ToastLength.Long).Show();
                App.ShowSharedFileMessage = false;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // A file share is recognised by the presence of a stream extra, while a text share is
            // recognised by its MIME type.
            if (intent.Action == Intent.ActionSend && intent.Extras.ContainsKey(Intent.ExtraStream))
            {
                var bundle = intent.Extras;
                ICollection<string> keys = bundle.KeySet();
                Dictionary<string, string> extraValues = new Dictionary<string, string>();

                foreach (string key in keys)
                {
                    var value = bundle.Get(key);
                    extraValues.Add(key, value?.ToString());
                }

                // The stream extra holds a content or file Uri; its string form is kept so the
                // file can be read later, and its display name is found through the current
                // activity.
                var uri = (Android.Net.Uri)intent.Extras.Get(Intent.ExtraStream);
                App.SharedPickedFile = new Dortatro.Media.PickedFileData(getFilename(CrossCurrentActivity.Current.Activity, uri), uri.ToString());
                App.ShowSharedFileMessage = true;
                App.SharedFileType = SharedFileTypeEnum.File;
                // Returning here keeps share intents away from push-notification processing.
                return;
            }
            else if (intent.Action == Intent.ActionSend && intent.Type == "text/plain")
            {
                // Shared text goes to the clipboard; the call is not awaited.
                Xamarin.Essentials.Clipboard.SetTextAsync(intent.GetStringExtra(Intent.ExtraText));
                return;
            }
            // Any intent that is not a share is treated as a possible notification tap.
            PushNotificationManager.ProcessIntent(this, intent, true);
        }
        public override void OnRequestPermissionsResult(int requestCode,
                                              string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // The permissions plugin receives the result before the base class, so its pending
            // requests can complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only gallery-pick results are handled here; other request codes go no further than
            // the base call.
            if (requestCode == ImageResizer_Android.OPENGALLERYCODE)
            {
                if (resultCode == Result.Ok)
                {
                    var imagePaths = new List<Dortatro.Media.PickedFileData>();
                    if (data != null)
                    {
                        //cliprecord object is not null only when user picks multiple images
                        var clipData = data.ClipData;
                        // ClipData is used when several images are picked; a single pick arrives
                        // through Data instead.
                        if (clipData != null)
                        {
                            for (int i = 0; i < clipData.ItemCount; i++)
                            {
                                var file = clipData.GetItemAt(i).Uri;
                                string filename = getFilename(CrossCurrentActivity.Current.Activity, file);
                                imagePaths.Add(new Dortatro.Media.PickedFileData(filename, file.ToString()));
                            }
                        }
                        else
                        {
                            //when user pickd only one image
                            string filename = getFilename(CrossCurrentActivity.Current.Activity, Android.Net.Uri.Parse(data.DataString));
                            imagePaths.Add(new Dortatro.Media.PickedFileData(filename, data.Data.ToString()));
                        }
                    }

                    // Completes the awaiting pick task; when data is null the list is empty rather
                    // than null.
                    ImageResizer_Android.PickImageTaskCompletionSource.SetResult(imagePaths);
                    return;
                }
                else
                {
                    // when result code is cancelled set result to null
                    ImageResizer_Android.PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }
        
        public static string getFilename(Android.Content.Context context, Android.Net.Uri uri)
        {
            string filename = "";
            if (uri.Scheme.Equals("content"))
            {
                // Ask the content resolver if it knows about this URI
                Android.Database.ICursor cursor = context.ContentResolver.Query(uri, null, null, null, null, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    // If it does, read the file name from the DISPLAY_NAME column
                    filename = cursor.GetString(cursor.GetColumnIndex("_display_name"));
                }
                // The cursor is closed whether or not a row was read.
                cursor?.Close();
            }
            else
            {
                // Otherwise take the file name from the last path segment
                using (Java.IO.File file = new Java.IO.File(uri.Path))
                {
                    filename = file.Name;
                }
            }
            return filename;
        }

    }
}
