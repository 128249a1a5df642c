/*
 * Tabbed student screen that moves Android tabs to the bottom, uses the shared master view model
 * when no binding context is set, and lets callers choose the opening tab through Init.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentPage : Xamarin.Forms.TabbedPage
    {
        public StudentPage()
        {
            InitializeComponent();

            this.On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            this.On<Android>().SetElevation(50);
            this.On<Android>().DisableSmoothScroll();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Assigns only when empty, so a context set before the page appears is kept.
            if (BindingContext == null)
                BindingContext = ViewModels.MasterViewModel.Instance;
            NavigationPage.SetBackButtonTitle(this, "");
        }

        public void Init(bool hasmessages)
        {
            // Messages open the second child page, otherwise the first; with messages, at least
            // two children must exist.
            int tabIndex = hasmessages ? 1 : 0;

            if (CurrentPage != Children[tabIndex])
                CurrentPage = Children[tabIndex];

            ProfilePage.Instance.ShowFolder(0);
        }
    }
}
