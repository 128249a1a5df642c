// Stand-in for Android.OS: the stand-in phone's identity (Build), its storage folders, the app's
// process and the battery setting. The launcher points HOME at a phone data folder; the app's
// private folder is SpecialFolder.Personal under it, shared storage is $HOME/sdcard.
using System;
using System.Collections.Generic;
using System.IO;
using Phone;

namespace Android.OS
{
    /// <summary>Marks the values an Intent can carry as a parcel (Android.Net.Uri).</summary>
    public interface IParcelable
    {
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal Bundle()
        {
        }

        public ICollection<string> KeySet() => new List<string>(values.Keys);

        public bool ContainsKey(string key) => values.ContainsKey(key);

        /// <summary>The value as a Java object (strings, booleans and arrays come wrapped).</summary>
        public Java.Lang.Object Get(string key)
        {
            if (!values.TryGetValue(key, out var value) || value == null)
                return null;
            return value as Java.Lang.Object ?? new Boxed(value);
        }

        internal void Put(string key, object value) => values[key] = value;

        internal object Raw(string key) => values.TryGetValue(key, out var value) ? value : null;

        class Boxed : Java.Lang.Object
        {
            readonly object value;

            public Boxed(object value)
            {
                this.value = value;
            }

            public override string ToString() =>
                value is string[] array ? "[" + string.Join(", ", array) + "]" : value.ToString();
        }
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    /// <summary>The stand-in phone's own identity.</summary>
    public static class Build
    {
        public static string Manufacturer => "standin";

        public static string Model => "AndroidStandIn";

        public static class VERSION
        {
            public static string Release => "10";

            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";

        public static string DirectoryPictures => "Pictures";

        /// <summary>The phone's shared storage is always mounted.</summary>
        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Folder("sdcard"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Folder(Path.Combine("sdcard", type)));

        static string Folder(string relative)
        {
            var home = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            var path = Path.Combine(home, relative);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Ending the app's own process closes the app: the launcher stops.</summary>
        public static void KillProcess(int pid)
        {
            if (pid != MyPid())
                return;
            Screen.Log("[app cerrada]");
            MainLoop.Quit();
        }
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        // The phone's setting "don't optimize battery" per package; the person changes it in the
        // settings screen (Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings).
        static readonly HashSet<string> notOptimized = new HashSet<string>();

        internal PowerManager()
        {
        }

        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            lock (notOptimized) return notOptimized.Contains(packageName);
        }

        internal static void SetIgnoringBatteryOptimizations(string packageName, bool ignoring)
        {
            lock (notOptimized)
            {
                if (ignoring) notOptimized.Add(packageName);
                else notOptimized.Remove(packageName);
            }
        }
    }
}
