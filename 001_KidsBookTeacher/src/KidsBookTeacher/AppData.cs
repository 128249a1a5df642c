/*
 * Fixed values shared by the app: sender type, limits on text length and photo count, the date
 * format for message groups, profile photo settings and canned quick replies.
 */
namespace KidsBookTeacher
{
    // data which are not dynamic from the backend but compiled with the app
    public static class AppData
    {
        public const Model.MessageSenderEnum SENDER_TYPE = Model.MessageSenderEnum.Teacher;

        public const int MAX_MESSAGE_LENGHT = 2000;

        public const int MAX_REPORT_MESSAGE_LENGHT = 200;

        public const int MAX_GROUP_ACTIVITY_LENGTH = 120;

        public const int MAX_PHOTO_SEND = 10;

        /// <summary>
        /// Standard .NET format string: full day name, then day/month/year, with the day name
        /// following the current culture.
        /// </summary>
        public const string MSG_GROUP_DATE_FORMAT = "dddd dd/MM/yyyy";
        
        public const int PROFILE_PHOTO_SIZE = 300;

        public const int PROFILE_PHOTO_QUALITY = 60;

        /// <summary>
        /// Quick replies for a single recipient; entries that end in a space, like the first, read
        /// as openers with more text to follow.
        /// </summary>
        public static readonly string[] FAST_MESSAGES_SINGLE =
        {
           "Buenos días ",
           "Buenos días, que se mejore y gracias por avisar",
           "Ok, perfecto",
           "Ok, gracias",
           "Ok, gracias por avisar",
           "Ok, sin problema",
           "Ok, no te preocupes", 
           "Gracias e igualmente",
           "Ya se ha despertado",
           "Que tengáis un buen fin de semana"
        };

        /// <summary>
        /// Broadcast openers, most ending in a space so that a name or topic can be typed after
        /// them.
        /// </summary>
        public static readonly string[] FAST_MESSAGES_BROADCAST =
        {
           "Buenos días ",
           "Hoy hemos celebrado el cumpleaños de ",
           "Hoy hemos empezado ",
           "Hoy hemos aprendido ",
           "Hoy hemos experimentado ",
           "Que tengáis un buen fin de semana"
        };
    }
}
