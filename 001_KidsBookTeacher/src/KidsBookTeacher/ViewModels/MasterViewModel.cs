/*
 * Keeps the teacher-wide context as one shared instance: the school's option lists parsed from
 * JSON, which group or student property is selected, and the side menu built from these.
 * LoadTeacherSettings runs at construction and whenever a teacher is set. It picks a starting
 * group and assigns CurrentGroup, whose setter rebuilds the menu through LoadData and notifies
 * listeners such as GroupViewModel. Documents are listed from the database, checked against their
 * stored hash, downloaded when stale and opened by content type. New-message notifications are
 * passed to MessagingViewModel after a school check on the student.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Helpers;
using KidsBookTeacher.Model;
using KidsBookTeacher.PictureGallery;
using Dortatro.Media;
using Dortatro.Utils;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = KidsBookTeacher.Model.MenuItem;

namespace KidsBookTeacher.ViewModels
{
    class MasterViewModel : BaseViewModel
    {
        static MasterViewModel _instance;
        /// <summary>
        /// _groupType says whether _currentgroup or _currentproperty is the active selection; the
        /// other one keeps its last value.
        /// </summary>
        GroupType _groupType;
        string _currentGroupName;
        Group _currentgroup;
        int _currentproperty;
        Student _currentstudent;

        public static MasterViewModel Instance
        {
            get
            {
                if(_instance == null) _instance = new MasterViewModel();
                return _instance;
            }
        }
        public Teacher CurrentTeacher { get { return App.CurrentTeacher; } }
        public School CurrentSchool { get { return App.CurrentSchool; } }
        public NotifyList<MenuItem> MenuItems { get; protected set; }
        public List<Group> Groups { get; protected set; }
        public GroupType groupType
        {
            get { return _groupType; }
            set { _groupType = value; OnPropertyChanged("IsStandardGroup"); }
        }
        public bool IsStandardGroup
        {
            get { return _groupType == GroupType.Group; }
        }
        public String CurrentGroupName
        {
            get { return _currentGroupName; }
            set { _currentGroupName = value; OnPropertyChanged(); }
        }
        public Group CurrentGroup
        {
            get { return _currentgroup; }
            // groupType must be set before LoadData, because the menu leaves out the group that is
            // current in Group mode. The CurrentGroup notification then makes GroupViewModel
            // reload its students.
            set { _currentgroup = value; groupType = GroupType.Group; LoadData(); OnPropertyChanged(); }
        }
        public int CurrentProperty
        {
            get { return _currentproperty; }
            // The value is a 1-based index into StudentProperties. This setter raises CurrentGroup
            // rather than its own name, and CurrentGroup is the event GroupViewModel listens to
            // for reloading.
            set { _currentproperty = value; groupType = GroupType.Property; LoadData(); OnPropertyChanged("CurrentGroup"); }
        }
        public Student CurrentStudent
        {
            get { return _currentstudent; }
            set { _currentstudent = value; OnPropertyChanged(); }
        }
        public List<string> FoodMenuTypes { get; protected set; }
        /// <summary>
        /// These lists are static and shared, but the instance method LoadTeacherSettings replaces
        /// them each time a teacher is set.
        /// </summary>
        public static List<string> AttitudeValues { get; protected set; }
        public static List<string> ActivityValues { get; protected set; }
        public static List<string> BottleValues { get; protected set; }
        public static List<string> PooValues { get; protected set; }
        public static string[] CustomAlerts { get; protected set; }
        public static List<string> StudentProperties { get; protected set; }

        private MasterViewModel()
        {
            // MenuItems must exist before LoadTeacherSettings runs, because setting CurrentGroup
            // there runs LoadData, which clears and fills this list.
            MenuItems = new NotifyList<MenuItem>();
            LoadTeacherSettings();

            // Subscribe to notifications
            MessagingCenter.Subscribe<string, string>(this, "NewMessageNotif", async (sender, arg) =>
            { 
                // Check if message is in same school, to avoid receiving notifications from other schools
                Student student = null;
                if (arg != null)
                {
                    // The argument is the student ID as text, and Int32.Parse throws if it is not
                    // a number. The lookup also requires the teacher's school, so a student from
                    // another school leaves student null, the same as a notification with no
                    // argument.
                    int studentid = Int32.Parse(arg);
                    student = DBManager.getDB().Database.Table<Student>().Where(x => (x.ID == studentid) && (x.SchoolID == CurrentTeacher.SchoolID)).FirstOrDefault();
                }
                await MessagingViewModel.DownloadNewMessages(student);
            });

            // Subscribe to teacher changes
            App.OnTeacherChanged += (sender, e) =>
            {
                // Nothing is reloaded when the teacher is cleared. CurrentTeacher and
                // CurrentSchool read through to App, so their change notifications are raised by
                // hand.
                if (App.CurrentTeacher != null)
                {
                    LoadTeacherSettings();
                    OnPropertyChanged("CurrentTeacher");
                    OnPropertyChanged("CurrentSchool");
                }
            };
        }

        public void LoadTeacherSettings()
        {
            School school = CurrentSchool;

            // Load attitude
            AttitudeValues = JsonConvert.DeserializeObject<string[]>(school.AttitudeValues).ToList();
            // A placeholder goes in at index 0 of the attitude and activity lists, so the school's
            // own values start at index 1; the food menu and alert lists get no placeholder.
            AttitudeValues.Insert(0, "<Sin Valor>");

            // Load Activity
            ActivityValues = JsonConvert.DeserializeObject<string[]>(school.ActivityValues).ToList();
            ActivityValues.Insert(0, "<Sin Valor>");

            // Load FoodMenu
            FoodMenuTypes = JsonConvert.DeserializeObject<string[]>(school.FoodMenuTypes).ToList();

            // Load alert messages
            CustomAlerts = JsonConvert.DeserializeObject<string[]>(school.CustomAlerts);

            // Load student's properties
            StudentProperties = JsonConvert.DeserializeObject<string[]>(school.StudentProperties).ToList();

            // Load Bottle 
            BottleValues = new List<string>();
            // Twenty fixed amounts in 15 ml steps: i = 0 gives "0 ml" and i = 19 gives "285 ml".
            for (int i = 0; i < 20; i++) BottleValues.Add(string.Format("{0} ml", i * 15));

            // Get correct group
            Group group = null;
            // The teacher's own group is used only if it exists and is not frozen. Otherwise the
            // first non-frozen group of the school by name is used, or null if there is none.
            if (App.CurrentTeacher.GroupID.HasValue)
            {
                group = DBManager.getDB().Database.Table<Group>().Where(i => !i.Frozen && (i.ID == App.CurrentTeacher.GroupID)).FirstOrDefault();
            }
            if (group == null)
            {
                group = DBManager.getDB().Database.Table<Group>().Where(i => (i.SchoolID == App.CurrentTeacher.SchoolID) && !i.Frozen).OrderBy(i => i.Name).FirstOrDefault();
            }

            groupType = GroupType.Group;
            // Assigning CurrentGroup also runs LoadData and raises CurrentGroup, so the menu and
            // the student list follow the chosen group.
            CurrentGroup = group;
        }

        public void LoadData()
        {
            MenuItems.Clear();

            List<Group> allgroups = DBManager.getDB().Database.Table<Group>().Where(i => (i.SchoolID == App.CurrentTeacher.SchoolID) && !i.Frozen).OrderBy(i=>i.Name).ToList();
            // Teachers with AccessAllGroups see every non-frozen group of the school; other
            // teachers get only the groups whose ID appears in the comma-separated TeacherGroups
            // text.
            if (App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.AccessAllGroups))
            {
                Groups = allgroups;
            }
            else
            {
                List<string> teachergroups = new List<string>(App.CurrentTeacher.TeacherGroups.Split(','));
                List<Group> groups = new List<Group>();
                foreach (Group group in allgroups)
                {
                    // IDs are compared as exact strings, so an entry matches only the ID's plain
                    // decimal text. The name order of allgroups is kept.
                    if (teachergroups.Contains(group.ID.ToString()))
                    {
                        groups.Add(group);
                    }
                }
                Groups = groups;
            }

            // The group being viewed is left out of the menu while in Group mode; in property mode
            // every group is listed, red when it has new private messages and green otherwise.
            foreach (Group group in Groups)
            {
                // generate groups list
                if (!((groupType == GroupType.Group) && (group.ID == CurrentGroup.ID)))
                {
                    MenuItem menugroup = new MenuItem(group.Name, group.Name, "", "ic_group", MenuItem.MenuItemTypeEnum.Group, group.HasNewMessages, group.HasNewPrivateMessages ? Color.Red : Color.Green);
                    menugroup.AssociatedGroup = group;
                    MenuItems.Add(menugroup);
                }
            }
            MenuItems.Add(new MenuItem("", "", "", "", MenuItem.MenuItemTypeEnum.Separator));

            bool emitsep = false;
            // Property items are numbered from 1 to match CurrentProperty. With three properties
            // and property 2 current, items 1 and 3 are added and emitsep ends up true.
            for (int i = 1; i <= StudentProperties.Count(); i++)
            {
                if (!((groupType == GroupType.Property) && (i == CurrentProperty)))
                {
                    MenuItem menugroup = new MenuItem(StudentProperties[i - 1], StudentProperties[i - 1], "", "ic_group2", MenuItem.MenuItemTypeEnum.StudentProperty);
                    menugroup.StudentProperty = i;
                    MenuItems.Add(menugroup);
                    emitsep = true;
                }
            }
            // The separator after the properties is added only when at least one property item was
            // emitted, so no two separators end up back to back.
            if (emitsep) MenuItems.Add(new MenuItem("", "", "", "", MenuItem.MenuItemTypeEnum.Separator));

            // Add other MenuItems
            MenuItems.Add(new MenuItem("EVENTS", "Eventos", "", "ic_event", MenuItem.MenuItemTypeEnum.MenuOption));
            MenuItems.Add(new MenuItem("FOODMENU", "Menú comida", "", "ic_restaurant2", MenuItem.MenuItemTypeEnum.MenuOption));
            MenuItems.Add(new MenuItem("DOCUMENTS", "Documentos", "", "ic_file_document2", MenuItem.MenuItemTypeEnum.MenuOption));
            MenuItems.Add(new MenuItem("", "", "", "", MenuItem.MenuItemTypeEnum.Separator));
            // Time registration appears only when the school registers teacher times, the
            // teacher's registration type is not TeacherDoesntRegister, and the teacher holds the
            // RegisterFromOwnDevice permission.
            if (CurrentSchool.RegisterTeacherTimes && (CurrentTeacher.RegisterTimesType != RegisterHoursTypeEnum.TeacherDoesntRegister) && App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.RegisterFromOwnDevice))
            {
                MenuItems.Add(new MenuItem("TIMEREG", "Registro horario", "", "ic_clock", MenuItem.MenuItemTypeEnum.MenuOption));
            }
            MenuItems.Add(new MenuItem("SETTINGS", "Ajustes", "", "ic_settings", MenuItem.MenuItemTypeEnum.MenuOption));
            MenuItems.Add(new MenuItem("HELP", "Ayuda y sugerencias", "", "ic_help", MenuItem.MenuItemTypeEnum.MenuOption));
            MenuItems.Add(new MenuItem("ABOUT", "Acerca de...", "", "ic_info", MenuItem.MenuItemTypeEnum.MenuOption));

            // Disgregation line and exit menu
            MenuItems.Add(new MenuItem("", "", "", "", MenuItem.MenuItemTypeEnum.Separator));
            MenuItems.Add(new MenuItem("CLOSE", "Cerrar sesión", "", "ic_exit_to_app", MenuItem.MenuItemTypeEnum.MenuOption));

            MenuItems.Notify();
        }

        public List<Document> GetDocuments()
        {
            // Returns only the named, non-deleted documents of the current school; documents tied
            // to a group are left out.
            return DBManager.getDB().Database.Table<Document>().Select(i => i).Where(x => (!x.Deleted) && (x.Name != null) && (x.DocType == DocumentType.Document) && (x.SchoolID == CurrentSchool.ID) && (!x.GroupID.HasValue)).ToList();
        }

        public bool IsDocumentUpToDate(Document document)
        {
            // A document counts as current when the SHA-1 of its local file, named by its ID plus
            // the extension for its content type, equals the stored Hash.
            return Hashes.SHA1(System.IO.Path.Combine(App.imagetool.getFolder(FolderTypeEnum.DOCUMENTS), document.ID.ToString() + DocumentUtils.GetFileExtension(document.ContentType))) == document.Hash;
        }

        public async Task<bool> DownloadDocument(WebAPI api, Document document, CancellationTokenSource cts)
        {
            using (HttpResponseMessage response = await api.getAPI.GetDocument(document.ID))
            {
                // Only a 200 OK response is saved; any other status or a null response returns
                // false without writing a file.
                if ((response != null) && (response.StatusCode == HttpStatusCode.OK))
                {
                    string filename = System.IO.Path.Combine(App.DocumentFolderPath, document.ID.ToString() + DocumentUtils.GetFileExtension(document.ContentType));
                    using (var content = await response.Content.ReadAsStreamAsync())
                    {
                        await Dortatro.Utils.StreamUtils.SaveStreamToFile(filename, content, cts.Token);
                    }
                    return true;
                }
            }
            return false;
        }

        public async Task OpenDocument(Document document)
        {
            // URL documents are not files: their InlineContent opens in the browser, with no
            // download or hash check.
            if (document.ContentType == MessageContentType.URL)
            {
                await Browser.OpenAsync(document.InlineContent);
            }
            else if (!IsDocumentUpToDate(document))
            {
                CancellationTokenSource cts = new CancellationTokenSource();

                // The dialog's cancel button calls cts.Cancel, and that token is passed through
                // DownloadDocument to the file save.
                var config = new ProgressDialogConfig()
                    .SetTitle("")
                    .SetIsDeterministic(false)
                    .SetMaskType(MaskType.Clear)
                    .SetCancel("Cancelar", cts.Cancel);

                using (IProgressDialog dlg = UserDialogs.Instance.Progress(config))
                {
                    if (WebAPI.CheckConnection(showmessage: true))
                    {
                        try
                        {
                            using (WebAPI api = new WebAPI())
                            {
                                // The file is opened only after a successful download; a false
                                // result closes the dialog with nothing shown.
                                if (await DownloadDocument(api, document, cts))
                                {
                                    await InternalOpenDocument(document);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // On any error the dialog is hidden and the message from
                            // WebAPI.GetExceptionMessage is shown in an alert.
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
                        }
                    }
                }
            }
            else
            {
                await InternalOpenDocument(document);
            }
        }

        async Task InternalOpenDocument(Document document)
        {
            string filename = System.IO.Path.Combine(App.DocumentFolderPath, document.ID.ToString() + DocumentUtils.GetFileExtension(document.ContentType));
            // Documents, HTML, video and audio go to the platform file opener; every other content
            // type is shown as a photo in the zoom viewer.
            if ((document.ContentType == MessageContentType.Document) || (document.ContentType == MessageContentType.HTML) || (document.ContentType == MessageContentType.Video) || (document.ContentType == MessageContentType.Audio))
            {
                App.imagetool.OpenFile(filename);
            }
            else
            {
                await ZoomViewerPage.OpenPhoto(filename);
            }
        }
    }
}
