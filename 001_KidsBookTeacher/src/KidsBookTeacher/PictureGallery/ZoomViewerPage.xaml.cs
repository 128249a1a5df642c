/*
 * Shows one local photo full-screen in a modal page with back and share buttons. OpenPhoto keeps a
 * single page, sets its path and share-button visibility, then pushes it without animation.
 * OnAppearing builds a small HTML page that shows the image on black and loads it into the web
 * view.
 */
using System;
using KidsBookTeacher.Helpers;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.PictureGallery 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoomViewerPage : ContentPage
    {

        /// <summary>
        /// One page instance is reused for every photo, so the share-button visibility follows
        /// the current school's settings at each open.
        /// </summary>
        private static ZoomViewerPage zoomviewerpage;
        private string photo;

        public static async System.Threading.Tasks.Task OpenPhoto(string filename)
        {            
            // The page is created on the first call only; later calls just swap the path, which
            // OnAppearing reads when the page is shown again.
            if (zoomviewerpage == null)
            {
                zoomviewerpage = new ZoomViewerPage();
            }

            zoomviewerpage.photo = filename;            
            zoomviewerpage.sharebtn.IsVisible = !MasterViewModel.Instance.CurrentSchool.Settings.HasFlag(SettingsEnum.IsolateTeacherMedia);

            await System.Threading.Tasks.Task.Yield();
            await App.Navigation.Navigation.PushModalAsync(zoomviewerpage, false);
            await System.Threading.Tasks.Task.Yield();            
        }


        public ZoomViewerPage()
        {
            InitializeComponent();

            // fix for ios 11 top page startup margin
            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();            
            HtmlWebViewSource html = new HtmlWebViewSource();
            // A file base lets a plain file path in the img src load as a local file.
            html.BaseUrl = "file:///";                             
            string file = photo;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, the whole file is read into memory and embedded as a JPEG data URI
                // instead.
                file = "data:image/jpeg;base64, " + Convert.ToBase64String(System.IO.File.ReadAllBytes(photo));
            }

            html.Html = "<html><body bgcolor=\"#000000\"><img src=\"" + file + "\"/></body></html>";
            webview.Source = html;
        }

        void OnBackClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void OnShareClicked(object sender, EventArgs e)
        {
            App.imagetool.Share(photo);
        }
    }
}
