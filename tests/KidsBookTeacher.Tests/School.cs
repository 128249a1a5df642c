/*
 * Starts the built server as a child dotnet process on a free loopback port, collects what it
 * prints into Log, and blocks until the port accepts connections; Dispose kills the process tree.
 * Line is a TCP relay that a phone can be pointed at instead of the server: each accepted
 * connection is paired with a new connection to the server and bytes are copied both ways. Cut
 * closes every relayed pair and, while the line is cut, closes new ones at once.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace KidsBookTeacher.Tests
{
    /// <summary>The school's server stand-in, on a free port of this machine, with fresh seed data.</summary>
    public class School : IDisposable
    {
        readonly Process process;

        /// <summary>
        /// Written from the output event thread and read by tests, so every access takes the lock.
        /// </summary>
        readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

        public string Url { get; }

        /// <summary>What the server printed: a line per request, and the device of each sync.</summary>
        public string Log { get { lock (log) return log.ToString(); } }

        public School() : this("")
        {
        }

        /// <summary>A server started with its settings changed, e.g. "--min-version 2".</summary>
        public static School With(string args) => new School(args);

        School(string args)
        {
            // Binding port 0 lets the OS pick a free port; the listener is stopped again so the
            // server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Phone.Built("Server") + "\" --urls " + Url + " " + args)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // Only standard output goes into Log; standard error is read as well but its lines are
            // not kept.
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls every 100 ms for up to 30 seconds; after that the filter no longer matches and
            // the SocketException leaves the constructor.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (var client = new TcpClient()) client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException) when (DateTime.UtcNow < until)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kill(true) also ends the process's children.
            process.Kill(true);
            process.Dispose();
        }
    }

    /// <summary>The phone's line to the server: while cut, each connection is taken and closed at once.</summary>
    public class Line : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port for the relay.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Both sockets of every relayed pair, guarded by a lock since the accept loop runs on
        /// another thread.
        /// </summary>
        readonly System.Collections.Generic.List<TcpClient> open = new System.Collections.Generic.List<TcpClient>();
        /// <summary>
        /// Volatile because the accept loop reads it while tests set it.
        /// </summary>
        volatile bool cut;

        public string Url { get; }

        public Line(string server)
        {
            var target = new Uri(server);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            // The accept loop runs in the background until it ends with an exception once Dispose
            // stops the listener.
            Task.Run(async () =>
            {
                while (true)
                {
                    var phone = await listener.AcceptTcpClientAsync();
                    if (cut)
                    {
                        phone.Close();
                        continue;
                    }
                    var school = new TcpClient(target.Host, target.Port);
                    lock (open) open.AddRange(new[] { phone, school });
                    // One copy per direction; when either side ends, the socket on the other side
                    // is closed so its peer sees the end too.
                    _ = phone.GetStream().CopyToAsync(school.GetStream()).ContinueWith(t => school.Close());
                    _ = school.GetStream().CopyToAsync(phone.GetStream()).ContinueWith(t => phone.Close());
                }
            });
        }

        /// <summary>Cuts the line (true), closing what is open, or mends it (false).</summary>
        public void Cut(bool cut)
        {
            // Every relayed pair is closed on mending as well, so the phone has to reconnect.
            this.cut = cut;
            lock (open) open.ForEach(x => x.Close());
        }

        public void Dispose()
        {
            listener.Stop();
            // The listener stops first, then all relayed connections are closed.
            Cut(true);
        }
    }
}
