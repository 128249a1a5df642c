using System;
using SQLite;

namespace KidsBookTeacher.Database
{
    /// <summary>Platform access to the app's database file.</summary>
    public interface ISQLite
    {
        SQLiteConnection GetConnection();

        /// <summary>Username and password of the older database file, or null when there is none.</summary>
        Tuple<string, string> GetOldTeacher();
    }
}
