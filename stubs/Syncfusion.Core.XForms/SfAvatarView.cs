// Stand-in for Syncfusion.XForms.AvatarView (Syncfusion.Core.XForms): a plain view holding the
// avatar's image (bound in the XAML) and its border values; nothing is drawn.
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.AvatarView
{
    public enum ContentType
    {
        Custom
    }

    public class SfAvatarView : View
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfAvatarView));

        public SfAvatarView()
        {
            SyncfusionLicenseProvider.ControlCreated();
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public double BorderWidth { get; set; }

        public ContentType ContentType { get; set; }

        public double CornerRadius { get; set; }
    }
}
