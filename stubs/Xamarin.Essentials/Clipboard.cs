// Stand-in for Xamarin.Essentials Clipboard: the phone's clipboard, held in memory for the run.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static volatile string text;

        public static bool HasText => !string.IsNullOrEmpty(text);

        public static Task<string> GetTextAsync() => Task.FromResult(text);

        public static Task SetTextAsync(string text)
        {
            Clipboard.text = text;
            return Task.CompletedTask;
        }
    }
}
