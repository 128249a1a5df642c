// Stand-in for Android.Content: the context, intents and content URIs. Intents are resolved
// against the stand-in phone's small table of installed apps and what would open is written to
// the phone's screen (Phone.Screen); files the phone hands to the app come back as content://
// URIs that map to real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Phone;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string PowerService = "power";

        static readonly PackageManager packageManager = new PackageManager();
        static readonly PowerManager powerManager = new PowerManager();
        static readonly Resources resources = new Resources();

        public ContentResolver ContentResolver => ContentResolver.Instance;

        /// <summary>
        /// Read from AndroidManifest.xml beside the assembly the first time it is asked for, so a
        /// missing file or package attribute throws FileNotFoundException or InvalidDataException
        /// here, where an Android context always has a package name.
        /// </summary>
        public string PackageName => InstalledApp.Manifest.PackageName;

        public PackageManager PackageManager => packageManager;

        public Resources Resources => resources;

        public Context ApplicationContext => Android.App.Application.Instance;

        /// <summary>
        /// Only "power" yields a service in this stub; every other name gives null, unlike Android,
        /// which returns a manager for each system service it knows, such as "alarm" or
        /// "connectivity".
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == PowerService ? powerManager : null;

        /// <summary>
        /// Resolution uses only the fixed PhoneApps table, never the intent's flags or categories,
        /// so an intent that Android would hand to some other installed app throws
        /// ActivityNotFoundException here.
        /// </summary>
        public void StartActivity(Intent intent) => PhoneApps.Start(intent);

        /// <summary>
        /// Nothing receives the broadcast: it is only written to the screen log, whereas Android
        /// delivers it to matching receivers, so a media scan request scans nothing here.
        /// </summary>
        public void SendBroadcast(Intent intent) => Screen.Log("[broadcast] " + PhoneApps.Describe(intent));
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ActionMain = "android.intent.action.MAIN";
        internal const string ActionDial = "android.intent.action.DIAL";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        /// <summary>
        /// Kept but never read by the resolution in this stub, while Android matches an intent only
        /// against filters that list all of its categories.
        /// </summary>
        readonly List<string> categories = new List<string>();
        ActivityFlags flags;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public string Type { get; private set; }

        public Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public ClipData ClipData { get; internal set; }

        /// <summary>Null while the intent carries no extras, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Sets the data and clears the type, as Android does.</summary>
        public Intent SetData(Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        /// <summary>Sets the type and clears the data, as Android does.</summary>
        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            this.flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.flags = flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutExtra(string name, string[] value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public string GetStringExtra(string name) => Extra(name) as string;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Put(ExtraIntent, target);
            chooser.Put(ExtraTitle, title);
            return chooser;
        }

        internal object Extra(string name) => Extras?.Raw(name);

        Intent Put(string name, object value)
        {
            if (Extras == null)
                Extras = new Bundle();
            Extras.Put(name, value);
            return this;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> items;

        internal ClipData(IEnumerable<Uri> uris)
        {
            items = uris.Select(u => new Item(u)).ToList();
        }

        public int ItemCount => items.Count;

        public Item GetItemAt(int index) => items[index];

        public class Item : Java.Lang.Object
        {
            internal Item(Uri uri)
            {
                Uri = uri;
            }

            public Uri Uri { get; }
        }
    }

    /// <summary>
    /// Maps the content:// URIs the phone hands out (picked files, FileProvider URIs, files
    /// shared into the app) to the real files behind them.
    /// </summary>
    public sealed class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        const string DisplayName = "_display_name";
        static readonly Dictionary<string, string> files = new Dictionary<string, string>();

        ContentResolver()
        {
        }

        /// <summary>
        /// Host entry point: the phone shares <paramref name="path"/> with the app (a file picked
        /// in the phone's gallery, or a file another app shares into it) and returns its
        /// content:// URI, readable through Query and OpenInputStream.
        /// </summary>
        public static Uri Publish(string path)
        {
            path = Path.GetFullPath(path);
            lock (files)
            {
                foreach (var pair in files)
                    if (pair.Value == path && pair.Key.StartsWith("content://media/"))
                        return Uri.Parse(pair.Key);
                var uri = "content://media/external/file/" + (files.Count + 1);
                files[uri] = path;
                return Uri.Parse(uri);
            }
        }

        internal static void Register(Uri uri, string path)
        {
            lock (files) files[uri.ToString()] = Path.GetFullPath(path);
        }

        /// <summary>The file behind a content:// or file:// URI; null when the phone knows none.</summary>
        internal static string FileOf(Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.Scheme == "file")
                return uri.Path;
            if (uri.Scheme != "content")
                return null;
            lock (files) return files.TryGetValue(uri.ToString(), out var path) ? path : null;
        }

        /// <summary>One row with the file's "_display_name"; null for a URI no provider knows.</summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder, CancellationSignal cancellationSignal)
        {
            // Projection, selection, arguments, sort order and the cancellation signal are
            // ignored, and the row never has any column but _display_name, whereas an Android
            // provider returns the requested columns, such as _size.
            var path = uri.Scheme == "content" ? FileOf(uri) : null;
            return path == null ? null : new Row(new[] { DisplayName }, new[] { Path.GetFileName(path) });
        }

        public Stream OpenInputStream(Uri uri)
        {
            var path = FileOf(uri);
            if (path == null)
                throw new FileNotFoundException("No content provider: " + uri);
            return File.OpenRead(path);
        }

        class Row : ICursor
        {
            readonly string[] columns;
            readonly string[] values;
            bool onRow;

            public Row(string[] columns, string[] values)
            {
                this.columns = columns;
                this.values = values;
            }

            public bool MoveToFirst() => onRow = true;

            public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

            public string GetString(int columnIndex)
            {
                // This is a plain Java.Lang.Exception that names the error only in its message,
                // not Android's CursorIndexOutOfBoundsException type, so a catch for that type
                // misses it.
                if (!onRow || columnIndex < 0 || columnIndex >= values.Length)
                    throw new Java.Lang.Exception("CursorIndexOutOfBoundsException: column " + columnIndex);
                return values[columnIndex];
            }

            public void Close() => onRow = false;
        }
    }

    /// <summary>
    /// The installed app as its manifest describes it: AndroidManifest.xml, shipped by the Android
    /// head next to its assembly, read on first use.
    /// </summary>
    internal sealed class InstalledApp
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly object gate = new object();
        static InstalledApp manifest;

        public string PackageName { get; private set; }
        public int VersionCode { get; private set; }
        public List<string> Authorities { get; } = new List<string>();
        /// <summary>Each activity's intent filters: (activity name, action, mime type or null).</summary>
        public List<(string Activity, string Action, string Mime)> Filters { get; } = new List<(string, string, string)>();

        public static InstalledApp Manifest
        {
            get
            {
                lock (gate) return manifest ?? (manifest = Load());
            }
        }

        static InstalledApp Load()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
                throw new FileNotFoundException(
                    "The installed app has no manifest: AndroidManifest.xml was not found next to the app's assembly (" + path + ").", path);
            var root = XDocument.Load(path).Root;
            var app = new InstalledApp { PackageName = (string)root.Attribute("package") };
            if (string.IsNullOrEmpty(app.PackageName))
                throw new InvalidDataException("AndroidManifest.xml (" + path + ") has no package name.");
            app.VersionCode = (int?)root.Attribute(android + "versionCode") ?? 0;
            foreach (var provider in root.Descendants("provider"))
                foreach (var authority in ((string)provider.Attribute(android + "authorities") ?? "").Split(';'))
                    if (authority.Trim().Length > 0)
                        app.Authorities.Add(authority.Trim().Replace("${applicationId}", app.PackageName));
            foreach (var activity in root.Descendants("activity"))
                foreach (var filter in activity.Elements("intent-filter"))
                    foreach (var action in filter.Elements("action"))
                        foreach (var mime in filter.Elements("data").Select(d => (string)d.Attribute(android + "mimeType")).DefaultIfEmpty(null))
                            app.Filters.Add(((string)activity.Attribute(android + "name"), (string)action.Attribute(android + "name"), mime));
            return app;
        }
    }

    /// <summary>
    /// The apps installed on the stand-in phone and what each one opens. No app store is installed
    /// on this phone, so market:// links find no app and throw ActivityNotFoundException (the app
    /// then falls back to the web page). Unlisted types (e.g. Word or Excel files) find no app
    /// either.
    /// </summary>
    internal static class PhoneApps
    {
        static readonly (string App, string Action, string Scheme, string Mime)[] apps =
        {
            ("Navegador", Intent.ActionView, "http", null),
            ("Navegador", Intent.ActionView, "https", null),
            ("Teléfono", Intent.ActionView, "tel", null),
            ("Teléfono", Intent.ActionDial, "tel", null),
            ("Galería", Intent.ActionView, null, "image/*"),
            ("Reproductor de vídeo", Intent.ActionView, null, "video/*"),
            ("Reproductor de música", Intent.ActionView, null, "audio/*"),
            ("Visor de PDF", Intent.ActionView, null, "application/pdf"),
            ("Navegador", Intent.ActionView, null, "text/html"),
            ("Ajustes", Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings, null, null),
        };

        public static void Start(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                // A chooser always opens: it lists the apps and the person picks one there.
                var target = (Intent)intent.Extra(Intent.ExtraIntent);
                Screen.Log("[elegir app] " + intent.Extra(Intent.ExtraTitle) + ": " + Describe(target));
                return;
            }
            var found = apps.Where(a => Handles(a, intent)).Select(a => a.App).Distinct().ToList();
            if (found.Count == 0)
                throw new ActivityNotFoundException("No Activity found to handle " + Describe(intent));
            Screen.Log("[intent] " + Describe(intent) + " → "
                + (found.Count == 1 ? found[0] : "elegir entre " + string.Join(", ", found)));
            if (intent.Action == Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings)
                ShowBatterySettings();
        }

        /// <summary>StartActivityForResult: the result reaches the activity after this returns.</summary>
        public static void StartForResult(Activity activity, Intent intent, int requestCode)
        {
            if (intent.Action != Intent.ActionChooser)
            {
                // Viewers and settings screens set no result: Android reports Canceled.
                Start(intent);
                MainLoop.Post(() => activity.DispatchActivityResult(requestCode, Result.Canceled, null));
                return;
            }
            var target = (Intent)intent.Extra(Intent.ExtraIntent);
            var title = intent.Extra(Intent.ExtraTitle) as string;
            if (target.Action == Intent.ActionGetContent)
            {
                PickFiles(activity, target, title, requestCode);
                return;
            }
            var shared = target.Extra(Intent.ExtraStream) as Uri;
            var file = FileOf(shared);
            Screen.Log("[compartir] " + title + ": " + Describe(target) + (file == null ? "" : " " + file));
            MainLoop.Post(() => activity.DispatchActivityResult(requestCode, Result.Ok, null));
        }

        /// <summary>The phone's file picker: the person answers with one or more paths.</summary>
        static void PickFiles(Activity activity, Intent target, string title, int requestCode)
        {
            var multiple = target.Extra(Intent.ExtraAllowMultiple) is bool allow && allow;
            var type = target.Type ?? "*/*";
            Dialogs.Show(new Dialog
            {
                Kind = "file",
                Title = title ?? "Seleccionar",
                Message = type + (multiple ? " (uno o varios ficheros)" : " (un fichero)"),
                OnText = text =>
                {
                    var paths = (text ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                        .Where(p =>
                        {
                            if (File.Exists(p)) return true;
                            Screen.Log("[archivo] no existe: " + p);
                            return false;
                        })
                        .ToList();
                    if (!multiple && paths.Count > 1)
                        paths.RemoveRange(1, paths.Count - 1);
                    if (paths.Count == 0)
                    {
                        activity.DispatchActivityResult(requestCode, Result.Canceled, null);
                        return;
                    }
                    var uris = paths.Select(ContentResolver.Publish).ToList();
                    var data = new Intent();
                    if (uris.Count == 1)
                        data.SetData(uris[0]);
                    else
                        data.ClipData = new ClipData(uris);
                    activity.DispatchActivityResult(requestCode, Result.Ok, data);
                },
                OnCancel = () => activity.DispatchActivityResult(requestCode, Result.Canceled, null),
            });
        }

        /// <summary>The battery optimization screen: the person allows the app or not.</summary>
        static void ShowBatterySettings()
        {
            var package = InstalledApp.Manifest.PackageName;
            var now = new PowerManager().IsIgnoringBatteryOptimizations(package);
            Dialogs.Show(new Dialog
            {
                Kind = "confirm",
                Title = "Optimización de batería",
                Message = package + ": " + (now ? "sin optimizar" : "optimizada")
                    + ". ¿Permitir que la app funcione sin optimización de batería?",
                Options = { "Permitir", "No permitir" },
                OnPick = i => PowerManager.SetIgnoringBatteryOptimizations(package, i == 0),
            });
        }

        static bool Handles((string App, string Action, string Scheme, string Mime) app, Intent intent)
        {
            if (app.Action != intent.Action)
                return false;
            if (app.Scheme != null)
                return string.Equals(intent.Data?.Scheme, app.Scheme, StringComparison.OrdinalIgnoreCase);
            if (app.Mime != null)
                return intent.Type != null && MimeMatches(app.Mime, intent.Type);
            return intent.Data == null && intent.Type == null;
        }

        /// <summary>MIME types match when equal or when either side has a wildcard part.</summary>
        static bool MimeMatches(string filter, string type)
        {
            if (type == "*/*")
                return true;
            var f = filter.ToLowerInvariant().Split('/');
            var t = type.ToLowerInvariant().Split('/');
            if (f.Length != 2 || t.Length != 2 || f[0] != t[0])
                return false;
            return f[1] == "*" || t[1] == "*" || f[1] == t[1];
        }

        static string FileOf(Uri uri) => uri?.Scheme == "content" ? ContentResolver.FileOf(uri) : null;

        public static string Describe(Intent intent)
        {
            var parts = new List<string> { intent.Action ?? "(sin acción)" };
            if (intent.Data != null)
                parts.Add(intent.DataString);
            if (intent.Type != null)
                parts.Add("(" + intent.Type + ")");
            var file = FileOf(intent.Data);
            if (file != null)
                parts.Add(file);
            return string.Join(" ", parts);
        }
    }
}
