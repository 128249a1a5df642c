// Stand-in for Plugin.PushNotification: the phone's push service. Initialize gives the device a
// token and keeps the app's handler; a notice the service receives (the launcher's "push" touch,
// standing in for the server's push) reaches the handler's OnReceived, and so does the data of a
// tapped notice, which opens the app with it as the intent's extras (ProcessIntent).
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

        const string NoticeExtra = "push.notice";

        /// <summary>Host entry: the intent a tapped notice opens the app with, its data as extras.</summary>
        public static Android.Content.Intent NoticeIntent(IDictionary<string, object> data)
        {
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionMain);
            intent.PutExtra(NoticeExtra, true);
            foreach (var item in data) intent.PutExtra(item.Key, item.Value.ToString());
            return intent;
        }

        /// <summary>The data of a tapped notice, carried by the intent that opens the app, reaches the handler.</summary>
        public static void ProcessIntent(Android.App.Activity activity, Android.Content.Intent intent, bool enableDelayedResponse)
        {
            var extras = intent?.Extras;
            if (extras == null || !extras.ContainsKey(NoticeExtra) || handler == null) return;
            var data = new Dictionary<string, object>();
            foreach (var key in extras.KeySet()) if (key != NoticeExtra) data[key] = extras.Get(key).ToString();
            handler.OnReceived(data);
        }
#endif

        /// <summary>Host entry: a notice arrives at the phone for this app, on the phone's main thread.</summary>
        public static void Receive(IDictionary<string, object> parameters)
        {
            Phone.MainLoop.Post(() => handler?.OnReceived(parameters));
        }
    }
}
