/*
 * Drives a classroom screen for the current group: editing the group's activity text and managing
 * its list of web video links, which can be added, renamed, deleted and opened. The page's
 * bindings come from shared singleton view models, and the list reloads whenever the master view
 * model reports a new CurrentGroup. Each change is sent to the server first, through a WebAPI
 * instance that is disposed right after the call. Only a confirmed result is written to the local
 * database or passed to ClassroomViewModel.SaveDocument. Failures hide the progress dialog and
 * show the exception text in an alert.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Acr.UserDialogs;
using Dortatro;
using Dortatro.Media;
using Dortatro.Utils;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClassroomPage : ContentPage
    {

        public ClassroomPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Bindings are assigned only on the first appearance, but data is reloaded on every
            // appearance so the page reflects changes made while it was hidden.
            if (BindingContext == null)
            {
                BindingContext = MasterViewModel.Instance;
                SegmentedButtons.BindingContext = ClassroomViewModel.Instance;
                GeneralTab.BindingContext = ClassroomViewModel.Instance;
                DocumentsTab.BindingContext = ClassroomViewModel.Instance;
            }
            ClassroomViewModel.Instance.LoadData();
            ((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).IsGestureEnabled = true;
            // Subscribed here and removed in OnDisappearing, so each visit adds exactly one
            // handler; without the removal, reloads would repeat once per past visit.
            MasterViewModel.Instance.PropertyChanged += MasterView_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).IsGestureEnabled = false;
            // Must mirror the subscription in OnAppearing, or the singleton would keep this page
            // alive and call into it after it leaves the screen.
            MasterViewModel.Instance.PropertyChanged -= MasterView_PropertyChanged;
        }

        private void MasterView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a group switch triggers a reload; other property changes on the master view
            // model are ignored.
            if (e.PropertyName == "CurrentGroup")
            {
                ClassroomViewModel.Instance.LoadData();
            }
        }

        void ClearActivity_Clicked(object sender, EventArgs e)
        {
            // Group raises no change events, so the text is cleared through the editor, whose
            // two-way binding empties CurrentGroup.Activity.
            ActivityEditor.Text = "";
            // Passing null is fine because SaveActivity_Clicked reads neither argument, so
            // clearing is simply a save of an empty activity.
            SaveActivity_Clicked(null, null);
        }

        async void SaveActivity_Clicked(object sender, EventArgs e)
        {
            // The using block closes the loading dialog on every path, including a failed
            // connection check, where nothing is sent.
            using (IProgressDialog dlg = UserDialogs.Instance.Loading("Enviando"))
            {
                if (WebAPI.CheckConnection(true))
                {
                    try
                    {
                        using (WebAPI api = new WebAPI())
                        {
                            if (await api.getAPI.SetGroupActivity(MasterViewModel.Instance.CurrentGroup.ID, MasterViewModel.Instance.CurrentGroup.Activity))
                            {
                                // The local copy is updated only when the server returns true; a
                                // false result leaves the database unchanged and shows nothing.
                                DBManager.getDB().Database.Update(MasterViewModel.Instance.CurrentGroup);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The spinner is hidden before the alert is shown rather than left until
                        // disposal.
                        dlg.Hide();
                        UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                    }
                }
            }
        }

        void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
            if (BindingContext == null)
            {
                return;
            }
            ViewCell cell = (ViewCell)sender;
            // Existing menu items are removed first so that re-binding a cell does not stack
            // duplicate Rename and Delete actions.
            cell.ContextActions.Clear();
            var add = new MenuItem { Text = "Renombrar" };
            // Binding to "." sets the cell's own Document as the CommandParameter, which the
            // rename and delete handlers cast back to Document.
            add.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            add.Clicked += EditDocument_Clicked;
            cell.ContextActions.Add(add);

            var delete = new MenuItem { Text = "Eliminar", IsDestructive = true };
            delete.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            delete.Clicked += DeleteDocument_Clicked;
            cell.ContextActions.Add(delete);
        }

        async void lstLiewItem_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A null item is skipped, so a tap that carries no item opens nothing.
            if (e.Item != null)
            {
                await MasterViewModel.Instance.OpenDocument((Document)e.Item);
            }
        }

        async void FAB_Clicked(object sender, EventArgs e)
        {
            var url = "";
            // A clipboard value is used to prefill the prompt only when URLUtils accepts it as a
            // URL; otherwise the prompt starts empty.
            if (Clipboard.HasText)
            {
                String paste = await Clipboard.GetTextAsync();
                if (URLUtils.IsURL(paste))
                {
                    url = paste;
                }
            }
            PromptConfig config = new PromptConfig
            {
                Title = "Dirección web video",
                OkText = "OK",
                CancelText = "Cancelar",
                MaxLength = 256,
                InputType = InputType.Url,
                Text = url
            };
            config.SetPlaceholder("Teclee la direccion web del video");
            PromptResult result = await UserDialogs.Instance.PromptAsync(config);
            if (result.Ok)
            {
                string title;
                using (WebClient webClient = new WebClient())
                {
                    try
                    {
                        // The title is the text inside the first title element, with leading
                        // whitespace skipped and a lazy match up to the closing tag. For example,
                        // "<title> My/Clip </title>" gives "My/Clip ". If no title element is
                        // found, the failed match yields an empty string rather than throwing.
                        title = System.Text.RegularExpressions.Regex.Match(await webClient.DownloadStringTaskAsync(result.Value), @"\<title\b[^>]*\>\s*(?<Title>[\s\S]*?)\</title\>", RegexOptions.IgnoreCase).Groups["Title"].Value;
                    }
                    catch (Exception)
                    {
                        // A download failure returns before any dialog or server call, so nothing
                        // is created.
                        UserDialogs.Instance.Alert("URL incorrecta o no hay conexión a internet");
                        return;
                    }
                }
                using (IProgressDialog dlg = UserDialogs.Instance.Loading("Creando"))
                {
                    if (WebAPI.CheckConnection(true))
                    {
                        try
                        {
                            Document newDoc = new Document();
                            newDoc.SchoolID = MasterViewModel.Instance.CurrentGroup.SchoolID;
                            newDoc.GroupID = MasterViewModel.Instance.CurrentGroup.ID;
                            newDoc.DocType = DocumentType.Document;
                            newDoc.ContentType = MessageContentType.URL;
                            // Slashes in the page title become dashes, so "My/Clip" is stored as
                            // "My-Clip"; the URL itself goes into InlineContent.
                            newDoc.Name = title.Replace("/", "-");
                            newDoc.InlineContent = result.Value;
                            newDoc.Date = DateTime.Now;
                            int id;
                            using (WebAPI api = new WebAPI())
                            {
                                id = await api.getAPI.AddDocument(newDoc);
                            }
                            // A server id of -1 or lower means the document was not created. In
                            // that case it is neither given an id nor saved locally.
                            if (id > -1)
                            {
                                newDoc.ID = id;
                                ClassroomViewModel.Instance.SaveDocument(newDoc);
                            }
                        }
                        catch (Exception ex)
                        {
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                        }
                    }
                }
            }
        }

        async void EditDocument_Clicked(object sender, EventArgs e)
        {
            MenuItem aMenuItem = (MenuItem)sender;
            // This null check never fails when the sender is not a MenuItem, because the direct
            // cast throws first.
            if (aMenuItem != null)
            {
                Document document = (Document)aMenuItem.CommandParameter;
                PromptConfig config = new PromptConfig
                {
                    Title = "Renombrar",
                    OkText = "OK",
                    CancelText = "Cancelar",
                    MaxLength = 256,
                    InputType = InputType.Url,
                    Text = document.Name
                };
                PromptResult result = await UserDialogs.Instance.PromptAsync(config);
                if (result.Ok)
                {
                    using (IProgressDialog dlg = UserDialogs.Instance.Loading("Renombrando"))
                    {
                        if (WebAPI.CheckConnection(true))
                        {
                            try
                            {
                                // The name is changed on a copy of the shared Document. Only
                                // SaveDocument persists it and lists it, and that runs only when
                                // the server confirms.
                                Document renamed = document.CloneJson<Document, Document>();
                                // The same slash-to-dash rule as on creation is applied to the new
                                // name.
                                renamed.Name = result.Text.Replace("/", "-");
                                bool updated;
                                using (WebAPI api = new WebAPI())
                                {
                                    updated = await api.getAPI.UpdateDocument(renamed);
                                }
                                if (updated)
                                {
                                    ClassroomViewModel.Instance.SaveDocument(renamed);
                                }
                            }
                            catch (Exception ex)
                            {
                                dlg.Hide();
                                UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                            }
                        }
                    }
                }
            }
        }

        async void DeleteDocument_Clicked(object sender, EventArgs e)
        {
            // Nothing is contacted unless the user confirms the deletion.
            if (await UserDialogs.Instance.ConfirmAsync("¿Está seguro que quiere eliminar el elemento?", "Aviso", "SI", "NO"))
            {
                using (IProgressDialog dlg = UserDialogs.Instance.Loading("Eliminando"))
                {
                    if (WebAPI.CheckConnection(true))
                    {
                        try
                        {
                            MenuItem aMenuItem = (MenuItem)sender;
                            Document document = (Document)aMenuItem.CommandParameter;
                            bool removed;
                            using (WebAPI api = new WebAPI())
                            {
                                removed = await api.getAPI.RemoveDocument(document.ID);
                            }
                            if (removed)
                            {
                                // After the server confirms removal, the shared Document is turned
                                // into a marker: its name and content are blanked and Deleted is
                                // set. It is then handed to SaveDocument rather than dropped from
                                // local storage.
                                document.Name = "";
                                document.InlineContent = "";
                                document.Deleted = true;
                                ClassroomViewModel.Instance.SaveDocument(document);
                            }
                        }
                        catch (Exception ex)
                        {
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                        }
                    }
                }
            }
        }
    }
}
