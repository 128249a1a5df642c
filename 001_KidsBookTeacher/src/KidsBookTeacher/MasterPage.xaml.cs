/*
 * Serves as the teacher app's navigation shell. One shared master-detail page turns menu taps into
 * detail pages, dialogs, logout, or changes to the current group or student property in
 * MasterViewModel. Detail pages are built on first use and kept in fields, so later taps push the
 * same instances. The account sheet switches between teacher rows in the local database. It can
 * also add another centre by briefly pointing the static WebAPI username at that centre, fetching
 * the teacher and storing it. Each switch or logout resets the session and replaces MainPage with
 * the login page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using KidsBookTeacher.Pages;
using KidsBookTeacher.Database;
using System.Collections.Generic;
using System.IO;

using Acr.UserDialogs;
using Xamarin.Essentials;
using KidsBook.WebAPI;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : MasterDetailPage
    {
        /// <summary>
        /// Shared instance. The constructor is private, so Instance() is the only way to obtain the
        /// page, and every call after the first returns the same object.
        /// </summary>
        static MasterPage _instance;
        /// <summary>
        /// Detail pages created on their first tap and reused afterwards, so their state carries
        /// over between visits.
        /// </summary>
        HomePage _homepage;
        AboutPage _aboutpage;
        SettingsPage _settingspage;
        FoodCalendarPage _foodpage;

        public static MasterPage Instance()
        {
            if (_instance == null)
            {
                _instance = new MasterPage();
            }
            return _instance;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Each time the page disappears it returns to Popover, so the menu next opens as an
            // overlay.
            MasterBehavior = MasterBehavior.Popover;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The binding context is set only once; later appearances keep whatever context is
            // already there.
            if (root.BindingContext == null)
            {
                root.BindingContext = MasterViewModel.Instance;
            }
            // Shares the detail navigation stack through App.Navigation on every appearance; the
            // cast throws if Detail is not a NavigationPage.
            App.Navigation = (NavigationPage)Detail;
        }

        private MasterPage()
        {
            InitializeComponent();

            // Dispatches first on MenuItemType and then on the item's ID string. Every branch
            // clears IsPresented so the menu closes before any navigation or dialog.
            ListViewMenu.ItemTapped += async (sender, e) => {
                Model.MenuItem menuitem = (Model.MenuItem)e.Item;

                if (menuitem.MenuItemType == Model.MenuItem.MenuItemTypeEnum.MenuOption)
                {
                    if (menuitem.ID == "EVENTS")
                    {
                        IsPresented = false;
                        if (_homepage == null)
                        {
                            _homepage = new HomePage();
                        }

                        await ((NavigationPage)Detail).PushAsync(_homepage, false);
                    }
                    else
                        if (menuitem.ID == "FOODMENU")
                    {
                        IsPresented = false;

                        if (_foodpage == null)
                        {
                            _foodpage = new FoodCalendarPage();
                        }
                        //Stack overflow patch
                        await Task.Yield();
                        await ((NavigationPage)Detail).PushAsync(_foodpage, false);

                    }
                    // Starts an if chain separate from the EVENTS/FOODMENU one above, so it is
                    // still evaluated after those branches; with distinct IDs none of its branches
                    // match then.
                    if (menuitem.ID == "DOCUMENTS")
                    {
                        IsPresented = false;
                        OnDocumentsClicked();
                    }
                    else
                        if (menuitem.ID == "SETTINGS")
                    {
                        IsPresented = false;
                        if (_settingspage == null)
                        {
                            _settingspage = new SettingsPage();
                        }

                        await ((NavigationPage)Detail).PushAsync(_settingspage, false);
                    }
                    else
                            if (menuitem.ID == "TIMEREG")
                    {
                        IsPresented = false;
                        // Opens time registration on the detail stack with two empty strings. The
                        // last flag is true only when the teacher's RegisterTimesType is
                        // RegisterWithGeoLocalization.
                        await RegisterTimesPage.Open(((NavigationPage)Detail).Navigation, "", "", App.CurrentTeacher.RegisterTimesType == RegisterHoursTypeEnum.RegisterWithGeoLocalization);
                    }
                    else
                                if (menuitem.ID == "HELP")
                    {
                        IsPresented = false;
                        //Launch email client
                        try
                        {
                            // The subject tag is the first character of the Teacher enum name
                            // followed by the teacher ID in hexadecimal, e.g. ID 255 gives "Tff".
                            // Any exception from launching the URI shows the "no mail client"
                            // alert instead.
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri("mailto:contacto@soporte.example?subject=Ayuda o Sugerencia [" + Model.MessageSenderEnum.Teacher.ToString()[0] + Convert.ToString(App.CurrentTeacher.ID, 16) + "]"));
                        }
                        catch(Exception)
                        {
                            UserDialogs.Instance.Alert("No hay cliente de correo electrónico configurado", "", "OK");
                        }
                    }
                    else
                                    if (menuitem.ID == "CLOSE")
                    {
                        IsPresented = false;
                        if (await UserDialogs.Instance.ConfirmAsync("¿ Está seguro que quiere cerrar sesión ?", "Aviso", "SI", "NO"))
                        {
                            Model.Teacher teacher = App.CurrentTeacher;
                            // The stored password is blanked and committed before the session is
                            // reset, so the saved teacher row no longer holds it.
                            teacher.Password = "";
                            DBManager.getDB().Database.Update(teacher);
                            DBManager.getDB().Database.Commit();

                            //Revert to login page and reset session
                            App.ClearTeacher();
                            WebAPI.CloseSession();
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // MainPage is swapped on the main thread. On Android the app is
                                // then closed through App.imagetool.
                                Xamarin.Forms.Application.Current.MainPage = LoginPage.Instance();
                            });
                            //Close App
                            if (Device.RuntimePlatform == "Android")
                            {
                                App.imagetool.CloseApp();
                            }
                        }
                    }
                    else
                                        if (menuitem.ID == "ABOUT")
                    {
                        IsPresented = false;
                        if (_aboutpage == null)
                        {
                            _aboutpage = new AboutPage();
                        }
                        // About is shown modally on this page's own Navigation, not pushed onto
                        // the detail stack.
                        await Navigation.PushModalAsync(_aboutpage, false);
                    }
                }
                else
                        if (menuitem.MenuItemType == Model.MenuItem.MenuItemTypeEnum.Group)
                {
                    //Click on grupo
                    MasterViewModel.Instance.CurrentGroup = menuitem.AssociatedGroup;
                    // Group and property taps do no navigation; they only change the current
                    // selection held by MasterViewModel.Instance.
                    IsPresented = false;
                }
                else
                    if (menuitem.MenuItemType == Model.MenuItem.MenuItemTypeEnum.StudentProperty)
                {
                    //Click on property
                    MasterViewModel.Instance.CurrentProperty = menuitem.StudentProperty;
                    IsPresented = false;
                }
            };
        }

        private void OnAccountClicked(object sender, EventArgs e)
        {
            // Builds an action sheet listing every stored teacher except the current one, plus a
            // final entry for adding another centre.
            var actionConfig = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Selección de profesor");
            
            foreach (var teacher in DBManager.getDB().Database.Table<Model.Teacher>().Where(x => x.ID != App.CurrentTeacher.ID))
            {
                actionConfig.Add(teacher.Username, () => {
                    // Each closure captures its own loop teacher, so each entry selects the
                    // teacher it is labelled with.
                    OnSelectTeacher(teacher);
                });
            }
            actionConfig.Add("Añadir centro adicional", () => {
                OnAddTeacher();
            });
            UserDialogs.Instance.ActionSheet(actionConfig);
        }

        private void OnSelectTeacher(Model.Teacher teacher)
        {
            // Runs on the main thread. It closes the menu and pops the detail stack to root, then
            // yields and waits a second before tearing down the session.
            MainThread.BeginInvokeOnMainThread(async () => {
                IsPresented = false;
                await ((NavigationPage)Detail).Navigation.PopToRootAsync();
                await Task.Yield();
                await Task.Delay(1000);
                
                App.ClearTeacher();
                // Clears Selected on all rows and then sets it on this teacher alone, so exactly
                // one row is marked selected when the login page takes over. The token is
                // invalidated so the previous teacher's token is not reused.
                DBManager.getDB().Database.Execute("UPDATE Teacher SET Selected = 0");
                teacher.Selected = true;
                DBManager.getDB().Database.Update(teacher);
                WebAPI.InvalidateToken();
                Application.Current.MainPage = LoginPage.Instance();
            });
        }

        private async void OnAddTeacher()
        {
            PromptConfig config = new PromptConfig
            {
                Title = "Añadir centro adicional",
                Message = "Para sincronizar más de un centro el profesor debe estar dado de alta en todos los centros con el mismo usuario y contraseña\r\n\r\nIndique la abreviatura del centro secundario (parte del usuario App despues del punto)",
                Placeholder = "Ejemplo: " + Path.GetExtension(App.CurrentTeacher.Username).ToLower().Replace(".", ""),
                OkText = "Aceptar",
                CancelText = "Cancelar",
            };
            var promptResult = await UserDialogs.Instance.PromptAsync(config);
            if (promptResult.Ok)
            {
                if (string.IsNullOrWhiteSpace(promptResult.Value))
                {
                    UserDialogs.Instance.Alert("El usuario no puede estar en blanco", "", "OK");
                }
                else
                    if ("." + promptResult.Value.Trim().ToLower() == Path.GetExtension(App.CurrentTeacher.Username).ToLower())
                {
                    UserDialogs.Instance.Alert("No se puede registrar dos veces el mismo centro", "", "OK");
                }
                else if (await UserDialogs.Instance.ConfirmAsync("¿ Desea sincronizar el profesor\r\n" + Path.GetFileNameWithoutExtension(App.CurrentTeacher.Username).ToLower() + "." + promptResult.Value + "?", "", "OK", "Cancelar"))
                {
                    //try login with this username
                    ProgressDialogConfig dlgConfig = new ProgressDialogConfig()
                        .SetTitle("")
                        .SetIsDeterministic(false)
                        .SetMaskType(MaskType.Black);
                    using (var dlg = UserDialogs.Instance.Progress(dlgConfig))
                    {
                        if (WebAPI.CheckConnection(true))
                        {
                            string prev_username = WebAPI.Username;
                            // Temporarily points the static WebAPI username at the same user in
                            // the new centre, keeping WebAPI.Password. Invalidating the token
                            // keeps the old login's token from being used for this request. The
                            // previous username is restored on both success and failure.
                            WebAPI.Username = Path.GetFileNameWithoutExtension(App.CurrentTeacher.Username).ToLower() + "." + promptResult.Value;
                            WebAPI.InvalidateToken();
                            try
                            {
                                using (WebAPI api = new WebAPI())
                                {
                                    // ConfigureAwait(false) lets the rest run off the UI thread;
                                    // OnSelectTeacher marshals its own work back to the main
                                    // thread.
                                    Model.Teacher teacher = await api.getAPI.GetTeacher().ConfigureAwait(false);
                                    if (teacher != null)
                                    {
                                        teacher.Password = WebAPI.Password;
                                        teacher.Selected = true;
                                        // Selection is cleared before inserting, so the new row is
                                        // the only selected teacher. It is then selected through
                                        // the same path as an existing teacher.
                                        DBManager.getDB().Database.Execute("UPDATE Teacher SET Selected = 0");
                                        DBManager.getDB().Database.Insert(teacher);
                                        WebAPI.InvalidateToken();
                                        WebAPI.Username = prev_username;
                                        OnSelectTeacher(teacher);
                                    }
                                    else
                                    {
                                        // A null teacher is treated as a failure and handled by
                                        // the catch below, which restores the username and token.
                                        throw new Exception("Error en las comunicaciones");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                WebAPI.Username = prev_username;
                                WebAPI.InvalidateToken();
                                // The progress dialog is hidden before the alert so it does not
                                // cover the error message.
                                dlg.Hide();
                                UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                            }
                        }
                    }
                }
            }
        }

        public void OnDocumentsClicked()
        {
            // Lists the documents from the view model; each entry opens its document through
            // OpenDocument, and an empty list shows an alert instead.
            List<Document> documents = MasterViewModel.Instance.GetDocuments();
            if (documents.Count > 0)
            {
                var actionConfig = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Documentos y enlaces");

                foreach (var document in documents)
                {
                    actionConfig.Add(document.FileNameWithoutExtension, async () => {
                        await MasterViewModel.Instance.OpenDocument(document);
                    });
                }
                UserDialogs.Instance.ActionSheet(actionConfig);
            }
            else
            {
                UserDialogs.Instance.Alert("El centro no ha publicado ningún documento", "", "OK");
            }
        }

        private void MasterDetailPage_IsPresentedChanged(object sender, EventArgs e)
        {
            // On iOS only, opening the menu sets a black background and fades the current tab's
            // content to 40% opacity over 250 ms; closing fades it back to full. The cast chain
            // throws unless Detail's current page is a TabbedPage whose current page is a
            // ContentPage.
            if (Device.RuntimePlatform == "iOS")
            {
                if (IsPresented == true)
                {
                    ContentPage current = (ContentPage)((TabbedPage)((NavigationPage)Detail).CurrentPage).CurrentPage;
                    current.BackgroundColor = Color.Black;
                    current.Content.FadeTo(0.4, 250);
                }
                else
                {
                    ContentPage current = (ContentPage)((TabbedPage)((NavigationPage)Detail).CurrentPage).CurrentPage;
                    current.Content.FadeTo(1, 250);
                }
            }
        }
    }
}
