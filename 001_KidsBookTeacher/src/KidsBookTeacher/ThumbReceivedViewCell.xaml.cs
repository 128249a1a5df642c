/*
 * Fills a message list cell each time it is bound to a Message, choosing the picture and title by
 * content type: documents and HTML get a document icon with the message text put before the title,
 * video its thumbnail and a video marker, audio a headset icon, and anything else its image file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KidsBookTeacher.Model;
using Dortatro;
using Dortatro.Media;

namespace KidsBookTeacher
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThumbReceivedViewCell : ViewCell
	{
		public ThumbReceivedViewCell()
		{
			InitializeComponent();
		}

        protected override void OnBindingContextChanged()
        {
            // A null context returns early, so the views keep whatever the previous message set.
            if (BindingContext == null) return;
            Message message = (Message)BindingContext;

            // Image
            if (Image.Source != null) Image.Source = null;
            // The display title is set first so the document branch can put the message text in
            // front of it.
            Title.Text = message.DisplayTitle;

            Video_Icon.IsVisible = message.ContentType == MessageContentType.Video;

            switch (message.ContentType)
            {
                case MessageContentType.Document:
                case MessageContentType.HTML:
                    Image.Source = "ic_document";
                    // For example, text "Chapter 1" and title "Story" give "Chapter 1", a blank
                    // line, then "Story".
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
            base.OnBindingContextChanged();
        }
	}
}
