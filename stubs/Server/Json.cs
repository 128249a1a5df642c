// Stand-in of the school's server: the JSON the app's Newtonsoft models read and write
// (names set by [JsonPropertyName], dates as the app's CustomDateConverter and CustomDateTimeConverter).
using System;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Server
{
    public static class Json
    {
        public static readonly JsonSerializerOptions Options = Apply(new JsonSerializerOptions());

        /// <summary>Exact property names, nulls left out, comments allowed (the seed has some).</summary>
        public static JsonSerializerOptions Apply(JsonSerializerOptions options)
        {
            options.PropertyNamingPolicy = null;
            options.PropertyNameCaseInsensitive = false;
            options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            options.ReadCommentHandling = JsonCommentHandling.Skip;
            options.AllowTrailingCommas = true;
            options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            return options;
        }

        /// <summary>
        /// Reads "yyyy-MM-dd" or "yyyy-MM-dd HH:mm:ss". The seed may also write a date relative to
        /// the day the server starts: "today", "today+3", "today-1 09:30:00".
        /// </summary>
        public static DateTime ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return default;
            }
            if (text.StartsWith("today", StringComparison.Ordinal))
            {
                string rest = text.Substring(5);
                string time = null;
                int space = rest.IndexOf(' ');
                if (space >= 0)
                {
                    time = rest.Substring(space + 1);
                    rest = rest.Substring(0, space);
                }
                DateTime day = DateTime.Today.AddDays(rest.Length == 0 ? 0 : int.Parse(rest, CultureInfo.InvariantCulture));
                return time == null ? day : day.Add(TimeSpan.Parse(time, CultureInfo.InvariantCulture));
            }
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }
    }

    /// <summary>A date alone: "yyyy-MM-dd".</summary>
    public class DateConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return Json.ParseDate(reader.GetString()).Date;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A local date and time, no zone: "yyyy-MM-dd HH:mm:ss".</summary>
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTime.SpecifyKind(Json.ParseDate(reader.GetString()), DateTimeKind.Unspecified);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        }
    }
}
