namespace Dortatro.Media
{
    /// <summary>Sizes, qualities and lengths of the media the app sends.</summary>
    public static class MediaSettings
    {
        public const int MAX_PHOTO_SIZE = 1600;
        public const int PHOTO_QUALITY = 80;
        public const int AUDIO_LENGTH = 60;
        public const int VIDEO_BITRATE = 1000000;
        /// <summary>Thumbnails sent with photos and videos.</summary>
        public const int THUMB_SIZE = 300;
        public const int THUMB_QUALITY = 60;

        /// <summary>Set at sign-in from the school's LongVideo feature.</summary>
        public static bool IsLongVideoEnabled { get; set; }

        /// <summary>Longest video in seconds.</summary>
        public static int VIDEO_LENGHT => IsLongVideoEnabled ? 120 : 30;
    }
}
