/*
 * Holds a single SQLite connection for the app, obtained through the platform ISQLite service, and
 * creates every model table on the first getDB call.
 */
using SQLite;
using Xamarin.Forms;
using KidsBookTeacher.Model;

namespace KidsBookTeacher.Database
{
    /// <summary>The app's one database connection, with its tables created on first use.</summary>
    public class DBManager
    {
        /// <summary>
        /// Stays null until the first getDB call builds the instance.
        /// </summary>
        static DBManager _instance;

        public SQLiteConnection Database { get; }

        /// <summary>
        /// Private, so only getDB can build the manager; CreateTable makes each model's table when
        /// it does not exist yet.
        /// </summary>
        DBManager()
        {
            Database = DependencyService.Get<ISQLite>().GetConnection();
            Database.CreateTable<Teacher>();
            Database.CreateTable<School>();
            Database.CreateTable<Group>();
            Database.CreateTable<Student>();
            Database.CreateTable<CalendarEvent>();
            Database.CreateTable<FoodMenu>();
            Database.CreateTable<DeletedMessage>();
            Database.CreateTable<Document>();
            Database.CreateTable<Report>();
            Database.CreateTable<Report_Base>();
            Database.CreateTable<Message>();
            Database.CreateTable<ModelStatus>();
        }

        /// <summary>
        /// The first call opens the connection and creates the tables; every later call returns the
        /// same instance.
        /// </summary>
        public static DBManager getDB()
        {
            if (_instance == null)
            {
                _instance = new DBManager();
            }
            return _instance;
        }
    }
}
