/*
 * Steps through onboarding items in a panel bound to this page, advancing one item per Next tap;
 * past the last item it records an "OnBoarding" preference and calls the caller's finish handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using Xamarin.Essentials;

namespace Dortatro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingPage : ContentPage
    {
        private int _currentindex;
        private EventHandler OnFinish;
        public int CurrentIndex
        {
            get { return _currentindex; }
            set
            {
                _currentindex = value;
                // With three items, index 2 gives true; Items must be set before any assignment
                // here.
                IsLastPage = _currentindex == Items.Count() - 1;
                OnPropertyChanged("IsLastPage");
            }
        }

        public OnboardingItem[] Items { get; set; }

        public bool IsLastPage { get; set; }

        public OnBoardingPage(OnboardingItem[] items, EventHandler onFinish)
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            Items = items;
            // Flags the final item; an empty array makes Last() throw.
            Items.Last().LastPage = true;
            OnFinish = onFinish;
            BindingContext = this;
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            // Moves the panel's selection rather than CurrentIndex; at the last index, Next
            // finishes onboarding instead.
            if (CurrentIndex < Items.Count() - 1)
            {
                mainpanel.SelectedIndex = mainpanel.SelectedIndex + 1;
                return;
            }
            End_Clicked(sender, e);
        }

        private void End_Clicked(object sender, EventArgs e)
        {
            Preferences.Set("OnBoarding", "1");
            // The handler receives null sender and arguments.
            OnFinish.Invoke(null, null);
        }
    }
}
