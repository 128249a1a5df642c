/*
 * Shows a kid's code and PIN, and shares them as text through the platform share sheet.
 */
using System;
using Xamarin.Forms;

namespace KidsBookTeacher.Pages.Profile
{
    public partial class KidCodePage : ContentPage
    {
        public string Name { get; set; }
        public string KidCode { get; set; }

        public string PIN { get; set; }
        public KidCodePage()
        {
            InitializeComponent();
        }
        void share_Clicked(System.Object sender, System.EventArgs e)
        {
            // Code and PIN go on separate lines of the shared text; Name appears only in the share
            // title.
            Xamarin.Essentials.Share.RequestAsync("Kidcode " + KidCode + " \r\nPIN " + PIN, "Kidcode " + Name);
        }

    }
}
