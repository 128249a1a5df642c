namespace KidsBookTeacher
{
    using Acr.UserDialogs;
    using FFImageLoading.Forms;
    using KidsBookTeacher.ViewModels;
    using Plugin.Media;
    using Syncfusion.SfPullToRefresh.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Report page.
    /// </summary>
    public partial class ReportPage : ContentPage
    {
    }
}
