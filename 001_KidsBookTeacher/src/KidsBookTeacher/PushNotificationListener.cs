namespace KidsBookTeacher
{
    /// <summary>Receives the push service's notices for this device.</summary>
    public class PushNotificationListener
    {
        /// <summary>This device's push token, sent to the server with each sync.</summary>
        public static string Push_Token { get; set; }
    }
}
