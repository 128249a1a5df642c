/*
 * Provides the teacher login screen. It fills the sign-in fields from a locally stored teacher,
 * logs in on its own when a stored password hash exists, and syncs school data from the web API
 * into the local database before replacing the app's main page. Control runs from OnAppearing or
 * the login button to OnClick, which checks storage permission. DoLogin then hashes the password,
 * shows a progress dialog and checks the connection. UpdateFromServer follows: it gets the teacher
 * record, sends a status key, applies the server's changes in one transaction, then fetches photos
 * and messages. Finally the app opens device registration, onboarding or the master page. The
 * _password field carries the hash from OnAppearing into DoLogin, and the three visibility
 * properties reach the XAML through BindingContext = this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dortatro;
using Dortatro.Pages;
using Dortatro.Utils;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using KidsBookTeacher.Utils;
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using Refit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using System.Threading;
using Syncfusion.XForms.TextInputLayout;

namespace KidsBookTeacher.Pages
{
    /// <summary>
    /// Page de login
    /// </summary>
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private static LoginPage _instance;

        /// <summary>
        /// Lazily creates a single shared page on first call and returns that same instance on
        /// every later call.
        /// </summary>
        public static LoginPage Instance()
        {
            if (_instance is null)
            {
                _instance = new LoginPage();
            }
            return _instance;
        }

        private bool _isUsernameEditorVisible;
        private bool _isPasswordEditorVisible;
        private bool _isLoginButtonVisible;
        /// <summary>
        /// These three properties raise PropertyChanged only when the value actually changes, so
        /// bound editors and the button refresh only on real transitions. They can be set only from
        /// inside the page.
        /// </summary>
        public bool IsUsernameEditorVisible
        {
            get => _isUsernameEditorVisible;
            private set
            {
                if (_isUsernameEditorVisible != value)
                {
                    _isUsernameEditorVisible = value;
                    OnPropertyChanged(nameof(IsUsernameEditorVisible));
                }
            }
        }
        public bool IsPasswordEditorVisible
        {
            get => _isPasswordEditorVisible;
            private set
            {
                if (_isPasswordEditorVisible != value)
                {
                    _isPasswordEditorVisible = value;
                    OnPropertyChanged(nameof(IsPasswordEditorVisible));
                }
            }
        }
        public bool IsLoginButtonVisible
        {
            get => _isLoginButtonVisible;
            private set
            {
                if (_isLoginButtonVisible != value)
                {
                    _isLoginButtonVisible = value;
                    OnPropertyChanged(nameof(IsLoginButtonVisible));
                }
            }
        }
        /// <summary>
        /// Holds the SHA-256 hash of the password, not the typed text. It starts empty, and DoLogin
        /// refuses to proceed while it is empty.
        /// </summary>
        private string _password = "";
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Prefills the form from the current stored teacher, or else from the tuple returned by
        /// ISQLite.GetOldTeacher. When a non-empty stored password is available, it hides the
        /// inputs and starts the login immediately.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var teacher = App.CurrentSQLTeacher;

            if (teacher != null)
            {
                UserEntry.Text = teacher.Username;
                PasswordEntry.Text = "";
                LabelEntry.Text = UserEntry.Text;
                IsUsernameEditorVisible = false;
                // RememberPassword defaults to true when never set. DoLogin stores the user's
                // toggle here only when the password editor was shown.
                if (Preferences.Get("RememberPassword", true) && teacher.Password != null && teacher.Password.Length > 0)
                {
                    _password = teacher.Password;
                    IsPasswordEditorVisible = false;
                    IsLoginButtonVisible = false;
                    // PasswordEntry was just cleared, so DoLogin falls back to the stored hash in
                    // _password instead of hashing typed text.
                    OnClick(null, null);
                }
                else
                {
                    IsPasswordEditorVisible = true;
                    IsLoginButtonVisible = true;
                }
            }
            else
            {
                // Item1 is used as the username and Item2 as the stored password. A blank Item1
                // means there is nothing to prefill, so the full form is shown.
                Tuple<string, string> oldteacher = DependencyService.Get<ISQLite>().GetOldTeacher();
                if (oldteacher != null && !string.IsNullOrWhiteSpace(oldteacher.Item1))
                {
                    UserEntry.Text = oldteacher.Item1;
                    PasswordEntry.Text = "";
                    IsUsernameEditorVisible = false;
                    LabelEntry.Text = UserEntry.Text;
                    if (oldteacher.Item2 != null && oldteacher.Item2.Length > 0)
                    {
                        _password = oldteacher.Item2;
                        IsPasswordEditorVisible = false;
                        IsLoginButtonVisible = false;
                        OnClick(null, null);
                    }
                    else
                    {
                        IsPasswordEditorVisible = true;
                        IsLoginButtonVisible = true;
                    }
                }
                else
                {
                    IsUsernameEditorVisible = true;
                    IsPasswordEditorVisible = true;
                    IsLoginButtonVisible = true;
                }
            }
        }

        /// <summary>
        /// On iOS only, moves the cursor of both entries to the start and clears any selection when
        /// the page goes away.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Device.RuntimePlatform == "iOS")
            {
                UserEntry.CursorPosition = 0;
                UserEntry.SelectionLength = 0;

                PasswordEntry.CursorPosition = 0;
                PasswordEntry.SelectionLength = 0;
            }
        }

        /// <summary>
        /// On Android the stack is made 10% taller than the space the page receives. For example, a
        /// height of 800 gives a HeightRequest of 880.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Device.RuntimePlatform == "Android")
            {
                stack.HeightRequest = height * 1.1;
            }
        }

        /// <summary>
        /// Also runs with null arguments from OnAppearing for auto-login. Without storage
        /// permission, no login is attempted and nothing else happens.
        /// </summary>
        async void OnClick(object sender, EventArgs e)
        {
            if (await PermissionChecker.HasPermission(Permission.Storage))
                await DoLogin();
        }

        async Task DoLogin()
        {
            // Typed text wins and is hashed. An empty or null entry keeps the hash already in
            // _password, which is what makes auto-login work.
            _password = PasswordEntry.Text != null && PasswordEntry.Text != "" ? Hashes.SHA256Encrypt(PasswordEntry.Text) : _password;
            var username = UserEntry.Text;

            if (username != null && username.Length > 0 && _password.Length > 0)
            {
                // Dialog
                var cts = new CancellationTokenSource();
                // The Cancel button only sets cts, and the token is not passed to any call, so
                // cancelling has an effect only at the check after the sync attempt.
                var config = new ProgressDialogConfig()
                    .SetTitle("")
                    .SetIsDeterministic(false)
                    .SetMaskType(MaskType.Clear)
                    .SetCancel("Cancelar", cts.Cancel);

                // WebAPI.Username and WebAPI.Password are assigned before any request is made, so
                // WebAPI calls made during this login carry them.
                WebAPI.Username = username;
                WebAPI.Password = _password;

                // Disposing the dialog at the end of the using block hides it on every path that
                // leaves this block.
                using (var dlg = UserDialogs.Instance.Progress(config))
                {
                    if (WebAPI.CheckConnection(true))
                    {
                        try
                        {
                            if (await UpdateFromServer())
                            {
                                // App.CurrentTeacher is read here after UpdateFromServer has
                                // called App.SetTeacher on its successful paths.
                                if( App.CurrentTeacher.AccountType == TeacherAccountType.RegisteringDevice)
                                {
                                    // Navigation and control changes are posted to the main
                                    // thread. The lambda runs later, outside this awaited flow.
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        UserEntry.IsEnabled = false;
                                        PasswordEntry.Text = "";
                                        NavigationPage navigationPage = new NavigationPage(TeacherSelPage.Instance());
                                        Application.Current.MainPage = navigationPage;
                                        App.Navigation = navigationPage;
                                    });
                                }
                                else
                                { 
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        UserEntry.IsEnabled = false;
                                        PasswordEntry.Text = "";
                                        // The master/group flow continues only if the teacher's
                                        // school has at least one group that is not frozen.
                                        bool hasGroups = DBManager.getDB().Database.Table<Group>().
                                            Where(i => i.SchoolID == App.CurrentTeacher.SchoolID && !i.Frozen).Any();
                                        MasterViewModel master = MasterViewModel.Instance;

                                        if (hasGroups)
                                        {
                                            GroupViewModel vm = GroupViewModel.Instance;
                                            // The pupil list binds to the current group, which
                                            // exists only when the school has an active group.
                                            GroupPage.Instance().BindingContext = vm;
                                            // Onboarding is skipped when both preferences already
                                            // equal "1". The return leaves only this lambda.
                                            if (Preferences.Get("TermsAndConditions", "") == "1" && Preferences.Get("OnBoarding", "") == "1")
                                            {
                                                Application.Current.MainPage = new Xamarin.Forms.NavigationPage(MasterPage.Instance());
                                                return;
                                            }

                                            OnboardingItem[] onboardingItems =
                                            {
                                                new OnboardingItem("ob1.png", "Descubre las posibilidades","Gestiona cómodamente el día a día de tus alumnos con dortatro, dispones de un informe diario lleno de funcionalidades: alimentación, actitud, actividad, aseo, sueño, alertas, mensaje del día… ¡y mucho más!"),
                                                new OnboardingItem("ob2.png", "Eventos y actividades","Publica toda la información sobre los acontecimientos y noticias relacionados con la actividad educativa del aula o del centro: días festivos, reuniones, evaluaciones, fiestas escolares, etc."),
                                                new OnboardingItem("ob3.png","Mensajería avanzada","Dortatro permite el envío de fotografías de alta calidad, documentos pdf y  vídeos, la difusión selectiva de mensajes, un canal privado de comunicación con la dirección, etc. También ayuda a preservar la privacidad."),
                                                new OnboardingItem("ob4.png", "Optimización del tiempo", "Comunícate de forma rápida y ágil con las familias gracias a los mensajes de difusión. Completa el informe diario en tiempo récord y con el mínimo esfuerzo usando el envío masivo y el asistente de comedor."),
                                                new OnboardingItem("ob5.png","Contacto y soporte","Ofrecemos atención permanente y personalizada. Nuestra plataforma está en constante evolución y mejora;  durante el curso, lanzamos múltiples actualizaciones de dortatro con vuestras propuestas.")
                                            };

                                            // Onboarding shows five fixed slides, and
                                            // OnFinishedBoarding decides where to go once they are
                                            // done.
                                            Application.Current.MainPage = new OnBoardingPage(onboardingItems, OnFinishedBoarding);
                                        }
                                        else
                                        {
                                            dlg.Hide();
                                            UserDialogs.Instance.Alert("El centro no tiene aulas o todas las aulas están inactivas\r\n\r\nDefina al menos un aula para continuar.", "Atención", null);

                                        }
                                    });
                                }

                            }
                        }
                        catch (Exception exc)
                        {
                            // Errors from UpdateFromServer land here, including the "Error en las
                            // comunicaciones" exception, a failed transaction and API failures.
                            // The message comes from WebAPI.GetExceptionMessage.
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(exc), "", "OK");
                            IsLoginButtonVisible = true;
                            // An HTTP 401 means the credentials were rejected, so the password
                            // editor is shown again, including after an auto-login with a stored
                            // hash.
                            if (exc is ApiException httpRequestException && httpRequestException.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                IsPasswordEditorVisible = true;
                            }
                        }
                        // Runs only after the sync attempt has returned or failed. It re-shows the
                        // login button if the user pressed Cancel during that time.
                        if (cts.IsCancellationRequested)
                        {
                            // User hit cancel
                            IsLoginButtonVisible = true;
                            return;
                        }

                    }
                    else
                    {
                        // With no connection nothing is sent, and only the login button comes
                        // back.
                        IsLoginButtonVisible = true;
                    }

                }

            }
            else
            {
                // Reached when the username is empty or when no password was typed and no stored
                // hash exists.
                UserDialogs.Instance.Alert("Debe escribir su usuario y contraseña", "", "OK");
            }
        }

        /// <summary>
        /// Called by the onboarding page at the end. Users who have not accepted the terms ("1" in
        /// TermsAndConditions) go to LegalPage instead of the master page.
        /// </summary>
        void OnFinishedBoarding(object Sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if( Preferences.Get("TermsAndConditions", "") == "1")
                { 
                    Application.Current.MainPage = new Xamarin.Forms.NavigationPage(MasterPage.Instance());
                }
                else
                {
                    Application.Current.MainPage = new LegalPage();
                }
            });
        }

        /// <summary>
        /// Returns false only when the server demands a compulsory update. Other failures throw to
        /// DoLogin. The steps run in a fixed order: local teacher, status key, server response,
        /// transaction, photos, teacher reload, messages, model status save.
        /// </summary>
        async Task<bool> UpdateFromServer()
        {

            string dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // On iOS the profile folder goes under Library, reached from Documents through "..".
            if (Device.RuntimePlatform == Device.iOS)
            {
                dir = Path.Combine(dir, "..", "Library");
            }

            App.ProfilePhotoFolder = Path.Combine(dir, "profiles");
            if (!Directory.Exists(App.ProfilePhotoFolder))
            {
                Directory.CreateDirectory(App.ProfilePhotoFolder);
            }

            SyncStatusDTO status;

            using (WebAPI api = new WebAPI())
            {
                // Si es la primera vez debemos ingresar el teacher
                Teacher teacher;
                // An empty Teacher table means no local teacher exists yet. The record is fetched
                // from the server and stored together with the current password hash.
                if (DBManager.getDB().Database.Table<Teacher>().Count() == 0)
                {
                    teacher = await api.getAPI.GetTeacher().ConfigureAwait(false);
                    if (teacher != null)
                    {
                        teacher.Password = _password;
                        DBManager.getDB().Database.Insert(teacher);
                    }
                    else
                    {
                        throw new Exception("Error en las comunicaciones");
                    }
                }
                else
                {
                    teacher = App.CurrentSQLTeacher;
                }

                // Teachers that are registering a device skip the whole data sync. The row is
                // reloaded from the database and made current.
                if (teacher.AccountType == TeacherAccountType.RegisteringDevice)
                {
                    App.SetTeacher(DBManager.getDB().Database.Table<Teacher>().Where(x => x.ID == teacher.ID).FirstOrDefault());
                    return true;
                }

                // Creates the MasterPage singleton on the main thread ahead of navigation.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MasterPage.Instance();
                });

                // multiple models
                DataModelManager modelmanager = new DataModelManager(teacher.SchoolID);
                modelmanager.AddTableType(typeof(School));
                modelmanager.AddTableType(typeof(Group));
                modelmanager.AddTableType(typeof(Student));
                modelmanager.AddTableType(typeof(CalendarEvent));
                modelmanager.AddTableType(typeof(FoodMenu));
                modelmanager.AddTableType(typeof(DeletedMessage));
                modelmanager.AddTableType(typeof(Document));
                modelmanager.AddTableType(typeof(Report), ReportViewModel.GetReportsStatus(teacher.SchoolID));
                var dkey = modelmanager.getStatus();

                await Task.Delay(50);

                status = new SyncStatusDTO
                {
                    Status = dkey,
                    AppVersion = App.AppVersion,
                    DeviceInfo = App.DeviceInfo,
                    OS = App.OS,
                    NotificationKey = PushNotificationListener.Push_Token
                };

                // The server answers with the teacher's current data plus the records that changed
                // relative to the status key.
                SyncTeacherDTO statuslist = await api.getAPI.GetTeacherStatus(status).ConfigureAwait(false);
                if (statuslist != null)
                {
                    // A compulsory update hides the loading indicator, asks the user to update,
                    // opens the store through RateApp and stops the login by returning false.
                    if (statuslist.VersionUpdate == VersionUpdateEnum.CompulsoryUpdate)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.Loading().Hide();
                        }
                        await UserDialogs.Instance.AlertAsync("Hay disponible una actualización obligatoria de la aplicación\r\n\r\nDebe descargarla desde su tienda de aplicaciones", "", "OK");
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            App.imagetool.RateApp();
                        });
                        return false;
                    }

                    if (!string.IsNullOrWhiteSpace(statuslist.AdminMessage))
                    {
                        // The stored key is the message text joined to today's date string. The
                        // same message therefore appears at most once per day, and a new message
                        // or a new day shows it again.
                        if (Preferences.Get("AdminMessage", "") != statuslist.AdminMessage + DateTime.Today.ToString())
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                            else
                            {
                                UserDialogs.Instance.Loading().Hide();
                            }
                            string message;
                            // The codes "1" and "2" map to fixed texts, and any other value is
                            // shown as sent.
                            switch (statuslist.AdminMessage)
                            {
                                case "1":
                                    message = "Le recordamos que tiene facturas pendientes de pago";
                                    break;
                                case "2":
                                    message = "SUBSCRIPCION DORTATRO A PUNTO DE CADUCAR\r\nTiene facturas pendientes que han superado el plazo de vencimiento máximo; para seguir usando dortatro sin interrupcion debe solventarse lo antes posible";
                                    break;
                                default:
                                    message = statuslist.AdminMessage;
                                    break;
                            }

                            await UserDialogs.Instance.AlertAsync(message, "", "OK");
                            Preferences.Set("AdminMessage", statuslist.AdminMessage + DateTime.Today.ToString());
                        }
                    }
                    
                    //Actualizamos los datos del Teacher
                    teacher.Name = statuslist.Teacher.Name;
                    teacher.GroupID = statuslist.Teacher.GroupID;
                    teacher.IsDirector = statuslist.Teacher.IsDirector;
                    teacher.Permissions = statuslist.Teacher.Permissions;
                    teacher.Notifications = statuslist.Teacher.Notifications;
                    teacher.FullName = statuslist.Teacher.FullName;
                    teacher.RegisterTimesType = statuslist.Teacher.RegisterTimesType;
                    teacher.TeacherGroups = statuslist.TeacherGroups;
                    // Stores the hash used for this successful login, so later auto-logins reuse
                    // it.
                    if( teacher.Password == "" || teacher.Password != _password)
                    {
                        teacher.Password = _password;
                    }
                    // The remember choice is recorded only when the user could see and fill the
                    // password field, not during auto-login.
                    if (IsPasswordEditorVisible)
                    {
                        Preferences.Set("RememberPassword", SavePassword.IsToggled);
                    }
                    DBManager.getDB().Database.Update(teacher);

                    // Actualizamos dentro de una transacción
                    if ( !statuslist.isEmpty() )
                    {
                        DBManager.getDB().Database.BeginTransaction();
                        try
                        {
                            InsertOrUpdate(statuslist.School);
                            InsertOrUpdate(statuslist.Students);
                            InsertOrUpdate(statuslist.Groups);
                            InsertOrUpdate(statuslist.CalendarEvents);
                            InsertOrUpdate(statuslist.FoodMenus);
                            InsertOrUpdate(statuslist.Documents);
                            InsertOrUpdate(statuslist.DeletedMessages);
                            ReportViewModel.ClearOldReportBase();
                            ReportViewModel.UpdateReports(statuslist.Reports, teacher.SchoolID);
                            DBManager.getDB().Database.Commit();
                        }
                        catch
                        {
                            DBManager.getDB().Database.Rollback();
                            throw;
                        }

                        // Comprobamos si hay fotos de perfil
                        if (statuslist.Students != null && statuslist.Students.Count > 0)
                        {
                            await DownloadPhotos(api, statuslist.Students);
                        }
                    }



                    // The teacher row is reloaded by ID so the app's current teacher matches what
                    // was just saved.
                    App.SetTeacher(DBManager.getDB().Database.Table<Teacher>().Where(x => x.ID == teacher.ID).FirstOrDefault());

                    ReportViewModel.UpdateStudentsStatus();

                    await MessagingViewModel.DownloadNewMessages(api, null,true);


                    // A recommended update is offered once per server-reported version.
                    // AdvicedUpdate is set whatever the user answers, so the same version is not
                    // offered again.
                    if (statuslist.VersionUpdate == VersionUpdateEnum.RecommendedUpdate &&
                        Preferences.Get("AdvicedUpdate", "") != statuslist.AppVersion)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.Loading().Hide();
                        }
                        var answer = await UserDialogs.Instance.ConfirmAsync(
                            "Hay disponible una nueva actualización de la aplicación\r\n\r\n¿ Desea descargarla ahora ?", "Aviso", "SI", "Más tarde");

                        if (answer)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                App.imagetool.RateApp();
                            });
                        }
                        Preferences.Set("AdvicedUpdate", statuslist.AppVersion);

                    }

                    // Borramos mensajes anteriores
                    MessagingViewModel.RemoveDeletedMessages();

                    // Long videos are enabled only when the current school's feature flags include
                    // LongVideo.
                    Dortatro.Media.MediaSettings.IsLongVideoEnabled = MasterViewModel.Instance.CurrentSchool.Features.HasFlag(SchoolFeaturesEnum.LongVideo);

                    // The model status is saved only after every earlier step succeeded, because
                    // an exception anywhere above skips this line.
                    modelmanager.SaveModelStatus();
                }
            }

            return true;
        }

        /// <summary>
        /// Compares Hashes.MD5 of the student's photo path with PhotoVersion and downloads the
        /// photo only when they differ. A non-OK or null response leaves any existing file
        /// untouched, while File.Create overwrites the old file. It returns true whatever happens
        /// to each photo.
        /// </summary>
        async Task<bool> DownloadPhotos(WebAPI api, List<Student> changed_students)
        {
            foreach (Student student in changed_students)
            {
                var fname = Path.Combine(App.ProfilePhotoFolder, student.ID.ToString() + ".jpg");
                if (Hashes.MD5(fname) != student.PhotoVersion)
                {
                    using (HttpResponseMessage response_photo = await api.getAPI.GetStudentPhoto(student.ID).ConfigureAwait(false))
                    {
                        if (response_photo != null && response_photo.StatusCode == HttpStatusCode.OK)
                        {
                            using (var stream = File.Create(fname))
                                await response_photo.Content.CopyToAsync(stream);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Null and empty lists are skipped. It returns true even if some rows were neither updated
        /// nor inserted, and each element goes to the object overload.
        /// </summary>
        public static bool InsertOrUpdate<T>(List<T> lst)
        {
            if (lst != null && lst.Count > 0)
            {
                foreach (T obj in lst)
                {
                    InsertOrUpdate(obj);
                }
            }
            return true;
        }

        /// <summary>
        /// Tries an update first. A result of 0 rows means no row has that key, so it inserts
        /// instead. For example, a new student not yet stored gives Update 0 and then Insert 1,
        /// which returns true.
        /// </summary>
        public static bool InsertOrUpdate(object obj)
        {
            int res = DBManager.getDB().Database.Update(obj);
            if (res == 0)
            {
                res = DBManager.getDB().Database.Insert(obj);
            }
            return res > 0;
        }

        /// <summary>
        /// Toggles between masked and visible password text.
        /// </summary>
        void OnViewPasswordClicked(object sender, EventArgs e)
        {
            PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        }
    }
}
