// Stand-in for Syncfusion.SfBarcode.XForms' SfBarcode: a plain view holding the text to encode
// (bound in the XAML), its symbology and colours; the code itself is not drawn.
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfBarcode.XForms
{
    public enum BarcodeSymbolType
    {
        QRCode
    }

    public abstract class BarcodeSettings
    {
    }

    public class QRBarcodeSettings : BarcodeSettings
    {
        public float XDimension { get; set; }
    }

    public class SfBarcode : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfBarcode));

        public SfBarcode()
        {
            SyncfusionLicenseProvider.ControlCreated();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public BarcodeSymbolType Symbology { get; set; }

        public bool ShowText { get; set; }

        public Color LightBarColor { get; set; }

        public Color DarkBarColor { get; set; }

        public BarcodeSettings SymbologySettings { get; set; }
    }
}
