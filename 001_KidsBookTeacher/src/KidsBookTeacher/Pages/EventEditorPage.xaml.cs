/*
 * Lets a teacher edit the calendar event bound to the page and send it to the server. The event is
 * read from BindingContext when the page appears. The type button lists the event's possible types
 * in an action sheet and writes the chosen one back to the event. Saving first derives the event's
 * action from its action parameter, then uploads the event, stores it locally with the returned ID
 * and closes the page.
 */
using System;
using System.Linq;
using FFImageLoading;
using Dortatro;
using Dortatro.Utils;
using KidsBook.WebAPI;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Dortatro.Controls;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventEditorPage : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing; EventType_Clicked and OnResponseClicked rely on the page having
        /// appeared first.
        /// </summary>
        CalendarEvent _calendarevent;


        public EventEditorPage()
        {
            InitializeComponent();
        }

        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _calendarevent = (CalendarEvent)BindingContext;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // On iOS only, the input box's cursor and selection are reset when the page is left.
            if (Device.RuntimePlatform == Device.iOS) {
                inputBox.CursorPosition = 0;
                inputBox.SelectionLength = 0;

            }
        }

        void EventType_Clicked(object sender, EventArgs e)
        {
            ActionSheetConfig config = new ActionSheetConfig()
                .SetDestructive("Cancelar", null)
                .SetTitle("Tipo evento");
            Tuple<string, int>[] possibleresponses = _calendarevent.PossibleEventTypes();
            for (int i = 0; i < possibleresponses.Count(); i++)
            {
                // Copied into a loop-local variable so that each action-sheet lambda captures its
                // own type value rather than the shared loop index.
                int eventType = possibleresponses[i].Item2;
                config.Add(possibleresponses[i].Item1, () => OnResponseClicked(eventType));
            }

            UserDialogs.Instance.ActionSheet(config);
        }

        public void OnResponseClicked(int value)
        {
            _calendarevent.SetEventType(value);
        }


        async void Save_Clicked(object sender, EventArgs e)
        {
            var calevent = (CalendarEvent)BindingContext;

            // For example, a URL opens a browser, any other non-empty text opens a popup, and null
            // or empty text becomes "" with no action.
            if (calevent.ActionParam != null && URLUtils.IsURL(calevent.ActionParam))
            {
                calevent.Action = EventActionEnum.OpenBrowser;
            }
            else if (calevent.ActionParam != null && calevent.ActionParam.Length > 0)
            {
                calevent.Action = EventActionEnum.OpenPopup;
            }
            else
            {
                calevent.ActionParam = "";
                calevent.Action = EventActionEnum.None;
            }

            using (IProgressDialog dlg = UserDialogs.Instance.Loading("Enviando"))
            {
                if (WebAPI.CheckConnection(true))
                {
                    try
                    {
                        int result;
                        using (WebAPI api = new WebAPI())
                        {
                            result = await api.getAPI.SetCalendarEvent(calevent);
                        }

                        // Only a result of 0 or more is taken as the server-assigned ID; otherwise
                        // the page stays open.
                        if (result > -1)
                        {
                            calevent.ID = result;

                            HomeViewModel.Instance.SaveCalendarEvent(calevent);
                            await Navigation.PopAsync(false);
                        }
                    }
                    catch (Exception exep)
                    {
                        // The loading dialog is hidden before the error alert is shown, and the
                        // page stays open.
                        dlg.Hide();
                        UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(exep), "", "OK");
                    }
                }
            }
            }
    }
}
