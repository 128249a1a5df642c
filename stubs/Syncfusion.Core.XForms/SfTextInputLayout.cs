// Stand-in for Syncfusion.XForms.TextInputLayout (Syncfusion.Core.XForms): a container that hosts
// its input view (an Entry or Editor given in XAML) as content and holds the decoration values the
// XAML sets; the floating hint and colours are not drawn.
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled
    }

    public class SfTextInputLayout : ContentView
    {
        public SfTextInputLayout()
        {
            SyncfusionLicenseProvider.ControlCreated();
        }

        public string Hint { get; set; }

        public Color FocusedColor { get; set; }

        public Color UnfocusedColor { get; set; }

        public ContainerType ContainerType { get; set; }

        public bool ShowHelperText { get; set; }

        public Thickness InputViewPadding { get; set; }

        public bool EnablePasswordVisibilityToggle { get; set; }

        public bool IsHintAlwaysFloated { get; set; }
    }
}
