using Newtonsoft.Json.Converters;

namespace Dortatro.Utils
{
    /// <summary>Dates travel as "yyyy-MM-dd".</summary>
    public class CustomDateConverter : IsoDateTimeConverter
    {
        public CustomDateConverter()
        {
            DateTimeFormat = "yyyy-MM-dd";
        }
    }

    /// <summary>Date and time travel as "yyyy-MM-dd HH:mm:ss", local time.</summary>
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        }
    }
}
