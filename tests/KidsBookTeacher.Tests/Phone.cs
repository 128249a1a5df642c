using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KidsBookTeacher.Tests
{
    /// <summary>Runs the app on the launcher (the phone) with the person's touches, one a line.</summary>
    public class Phone : IDisposable
    {
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "kidsbook-phone-" + Guid.NewGuid().ToString("N"));

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "KidsBookTeacher.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>The build output of a project of stubs/, in the tests' own configuration.</summary>
        public static string Built(string project)
        {
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            return Path.Combine(RepoRoot, "stubs", project, "bin", configuration, "net10.0", project + ".dll");
        }

        /// <summary>A first sign-in: credentials, remembered password, storage permission, onboarding and the legal terms.</summary>
        public static string[] FirstSignIn(string user, string password, bool remember = true)
        {
            var touches = new System.Collections.Generic.List<string> { "type UserEntry " + user, "type PasswordEntry " + password };
            if (remember) touches.Add("toggle SavePassword");
            touches.AddRange(new[] { "tap Acceder", "pick 1", "tap >", "tap >", "tap >", "tap >", "tap Fin", "toggle TermsOfService", "toggle PrivacyPolicy", "tap Aceptar" });
            return touches.ToArray();
        }

        /// <summary>Starts the app, gives it the touches and returns everything the phone printed.</summary>
        public string Run(string server, params string[] touches)
        {
            var args = "--data \"" + DataDir + "\"" + (server == null ? "" : " --server " + server);
            return Start("Launcher", args, string.Join("\n", touches) + "\n", TimeSpan.FromSeconds(120));
        }

        /// <summary>Starts the app for touches given one at a time (see Session).</summary>
        public Session Open(string server)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Built("Launcher") + "\" --data \"" + DataDir + "\" --server " + server)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            return new Session(Process.Start(info));
        }

        /// <summary>A running app: touches are sent one by one, waiting for what the screen shows.</summary>
        public class Session : IDisposable
        {
            readonly Process process;
            readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

            public Session(Process process)
            {
                this.process = process;
                process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append('\n'); };
                process.BeginOutputReadLine();
            }

            public string Output { get { lock (output) return output.ToString(); } }

            /// <summary>Sends a touch and waits until the phone shows the text after it.</summary>
            public void Send(string touch, string waitFor)
            {
                int from = Output.Length;
                process.StandardInput.WriteLine(touch);
                Shows(waitFor, from);
            }

            /// <summary>Waits until the phone has shown the text, since output position <paramref name="from"/>.</summary>
            public void Shows(string waitFor, int from = 0)
            {
                var until = DateTime.UtcNow.AddSeconds(60);
                while (Output.IndexOf(waitFor, from, StringComparison.Ordinal) < 0)
                {
                    if (DateTime.UtcNow > until) throw new TimeoutException("the phone did not show «" + waitFor + "»:\n" + Output.Substring(from));
                    Thread.Sleep(50);
                }
            }

            public void Dispose()
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(30000)) process.Kill(true);
                process.Dispose();
            }
        }

        public static string Start(string project, string args, string input, TimeSpan timeout)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + Built(project) + "\" " + args)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    process.Kill(true);
                }
                return output.Result + errors.Result;
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        }
    }
}
