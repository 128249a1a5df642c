/*
 * Displays a sent message in a recycled list cell. Each time the binding context changes, it fills
 * the title and image according to the content type and colours the frame by message type. It also
 * hands the message to the Copy, Share and Delete context actions as their CommandParameter,
 * removing Share or Delete where the platform, school settings or teacher rights rule them out.
 * The three menu handlers read the message back from the menu item rather than from the cell.
 */
using System;
using System.Linq;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using MenuItem = Xamarin.Forms.MenuItem;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Dortatro;
using Dortatro.Media;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoSentViewCell : ViewCell
    {
		public PhotoSentViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {

            if (BindingContext == null)
                return;

            // The cast throws if the binding context is anything other than a Message.
            var message = (Message)BindingContext;

            // Clears the image left over from the previous message before the new source is
            // chosen.
            if (Image.Source != null)
                Image.Source = null;

            Title.Text = message.DisplayTitle;
            Video_Icon.IsVisible = message.ContentType == MessageContentType.Video;

            switch (message.ContentType)
            {
				case MessageContentType.Document:
				case MessageContentType.HTML:
					Image.Source = "ic_document";
					// Prepends the message text, separated by a blank line, so a document showing
					// "Notes" with title "Monday" reads "Notes\r\n\r\nMonday".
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

            CopyAction.CommandParameter = message;

            // The cell is recycled, so actions removed for one message stay removed for the next;
            // Delete is removed only while the cell still holds it.
            var caller = App.Navigation.Navigation.NavigationStack.LastOrDefault().GetType().Name;
            // Directors always qualify; other teachers need the PREMIUM edition, the
            // DeleteMessages permission and a teacher-sent message, and Delete is still dropped
            // when the top page's type name contains "Broadcast".
            if (App.CurrentTeacher.IsDirector || ((App.CurrentSchool.Edition == EditionsEnum.PREMIUM) && (App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.DeleteMessages)) && (message.Sender == MessageSenderEnum.Teacher)))
            {
                if (caller.Contains("Broadcast") == false)
                {
                    DeleteAction.CommandParameter = message;
                }
                else if (ContextActions.Contains(DeleteAction))
                    ContextActions.Remove(DeleteAction);
            }
            else
            if (ContextActions.Contains(DeleteAction))
                ContextActions.Remove(DeleteAction);

            // Share is dropped on iOS or when the school isolates teacher media.
            if ((Device.RuntimePlatform == Device.iOS) || MasterViewModel.Instance.CurrentSchool.Settings.HasFlag(SettingsEnum.IsolateTeacherMedia))
                ContextActions.Remove(this.ShareAction);
            else
                ShareAction.CommandParameter = message;


            // Direct messages get the sent colour; every other type gets the broadcast colour.
            if (message.MessageType == MessageTypeEnum.Direct)
                MessageFrame.BackgroundColor = AppColors.SentMessage;
            else
                MessageFrame.BackgroundColor = AppColors.BroadCastMessage;

            base.OnBindingContextChanged();
        }

		void OnShare(object sender, EventArgs e)
		{
			Message _Message = (Message)((MenuItem)sender).CommandParameter;
			if (_Message == null)
				return;
			// Only a visible full image is shared; thumbnails and non-image messages do nothing.
			if ((_Message.IsImageVisible == true) && (_Message.IsThumb == false))
				App.imagetool.Share(_Message.ImageFileName);
		}

		void OnCopy(object sender, EventArgs e)
		{
			Message _Message = (Message)((MenuItem)sender).CommandParameter;
			if (_Message == null)
				return;
			if ((_Message.IsImageVisible == true) && (_Message.IsThumb == false))
			{
				// Nothing is copied here; the message and the Copied type are only recorded in
				// App-wide state.
				App.SharedFileType = SharedFileTypeEnum.Copied;
				App.CopiedMessage = _Message;
			}
		}

		async void OnDelete(object sender, EventArgs e)
		{
            Message _Message = (Message)((MenuItem)sender).CommandParameter;

            if (_Message == null)
                return;

            // This check also requires the message's TeacherID to match the current teacher, so a
            // menu left enabled for someone else's message still refuses.
            if ((!App.CurrentTeacher.IsDirector) && ((App.CurrentSchool.Edition != EditionsEnum.PREMIUM) || (!App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.DeleteMessages)) || (_Message.Sender != MessageSenderEnum.Teacher) || (_Message.TeacherID != App.CurrentTeacher.ID)))
            {
                UserDialogs.Instance.Alert("Sólo puede borrar sus mensajes.", "Atención");
                return;
            }

            // The list is reloaded only after deletion completes; LoadData itself is not awaited.
            await MessagingViewModel.Instance.DeleteMessage(_Message);
            MessagingViewModel.Instance.LoadData();
		}
	}
}
