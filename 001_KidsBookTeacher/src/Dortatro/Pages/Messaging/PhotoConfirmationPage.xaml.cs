/*
 * Shows picked images two to a row on one shared page so the user can confirm them before sending.
 * OpenDialog loads the images, callback and navigation into that page and pushes it. Send pops the
 * page and then hands the same image list to the callback. Tapping an image opens the photo editor
 * only when the current school has the PhotoEditor feature.
 */
using KidsBook.Converters;
using KidsBookTeacher.ViewModels;
using Dortatro.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortatro.Pages.Messaging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoConfirmationPage : ContentPage
    {
        /// <summary>
        /// Created on the first OpenDialog call and reused afterwards, so each call overwrites its
        /// callback, images, rows and navigation.
        /// </summary>
        static PhotoConfirmationPage _Instance;
        INavigation _Navigation;

        EventHandler<List<String>> _callback;

        public static async void OpenDialog(INavigation navigation, List<String> images, EventHandler<List<String>> callback)
        {
            if (_Instance == null)
            {
                _Instance = new PhotoConfirmationPage();
            }
            _Instance._callback = callback;
            _Instance.Images = images;

            var rows = new List<Tuple<NotifyString, NotifyString>>();
            Int32 i = 0;
            var first = new NotifyString(null);
            var second = new NotifyString(null);
            // Pairs images into rows: for a, b, c the rows are (a, b) and (c, null); an even count
            // leaves no partial row.
            foreach (var image in images)
            {
                if (i == 0)
                {
                    first.Value = image;
                }
                else
                {
                    second.Value = image;
                }
                i++;
                if (i == 2)
                {
                    rows.Add(new Tuple<NotifyString, NotifyString>(first, second));
                    i = 0;
                    first = new NotifyString(null);
                    second = new NotifyString(null);
                }
            }
            // An odd leftover image gets a null second cell rather than an empty NotifyString.
            if (i == 1)
            {
                rows.Add(new Tuple<NotifyString, NotifyString>(first, null));
            }
            _Instance.GroupedList = rows;
            BindableLayout.SetItemsSource(_Instance.listItems, _Instance.GroupedList);

            _Instance._Navigation = navigation;

            await Task.Yield();

            await navigation.PushAsyncSingle(_Instance);
        }

        public String PhotoEditorIcon
        {
            get
            {
                // Without the PhotoEditor flag the icon is an empty string; the tap handler checks
                // the same flag.
                if (!MasterViewModel.Instance.CurrentSchool.Features.HasFlag(KidsBookTeacher.Model.SchoolFeaturesEnum.PhotoEditor))
                {
                    return "";
                }
                return "ic_wand.png";
            }
        }

        public List<String> Images { get; set; }
            
        public List<Tuple<NotifyString,NotifyString>> GroupedList { get; set; }

        public PhotoConfirmationPage()
        {
            InitializeComponent();
            Images = new List<String>();
            BindingContext = this;
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            // Detaches the rows from the layout so the reused page holds no stale items until the
            // next OpenDialog.
            BindableLayout.SetItemsSource(_Instance.listItems, null);
            await _Navigation.PopAsync();
            // Runs only after the pop finishes, with a null sender and the list given to
            // OpenDialog.
            _callback(null, Images);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (MasterViewModel.Instance.CurrentSchool.Features.HasFlag(KidsBookTeacher.Model.SchoolFeaturesEnum.PhotoEditor))
            {
                var source = ((TappedEventArgs)e).Parameter as NotifyString;
                if (source != null)
                {
                    await KidsBookTeacher.Pages.Messaging.PhotoEditorPage.OpenPhoto(source);
                }
            }
        }
    }
}
