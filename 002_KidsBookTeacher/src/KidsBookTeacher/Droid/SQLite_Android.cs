/*
 * Provides Android SQLite access for shared code. It opens a read-write connection to the current
 * database in the personal folder and reads the first teacher's credentials from an older database
 * file if present.
 */
using KidsBookTeacher.Database;
using SQLite;
using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(KidsBookTeacher.Droid.SQLite_Android))]

namespace KidsBookTeacher.Droid {
	public class SQLite_Android : ISQLite {

		#region Public Methods
		public SQLiteConnection GetConnection() {
			var sqliteFilename = "dortatro5.db3";
			var path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), sqliteFilename);
			// Create makes the file on first use, and FullMutex serializes use of the connection
			// across threads. The final true stores DateTime values as ticks.
			return new SQLite.SQLiteConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite,true);
		}
		public Tuple<string, string> GetOldTeacher() {
			Tuple<String, String> retVal = null;
			var sqliteFilename = "dortatro4.db3";
			var path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), sqliteFilename);
			if (File.Exists(path)) {
				SQLiteConnection conn = null;
				try {
					conn=new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly,true);
					// LIMIT 1 without ORDER BY takes whichever row SQLite returns first. The two
					// separate queries are not tied to the same row by any key. With an empty
					// table both values come back null.
					var username=conn.ExecuteScalar<string>("SELECT  Username FROM Teacher LIMIT 1");
					var password = conn.ExecuteScalar<string>("SELECT  Password FROM Teacher LIMIT 1");
					retVal=new Tuple<string, string>(username,password);
				}
				finally {
					if (conn != null) {
						conn.Close();
					}
				}
			}
			// Null when the old file does not exist. Errors from opening or querying propagate,
			// but only after the connection has been closed.
			return retVal;
		}
		#endregion

	}
}
