using System.Collections.Generic;
using Plugin.PushNotification;
using Xamarin.Forms;

namespace KidsBookTeacher
{
    /// <summary>Receives the push service's notices for this device.</summary>
    public class PushNotificationListener : IPushNotificationHandler
    {
        /// <summary>This device's push token, sent to the server with each sync.</summary>
        public static string Push_Token => PushNotificationManager.Token;

        /// <summary>A notice of new messages names the pupil ("studentid") they are for.</summary>
        public void OnReceived(IDictionary<string, object> parameters)
        {
            parameters.TryGetValue("studentid", out var studentid);
            MessagingCenter.Send("", "NewMessageNotif", studentid?.ToString());
        }
    }
}
