// The launcher: plays the phone for the app's Android head on the Android stand-in. It creates the
// app's MainActivity, calls OnCreate and OnResume as Android would, runs the phone's main thread,
// prints the screen after each change and takes the person's touches from standard input, one a
// line (see Touches.cs). It ends when the app closes itself or the input ends.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Content;
using Phone;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    static class Program
    {
        static int settleMs = 300;

        static int Main(string[] args)
        {
            string data = "phone-data", server = null, share = null, shareText = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--server": server = args[i + 1]; break;
                    case "--share": share = args[i + 1]; break;
                    case "--share-text": shareText = args[i + 1]; break;
                    case "--settle": settleMs = int.Parse(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("uso: Launcher [--data DIR] [--server URL] [--share FICHERO | --share-text TEXTO] [--settle MS]");
                        return 2;
                }
            }

            // The phone's storage: the app's private folder ($HOME/Documents) and its sd card live here.
            data = Path.GetFullPath(data);
            Environment.SetEnvironmentVariable("HOME", data);
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            if (server != null)
            {
                // The app's server address, set on the phone like any of its settings.
                Xamarin.Essentials.Preferences.Set("ServerURL", server);
            }

            DiagnosticListener.AllListeners.Subscribe(new NetworkWatch());
            MainLoop.Attach();
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();

            var activity = new KidsBookTeacher.Droid.MainActivity();
            if (share != null || shareText != null)
            {
                activity.Intent = Touches.ShareIntent(share, shareText);
                if (!activity.Handles(activity.Intent))
                {
                    Console.Error.WriteLine("La app no acepta lo compartido (" + activity.Intent.Type + ")");
                    return 2;
                }
            }
            activity.PerformCreate(null);
            activity.PerformResume();

            var touches = new Touches(activity);
            var screen = new ScreenPrinter();
            while (!MainLoop.HasQuit)
            {
                Settle();
                screen.PrintIfChanged();
                string line;
                while (!input.TryTake(out line, 20))
                {
                    if (input.IsCompleted || MainLoop.HasQuit) return 0;
                    if (MainLoop.RunPending(0))
                    {
                        Settle();
                        screen.PrintIfChanged();
                    }
                }
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try
                {
                    touches.Execute(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("[no se puede] " + e.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs the phone until the app is quiet: nothing ran for a while, no request is on the
        /// network and no UI handler is still at work, unless it waits for the person's answer.
        /// </summary>
        public static void Settle(int minimumMs = 0)
        {
            var start = DateTime.UtcNow;
            var quiet = DateTime.UtcNow;
            Platform.Update();
            while (!MainLoop.HasQuit)
            {
                if (MainLoop.RunPending(20))
                {
                    Platform.Update();
                    quiet = DateTime.UtcNow;
                    continue;
                }
                var now = DateTime.UtcNow;
                bool busy = NetworkWatch.InFlight > 0 || (MainLoop.PendingOperations > 0 && !Dialogs.Waiting);
                if (busy) quiet = now;
                if ((now - quiet).TotalMilliseconds >= settleMs && (now - start).TotalMilliseconds >= minimumMs) return;
                if ((now - start).TotalSeconds > 60) return;
            }
        }
    }

    /// <summary>Counts the requests the phone has on the network.</summary>
    class NetworkWatch : IObserver<DiagnosticListener>, IObserver<System.Collections.Generic.KeyValuePair<string, object>>
    {
        static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }
        }

        public void OnNext(System.Collections.Generic.KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
