// Stand-in for Xamarin.Essentials Platform (Android build only): the real one keeps the activity for
// its device calls; the phone's side here needs nothing from it.
#if NET
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }
}
#endif
