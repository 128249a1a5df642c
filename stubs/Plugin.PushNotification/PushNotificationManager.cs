// Stand-in for Plugin.PushNotification: the phone's push service. Initialize gives the device a
// token and keeps the app's handler; a notice the service receives (the launcher's "push" touch,
// standing in for the server's push) reaches the handler's OnReceived. No intent carries
// notification data, so ProcessIntent has no "opened" notice to raise.
using System;
using System.Collections.Generic;

namespace Plugin.PushNotification
{
    /// <summary>What the app does with the notices of the push service.</summary>
    public interface IPushNotificationHandler
    {
        void OnReceived(IDictionary<string, object> parameters);
    }

    public static class PushNotificationManager
    {
        static IPushNotificationHandler handler;

        /// <summary>This device's token at the push service, which the app sends to its server.</summary>
        public static string Token { get; private set; }

#if NET
        public static void Initialize(Android.Content.Context context, IPushNotificationHandler pushNotificationHandler, bool resetToken)
        {
            handler = pushNotificationHandler;
            if (resetToken || Token == null) Token = Guid.NewGuid().ToString("N");
        }

        /// <summary>The real one raises its "notification opened" handling when the intent comes
        /// from a tapped notification; no intent does here, so it does nothing.</summary>
        public static void ProcessIntent(Android.App.Activity activity, Android.Content.Intent intent, bool enableDelayedResponse)
        {
        }
#endif

        /// <summary>Host entry: a notice arrives at the phone for this app, on the phone's main thread.</summary>
        public static void Receive(IDictionary<string, object> parameters)
        {
            Phone.MainLoop.Post(() => handler?.OnReceived(parameters));
        }
    }
}
