/*
 * Shows a list of calendar events and lets a teacher filter them by group, create, edit and delete
 * them, and act on a tapped event. Tapping a row runs the event's action: an alert, a phone call
 * or a browser page. The group picker sets SelectedGroup on the HomeViewModel bound as
 * BindingContext, and the floating button uses that group for new events. New and edited events
 * both go through OpenEditor, which reuses one EventEditorPage and binds it to a copy of the
 * event. Each cell's context actions are rebuilt whenever its binding context changes, and a
 * delete sends a marked copy to the web API before updating HomeViewModel.Instance.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;
using Xamarin.Forms.Xaml;
using KidsBook.WebAPI;
using KidsBookTeacher.ViewModels;
using KidsBookTeacher.Model;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Dortatro.Utils;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Created on the first open and reused for every later create or edit, so only its
        /// BindingContext changes between uses.
        /// </summary>
        EventEditorPage _editorpage = null;

        public HomePage()
        {
            InitializeComponent();


            // Clearing the selection at once keeps the row from staying highlighted, and tapping
            // the same row again still raises ItemTapped.
            this.lstLiew.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            this.lstLiew.ItemTapped += async (sender, e) =>
            {
                CalendarEvent _event = (CalendarEvent)e.Item;

                // Any other action value matches no case, so nothing happens.
                switch (_event.Action)
                {
                    case EventActionEnum.OpenPopup:
                        await this.DisplayAlert("", _event.ActionParam, "OK");
                        break;
                    case EventActionEnum.Call:
                        PhoneDialer.Open(_event.ActionParam);
                        break;
                    case EventActionEnum.OpenBrowser:
                        string url = _event.ActionParam;
                        if (url.ToLower().StartsWith("www"))
                            url = "http://" + url;
                        await Browser.OpenAsync(url);
                        break;
                }
            };
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            ActionSheetConfig action_config = (new ActionSheetConfig()).SetDestructive("Cancelar").SetTitle("Eventos de");

            // This first option passes null, which clears SelectedGroup so that school-wide events
            // are chosen.
            action_config.Add("Centro Educativo", () => this.OnMenuTypeClicked(null));
            for (int i = 0; i < MasterViewModel.Instance.Groups.Count; ++i)
            {
                // Each pass copies the group into its own local, so each lambda captures that
                // group and not the shared loop index i.
                Group group = MasterViewModel.Instance.Groups[i];
                action_config.Add(MasterViewModel.Instance.Groups[i].Name, () => this.OnMenuTypeClicked(group));
            }

            UserDialogs.Instance.ActionSheet(action_config);
        }
        /// <summary>
        /// Casts BindingContext to HomeViewModel, so it throws if the page is bound to anything
        /// else.
        /// </summary>
        public void OnMenuTypeClicked(Group group)
        {
            ((HomeViewModel)BindingContext).SelectedGroup = group;
        }

        private async void FAB_Clicked(object sender, EventArgs e)
        {
            // A new event defaults to today and the Normal type, and takes the selected group's
            // ID, or null when no group is selected.
            CalendarEvent calendarevent = new CalendarEvent { Date = DateTime.Today, GroupID = ((HomeViewModel)this.BindingContext).SelectedGroup?.ID, EventType = CalendarEventType.Normal };
            await OpenEditor(calendarevent);
        }
        private async Task OpenEditor(CalendarEvent calendarevent)
        {
            if (_editorpage == null)
            {
                _editorpage = new EventEditorPage();
            }
            //creo este objeto para que cuando se edite no cambien los datos del grid.
            CalendarEvent editedEvent = new CalendarEvent
            {
                ID = calendarevent.ID,
                SchoolID = App.CurrentTeacher.SchoolID,
                GroupID = calendarevent.GroupID,
                Date = calendarevent.Date,
                EventType = calendarevent.EventType,
                Title = calendarevent.Title,
                Location = calendarevent.Location,
                Action = calendarevent.Action,
                ActionParam = calendarevent.ActionParam,
                Deleted = false
            };

            // The copy is assigned before the push so the editor shows its values when it appears.
            // Its SchoolID always comes from the current teacher, not from the source event.
            _editorpage.BindingContext = editedEvent;
            // Make sure it's ready
            await Task.Yield();

            await Navigation.PushAsync(_editorpage, false);
        }

        async void Edit_Clicked(object sender, EventArgs e)
        {
            MenuItem menuitem = (MenuItem)sender;
            // CommandParameter is bound to the cell's own CalendarEvent in
            // ViewCell_BindingContextChanged.
            await OpenEditor((CalendarEvent)menuitem.CommandParameter);
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {
            bool respuesta = await UserDialogs.Instance.ConfirmAsync("¿Está seguro que quiere eliminar el evento?", "Aviso", "SI", "NO");

            if (respuesta)
            {
                // The loading dialog stays up for the whole delete and is disposed when the using
                // block ends. On failure it is hidden first, so the error alert is not covered.
                using (var dlg = UserDialogs.Instance.Loading("Eliminando", null, null, true))
                {
                    if (WebAPI.CheckConnection(true))
                    {
                        try
                        {
                            MenuItem menuitem = (MenuItem)sender;
                            CalendarEvent calevent = ((CalendarEvent)menuitem.CommandParameter).CloneJson<CalendarEvent, CalendarEvent>();
                            // Deletion is sent as a save of a copy of the event with its texts
                            // emptied and Deleted set, so a failed call leaves the shown event as
                            // it was; the returned id is then applied locally so the view model
                            // can drop or update it.
                            calevent.Title = "";
                            calevent.Location = "";
                            calevent.ActionParam = "";
                            calevent.Deleted = true;

                            int id;
                            using (WebAPI api = new WebAPI())
                            {
                                id = await api.getAPI.SetCalendarEvent(calevent);
                            }

                            // A negative id is treated as no result, so the local list is left
                            // unchanged.
                            if (id > -1)
                            {
                                calevent.ID = id;
                                HomeViewModel.Instance.SaveCalendarEvent(calevent);
                            }
                        }
                        catch (Exception ex)
                        {
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(ex), "", "OK");
                            return;
                        }
                    }
                }

            }
        }

        private void ViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();
            // A recycled cell whose context is cleared has no event to act on.
            if (((ViewCell)sender).BindingContext == null)
                return;


            ViewCell cell = (ViewCell)sender;
            CalendarEvent calendarevent = cell.BindingContext as CalendarEvent;

            // Old actions are removed first because cells are recycled and would otherwise keep an
            // earlier event's actions or collect duplicates.
            cell.ContextActions.Clear();

            //Mostrar si es profesor coordinador para poder editar un evento que sea general
            //(esdecir, sin curso seleccionado)
            if (calendarevent.GroupID != null || App.CurrentTeacher.IsDirector || App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.EditEvents))
            {
                // Group events get Editar and Eliminar for everyone. School-wide events, whose
                // GroupID is null, get them only for a director or a teacher with the EditEvents
                // permission flag.
                MenuItem edit_action = new MenuItem() { Text = "Editar" };
                // Binding "." makes the parameter the cell's whole CalendarEvent, which
                // Edit_Clicked and Delete_Clicked cast back.
                edit_action.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                edit_action.Clicked += Edit_Clicked;

                cell.ContextActions.Add(edit_action);

                MenuItem delete_action = new MenuItem() { Text = "Eliminar", IsDestructive = true };
                delete_action.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                delete_action.Clicked += Delete_Clicked;

                cell.ContextActions.Add(delete_action);
            }
        }
    }
}
