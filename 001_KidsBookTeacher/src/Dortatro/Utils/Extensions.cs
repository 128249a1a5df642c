using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Dortatro.Utils
{
    public static class Extensions
    {
        public static string ToStringNullSafe(this object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>Copies an object into another type that has the same JSON fields.</summary>
        public static U CloneJson<T, U>(this T source)
        {
            return JsonConvert.DeserializeObject<U>(JsonConvert.SerializeObject(source));
        }

        /// <summary>Pushes the page unless it is already on top, so a double tap opens it once.</summary>
        public static async Task PushAsyncSingle(this INavigation navigation, Page page, bool animated = true)
        {
            if (navigation.NavigationStack.LastOrDefault() != page)
            {
                await navigation.PushAsync(page, animated);
            }
        }
    }

    public static class URLUtils
    {
        static readonly Regex url = new Regex(@"^(https?://|www\.)\S+$", RegexOptions.IgnoreCase);

        public static bool IsURL(string text)
        {
            return text != null && url.IsMatch(text.Trim());
        }
    }
}
