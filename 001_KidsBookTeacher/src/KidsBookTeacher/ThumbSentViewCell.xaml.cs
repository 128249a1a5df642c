/*
 * Shows one sent message as a list cell. When a Message is bound, it sets the title, picture,
 * video badge and frame colour. For directors it also points the first context action at that
 * message, so OnDelete can delete it through the shared messaging view model and reload the list.
 */
using Dortatro.Media;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using System;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;

namespace KidsBookTeacher
{
    public partial class ThumbSentViewCell : ViewCell
    {
        public ThumbSentViewCell()
        {
            InitializeComponent();
        }

        // Called when your BindingContext changes.
        protected override void OnBindingContextChanged()
        {
            if (BindingContext == null)
            {
                return;
            }

            Message message = (Message)BindingContext;
            
            // Clears any picture from an earlier binding before a new source is chosen.
            if (Image.Source != null)
                Image.Source = null;

            Title.Text = message.DisplayTitle;
            Video_Icon.IsVisible = (message.ContentType == MessageContentType.Video);

            switch (message.ContentType)
            {
                case MessageContentType.Document:
                case MessageContentType.HTML:
                    Image.Source = "ic_document";
                    // For documents and HTML, the message text goes above the display title,
                    // separated by a blank line.
                    Title.Text = message.Text + "\r\n\r\n" + Title.Text;
                    break;
                case MessageContentType.Video:
                    Image.Source = message.ThumbFileName;
                    break;
                case MessageContentType.Audio:
                    Image.Source = "ic_headset";
                    break;
                default:
                    Image.Source = message.ImageFileName;
                    break;
            }
            
            // Only directors keep the first context action. For anyone else it is removed, and the
            // count check stops a second binding from indexing an empty list.
            if (App.CurrentTeacher.IsDirector)
                ContextActions[0].CommandParameter = message;
            else
            {
                if (ContextActions.Count > 0)
                    ContextActions.Remove(ContextActions[0]);
            }

            if (message.MessageType == MessageTypeEnum.Direct)
                MessageFrame.BackgroundColor = Dortatro.AppColors.SentMessage;
            else
                MessageFrame.BackgroundColor = Dortatro.AppColors.BroadCastMessage;

            base.OnBindingContextChanged();
        }

        private async void OnDelete(object sender, EventArgs e)
        {
            Message item = (Message)((MenuItem)sender).CommandParameter;

            if (item != null)
            {
                // The deletion is awaited first so that LoadData reloads the list without the
                // deleted message.
                await MessagingViewModel.Instance.DeleteMessage(item);
                MessagingViewModel.Instance.LoadData();
            }
        }
    }
}
