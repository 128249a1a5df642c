/*
 * Opens the app's SQLite database once per test process through the head's SQLite_Android and
 * DBManager. It lives inside a fresh temporary folder that is deleted when the process exits.
 */
using System;
using System.IO;
using KidsBookTeacher.Database;
using SQLite;

namespace KidsBookTeacher.Tests
{
    /// <summary>The app's own database (SQLite_Android) in this process, in a phone folder of its own.</summary>
    static class AppDatabase
    {
        static readonly Lazy<SQLiteConnection> database = new Lazy<SQLiteConnection>(() =>
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            var dir = Path.Combine(Path.GetTempPath(), "kidsbook-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Documents"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(dir, true);
            // HOME points at that folder only while the connection is made, and the finally puts
            // it back even if that fails. Lazy then rethrows the same failure on every Open.
            Environment.SetEnvironmentVariable("HOME", dir);
            try
            {
                Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
                Xamarin.Forms.DependencyService.Register<ISQLite, KidsBookTeacher.Droid.SQLite_Android>();
                return DBManager.getDB().Database;
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        });

        public static SQLiteConnection Open() => database.Value;
    }
}
