/*
 * Picks a list cell layout for each message: image messages get a thumbnail or full-photo cell,
 * other messages get a text cell, and each kind is split by whether the teacher sent it. The six
 * templates are built once in the constructor and returned for every item.
 */
using Xamarin.Forms;

namespace KidsBookTeacher
{
	internal class MessageTemplateSelector : DataTemplateSelector
	{
		public DataTemplate TextReceivedTemplate { get; private set; }

		public DataTemplate TextSentTemplate { get; private set; }

		public DataTemplate ThumbReceivedTemplate { get; private set; }

		public DataTemplate PhotoReceivedTemplate { get; private set; }

		public DataTemplate ThumbSentTemplate { get; private set; }

		public DataTemplate PhotoSentTemplate { get; private set; }

		public MessageTemplateSelector()
		{
			TextReceivedTemplate = new DataTemplate(typeof(TextReceivedViewCell));
			TextSentTemplate = new DataTemplate(typeof(TextSentViewCell));

			PhotoReceivedTemplate = new DataTemplate(typeof(PhotoReceivedViewCell));
			PhotoSentTemplate = new DataTemplate(typeof(PhotoSentViewCell));

			ThumbReceivedTemplate = new DataTemplate(typeof(ThumbReceivedViewCell));
			ThumbSentTemplate = new DataTemplate(typeof(ThumbSentViewCell));
		}

		/// <summary>
		/// Item is cast to Model.Message, so any other type throws InvalidCastException and null
		/// throws NullReferenceException.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// IsImageVisible alone separates image from text cells; IsThumb is never read for text
			// messages.
			if (((Model.Message)item).IsImageVisible)
			{
				// Only the Teacher sender counts as sent; every other sender value falls to the
				// received templates.
				if (((Model.Message)item).Sender == Model.MessageSenderEnum.Teacher)
				{
					if (((Model.Message)item).IsThumb)
					{					
						return ThumbSentTemplate;
					}
					else
					{					
						return PhotoSentTemplate;
					}
				}
				else
				{
					if (((Model.Message)item).IsThumb)
					{
						return ThumbReceivedTemplate;
					}
					else
					{
						
						return PhotoReceivedTemplate;
					}
				}
			}
			else
			{
				if (((Model.Message)item).Sender == Model.MessageSenderEnum.Teacher)
				{				
					return TextSentTemplate;
				}
				else
				{				
					return TextReceivedTemplate;
				}
			}
		}
	}
}
