/*
 * Application root that holds process-wide static state: the signed-in teacher and school with
 * their edition flags, lazily resolved storage folders, hand-off fields for shared files and
 * copied messages, and version strings. The constructor registers the component license, loads the
 * XAML resources, opens the database and shows the login page. SetTeacher is the way to change the
 * current teacher: it loads the matching school, derives the edition flags and raises
 * OnTeacherChanged so listeners can refresh.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using KidsBookTeacher.Pages;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using Syncfusion.Licensing;
using KidsBookTeacher.Helpers;

using Plugin.PushNotification;
using Dortatro.Media;
using Xamarin.Forms.Xaml;
using System.Linq.Expressions;

namespace KidsBookTeacher
{
	public partial class App : Xamarin.Forms.Application
    {
        public static bool isInBackground = false;

        public static SharedFileTypeEnum SharedFileType;
        public static Dortatro.Media.PickedFileData SharedPickedFile = null;
        public static KidsBookTeacher.Model.Message CopiedMessage = null;
        public static bool ShowSharedFileMessage = false;
        private static string _thumbsfolderpath;

        public static string ProfilePhotoFolder { get; set; }
        private static string _photofolderpath { get; set; }
        private static string _documentsfolderpath { get; set; }

        /// <summary>
        /// The platform implementation is resolved once through DependencyService and cached; each
        /// folder path getter below depends on it.
        /// </summary>
        private static IImageResizer _imagetool = null;
        public static IImageResizer imagetool
        {
            get
            {
                if (_imagetool == null)
                {
                    _imagetool = DependencyService.Get<IImageResizer>();
                }
                return _imagetool;
            }
        }
        /// <summary>
        /// Each folder path is asked of the image tool on first read and then cached. If the tool
        /// returns null, it is asked again on the next read.
        /// </summary>
        public static string ThumbsFolderPath
        {
            get
            {
                if (_thumbsfolderpath == null)
                {
                    _thumbsfolderpath = imagetool.getFolder(FolderTypeEnum.THUMBNAIL);                    
                }
                return _thumbsfolderpath;
            }
        }
        public static string PhotoFolderPath
        {
            get
            {
                if (_photofolderpath == null)
                {
                    _photofolderpath = imagetool.getFolder(FolderTypeEnum.PHOTO);
                }
                return _photofolderpath;
            }
        }
        public static string DocumentFolderPath
        {
            get
            {
                if (_documentsfolderpath == null)
                {
                    _documentsfolderpath = imagetool.getFolder(FolderTypeEnum.DOCUMENTS);
                }
                return _documentsfolderpath;
            }
        }
        #region public static MainPage MainPage
        /// <summary>
        /// Returns 2 on Android and 1 on any other platform.
        /// </summary>
        public static int OS
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }

        }


        public static string AppVersion;
        /// <summary>
        /// With AppVersion "12" this yields "5.0.12"; DisplayAppVersion adds the product prefix to
        /// the same number.
        /// </summary>
        public static string MainAppVersion
        {
            get
            {
                return "5.0." + AppVersion;
            }
        }
        public static string DisplayAppVersion
        {
            get
            {
                return "Dortatro® Teacher 5.0." + AppVersion;
            }
        }
        public static string DeviceInfo;
        /// <summary>
        /// Queries the database on every read. Rows with the highest Selected value come first, and
        /// the result is null when the table is empty.
        /// </summary>
        public static Teacher CurrentSQLTeacher
        {
            get
            {
                var dbmanager = DBManager.getDB();
                return dbmanager.Database.Table<Teacher>().OrderByDescending(x => x.Selected).FirstOrDefault();
            }
        }
        public static Teacher CurrentTeacher { get; protected set; }
        public static School CurrentSchool { get; protected set; }

        public static bool AdvancedOrPremiumEdition { get; protected set; }
        public static bool PremiumEdition { get; protected set; }
        /// <summary>
        /// Only the teacher and school are cleared; AdvancedOrPremiumEdition and PremiumEdition
        /// keep their last values.
        /// </summary>
        public static void ClearTeacher()
        {
            CurrentTeacher = null;
            CurrentSchool = null;

        }

        public static void SetTeacher(Teacher teacher)
        {
            CurrentTeacher = teacher;
            if (teacher != null)
            {
                // The school is found by matching its ID against the teacher's SchoolID, and the
                // result is null if no row matches.
                CurrentSchool = DBManager.getDB().Database.Table<School>().Where(i => i.ID == teacher.SchoolID).FirstOrDefault();
                if (CurrentSchool != null)
                {
                    // ADVANCED sets only the first flag, while PREMIUM sets both. The flags are
                    // updated only when a school was found.
                    AdvancedOrPremiumEdition = CurrentSchool.Edition == EditionsEnum.ADVANCED || CurrentSchool.Edition == EditionsEnum.PREMIUM;
                    PremiumEdition = CurrentSchool.Edition == EditionsEnum.PREMIUM;
                }

                // Raised only for a non-null teacher, with null sender and arguments.
                if (OnTeacherChanged != null)
                {
                    OnTeacherChanged(null, null);
                }
            }
        }

        public static Xamarin.Forms.NavigationPage Navigation;
        /// <summary>
        /// A public delegate field rather than an event, so any code can invoke it or replace the
        /// existing handlers.
        /// </summary>
        public static EventHandler OnTeacherChanged;
        #endregion
        public App()
        {
            // Registered first, before the XAML resources and any page are created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();

            // The database is opened before the login page is built, so pages that query it find
            // it ready.
            DBManager.getDB(); //Initialize DB
            MainPage = LoginPage.Instance();
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

    }
}
