// Stand-in for Plugin.PushNotification: for now only what the app calls. The phone has no push
// service yet, so no intent carries notification data and there is no "opened" notice to raise.
namespace Plugin.PushNotification
{
    public static class PushNotificationManager
    {
#if NET
        /// <summary>The real one raises its "notification opened" handling when the intent comes
        /// from a tapped notification; no intent does here, so it does nothing.</summary>
        public static void ProcessIntent(Android.App.Activity activity, Android.Content.Intent intent, bool enableDelayedResponse)
        {
        }
#endif
    }
}
