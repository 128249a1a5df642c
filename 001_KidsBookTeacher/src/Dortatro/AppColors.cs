/*
 * Fixed colours for the whole app, read wherever a view needs one. All are static readonly fields
 * set once when the class is first used, so they cannot be reassigned at run time; several names
 * share one hex value but remain separate fields.
 */
using Xamarin.Forms;

namespace Dortatro
{
    /// <summary>The app's palette.</summary>
    public static class AppColors
    {
        /// <summary>
        /// Each value is a six-digit "#RRGGBB" string parsed by Color.FromHex, so every colour here
        /// is fully opaque.
        /// </summary>
        public static readonly Color Primary = Color.FromHex("#2C3D66");
        public static readonly Color PrimaryDark = Color.FromHex("#1E2A47");
        public static readonly Color PrimaryLight = Color.FromHex("#5A6B94");
        public static readonly Color PrimaryVeryLight = Color.FromHex("#A2AABE");
        public static readonly Color PrimaryUltraLight = Color.FromHex("#E3E7F0");
        public static readonly Color PrimaryUltraLight2 = Color.FromHex("#F1F3F8");
        /// <summary>
        /// LoginButtonBackGround, CalendarCurrentDay and Chart4 use this same hex value, but as
        /// separate fields: changing one leaves the others unchanged.
        /// </summary>
        public static readonly Color Secondary = Color.FromHex("#7CBB45");
        public static readonly Color SecondaryDark = Color.FromHex("#5E9232");
        public static readonly Color Background = Color.FromHex("#EEEEEE");
        public static readonly Color MainMenuBackground = Color.White;
        public static readonly Color LoginButtonBackGround = Color.FromHex("#7CBB45");
        /// <summary>
        /// Same value as Primary, and SecondaryTextColor below repeats PrimaryVeryLight; each must
        /// be edited on its own.
        /// </summary>
        public static readonly Color TextColor = Color.FromHex("#2C3D66");
        public static readonly Color SecondaryTextColor = Color.FromHex("#A2AABE");
        public static readonly Color CustomDarkGray = Color.FromHex("#555555");
        public static readonly Color SentMessage = Color.FromHex("#DCF8C6");
        public static readonly Color ReceivedMessage = Color.FromHex("#ECEFF4");
        public static readonly Color BroadCastMessage = Color.FromHex("#FFF4CC");
        public static readonly Color CalendarBackground = Color.White;
        public static readonly Color CalendarCurrentDay = Color.FromHex("#7CBB45");
        public static readonly Color CalendarClosedEventLight = Color.FromHex("#F8C8C8");
        public static readonly Color CalendarNormalEventLight = Color.FromHex("#C8DCF8");
        /// <summary>
        /// Five chart colours, used in order from Chart1 to Chart5.
        /// </summary>
        public static readonly Color Chart1 = Color.FromHex("#E53935");
        public static readonly Color Chart2 = Color.FromHex("#FB8C00");
        public static readonly Color Chart3 = Color.FromHex("#FDD835");
        public static readonly Color Chart4 = Color.FromHex("#7CBB45");
        public static readonly Color Chart5 = Color.FromHex("#2E7D32");
    }
}
