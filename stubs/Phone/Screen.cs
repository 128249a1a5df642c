// Stand-in of what the phone shows outside the app's own page: what an intent, a toast or the
// system would do is written here as one line; the launcher prints it.
using System;

namespace Phone
{
    public static class Screen
    {
        public static Action<string> Output = Console.WriteLine;

        public static void Log(string line) => Output(line);
    }
}
