// Stand-in for Xamarin.Essentials Launcher, Browser, Share and PhoneDialer: what the phone would
// hand to another app (a browser, the mail app, the share sheet, the dialer) is written on the
// phone's screen log (stubs/Phone).
using System;
using System.Threading.Tasks;
using Phone;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            Screen.Log("[intent] android.intent.action.VIEW " + uri.OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            Screen.Log("[navegador] " + new Uri(uri).OriginalString);
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        /// <summary>The share sheet, titled <paramref name="title"/>, offering <paramref name="text"/>.</summary>
        public static Task RequestAsync(string text, string title)
        {
            string oneLine = (text ?? "").Replace("\r\n", "\n").Replace("\n", " / ");
            Screen.Log("[compartir] " + title + ": " + oneLine);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>Opens the dialer with the number; a null or blank number throws ArgumentNullException.</summary>
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Screen.Log("[intent] android.intent.action.DIAL tel:" + number);
        }
    }
}
