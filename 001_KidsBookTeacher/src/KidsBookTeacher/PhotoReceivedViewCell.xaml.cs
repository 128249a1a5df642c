/*
 * A list cell that shows one received message as an image or icon with a caption, and offers Copy
 * and Share context actions. Each time a Message is bound, the cell resets its image, chooses the
 * source by content type, and stores the message on the menu items so the click handlers can read
 * it back. Share is dropped on iOS or when the current school isolates teacher media.
 */
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoReceivedViewCell : ViewCell
    {
        public PhotoReceivedViewCell()
        {
            InitializeComponent();            
        }

        protected override void OnBindingContextChanged()
        {
            if (BindingContext == null) return;

            var message = (Message)BindingContext;

            // Clears any image from an earlier binding before a new source is chosen.
            if (Image.Source != null)
                Image.Source = null;

            Title.Text = message.DisplayTitle;

            Video_Icon.IsVisible = message.ContentType == Dortatro.Media.MessageContentType.Video;

            switch(message.ContentType)
            {
                case Dortatro.Media.MessageContentType.Document:
                case Dortatro.Media.MessageContentType.HTML:
                    Image.Source = "ic_document";                    
                    // Documents and HTML put their text above the display title with a blank line
                    // between, so text "Notes" and title "Week 3" become "Notes", a blank line,
                    // then "Week 3".
                    Title.Text = message.Text + "\r\n\r\n" + Title.Text;
                    break;
                case Dortatro.Media.MessageContentType.Video:
                    Image.Source = message.ThumbFileName;                    
                    break;
                case Dortatro.Media.MessageContentType.Audio:
                    Image.Source = "ic_headset";                    
                    break;
                // Every content type not listed above is shown from its image file.
                default:
                    Image.Source = message.ImageFileName;
                    break;
            }

            CopyAction.CommandParameter = message;

            if (Device.RuntimePlatform == Device.iOS || MasterViewModel.Instance.CurrentSchool.Settings.HasFlag(SettingsEnum.IsolateTeacherMedia))
            {
                ContextActions.Remove(ShareAction);
            }
            else
            {
                ShareAction.CommandParameter = message;
            }

            base.OnBindingContextChanged();
        }       


        void OnShare(object sender, EventArgs e)
        {
            var message = (Message)((MenuItem)sender).CommandParameter;
            // Only a visible full image is shared; thumbnails and messages without a visible image
            // are ignored with no feedback.
            if (message != null && message.IsImageVisible && !message.IsThumb)
            {
                App.imagetool.Share(message.ImageFileName);
            }
        }
        void OnCopy(object sender, EventArgs e)
        {
            var message = (Message)((MenuItem)sender).CommandParameter;            
            if (message != null && message.IsImageVisible && !message.IsThumb)
            {
                // Copy does no file work here; it records the message and marks the shared type as
                // Copied in static App state.
                App.SharedFileType = SharedFileTypeEnum.Copied;
                App.CopiedMessage = message;
            }
        }

        
    }
}
