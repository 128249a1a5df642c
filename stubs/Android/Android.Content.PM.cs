// Stand-in for Android.Content.PM: the package manager answers from the installed app's manifest
// (AndroidManifest.xml next to the app's assembly); the enums carry Android's values.
using System;
using Android.Content;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        UiMode = 0x200,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(int versionCode)
        {
            VersionCode = versionCode;
        }

        public int VersionCode { get; }
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        /// <summary>Only the app itself is installed as a package the app can ask about.</summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var app = InstalledApp.Manifest;
            if (packageName != app.PackageName)
                throw new Java.Lang.Exception("NameNotFoundException: " + packageName);
            return new PackageInfo(app.VersionCode);
        }
    }
}
