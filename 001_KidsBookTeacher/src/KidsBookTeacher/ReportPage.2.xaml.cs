namespace KidsBookTeacher
{
    using Acr.UserDialogs;
    using FFImageLoading.Forms;
    using KidsBookTeacher.Commands;
    using KidsBookTeacher.ViewModels;
    using Plugin.Media;
    using Syncfusion.SfPullToRefresh.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Report page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="KidsBookTeacher.ReportPage"/> class.
        /// </summary>
        public ReportPage()
        {
            // Builds the XAML-declared controls first, so any handlers registered afterwards can
            // rely on the named elements already existing.
            this.InitializeComponent();
            // Registration happens once per page instance, in the constructor, rather than on each
            // appearance.
            this.registerMessager();
        }
        #endregion



    }
}
