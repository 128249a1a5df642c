/*
 * Builds the profile page's user interface from its XAML layout, looks up the named controls
 * (toolbar item, avatar, note and comment editors, and two stacked sections) and keeps them in
 * fields, and nests a small label-and-number record inside the page class.
 */
using System.CodeDom.Compiler;
using Syncfusion.SfChart.XForms;
using Xamarin;
using Xamarin.Forms;

namespace KidsBookTeacher
{
    public partial class ProfilePage : global::Xamarin.Forms.ContentPage
    {
        private static bool isPickingPhoto = false;
        private static object pickingPhotoLock = new object();

        /// <summary>
        /// The layout must be loaded first, because FindByName can only find elements that already
        /// exist in the page's visual tree.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProfilePage));
            page = this.FindByName<global::Xamarin.Forms.ContentPage>("page");
            SaveNotes = this.FindByName<global::Xamarin.Forms.ToolbarItem>("SaveNotes");
            ProfilePhoto = this.FindByName<global::Syncfusion.XForms.AvatarView.SfAvatarView>("ProfilePhoto");
            NotesView = this.FindByName<global::Xamarin.Forms.StackLayout>("NotesView");
            TeacherNotes = this.FindByName<global::Xamarin.Forms.Editor>("TeacherNotes");
            Comments = this.FindByName<global::Xamarin.Forms.Editor>("Comments");
            ContactView = this.FindByName<global::Xamarin.Forms.StackLayout>("ContactView");
        }
    }

    public partial class ProfilePage
    {
        /// <summary>
        /// Pairs a text label with an integer value; nothing in this class limits either property.
        /// </summary>
        public class ChartData
        {
            public string Label { get; set; }
            public int Value { get; set; }
        }
    }
}
