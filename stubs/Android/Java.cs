// Stand-in for the Java bindings of Xamarin.Android (Java.Lang, Java.IO, Java.Interop): plain .NET
// objects; Java.IO.File works on the phone's real files.
using System;
using System.Globalization;
using System.IO;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object: here a plain disposable object.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public static class Long
    {
        /// <summary>Java's Long.parseLong: an optional sign and decimal digits.</summary>
        public static long ParseLong(string s)
        {
            if (s == null || !long.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value))
                throw new Exception("NumberFormatException: For input string: \"" + s + "\"");
            return value;
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Gives the owner read permission; false when the file does not exist.</summary>
        public bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(AbsolutePath) && !Directory.Exists(AbsolutePath))
                return false;
            if (OperatingSystem.IsWindows())
                return true;
            var mode = System.IO.File.GetUnixFileMode(AbsolutePath);
            mode = readable ? mode | UnixFileMode.UserRead : mode & ~UnixFileMode.UserRead;
            System.IO.File.SetUnixFileMode(AbsolutePath, mode);
            return true;
        }
    }
}

namespace Java.Interop
{
    // The app imports this namespace (VideoMediaFormat.cs) without using a type from it; this
    // internal marker only makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}
