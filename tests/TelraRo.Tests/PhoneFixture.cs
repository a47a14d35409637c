// Shared test fixture: the server stand-in (stubs/Server) started once per run on a free port, a
// fresh phone (stubs/Phone) per test, and small helpers to find and use what the screen shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraRo.Tests
{
    /// <summary>The server stand-in, started on first use and killed when the test run ends.</summary>
    public static class Server
    {
        static readonly List<string> lines = new List<string>();
        static readonly Lazy<string> url = new Lazy<string>(Launch);

        public static string Url => url.Value;

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "TelraRo.slnx"))) dir = dir.Parent;
                return dir?.FullName ?? throw new InvalidOperationException("TelraRo.slnx not found above " + AppContext.BaseDirectory);
            }
        }

        /// <summary>Every line the server printed so far.</summary>
        public static string[] Lines { get { lock (lines) return lines.ToArray(); } }

        /// <summary>Waits for the newest printed line matching pattern (e.g. the e-mailed code) and returns its match.</summary>
        public static Match WaitForLine(string pattern, int timeoutMs = 10000)
        {
            var re = new Regex(pattern);
            var sw = Stopwatch.StartNew();
            while (true)
            {
                var m = Lines.Reverse().Select(l => re.Match(l)).FirstOrDefault(x => x.Success);
                if (m != null) return m;
                if (sw.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("server printed no line matching " + pattern + ":\n" + string.Join("\n", Lines));
                Thread.Sleep(50);
            }
        }

        /// <summary>An http address on a loopback port that nothing listens on.</summary>
        public static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        static string Launch()
        {
            var config = AppContext.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            var dir = Path.Combine(RepoRoot, "stubs", "Server");
            var dll = Path.Combine(dir, "bin", config, "net10.0", "Server.dll");
            var address = FreeAddress();
            var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(dll);
            psi.ArgumentList.Add("--urls");
            psi.ArgumentList.Add(address);
            var process = Process.Start(psi);
            DataReceivedEventHandler keep = (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.OutputDataReceived += keep;
            process.ErrorDataReceived += keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(true); } catch { } };
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                for (var sw = Stopwatch.StartNew(); ; Thread.Sleep(100))
                {
                    try { http.GetAsync(address + "/images/").Wait(); break; }
                    catch when (sw.Elapsed < TimeSpan.FromSeconds(60) && !process.HasExited) { }
                }
            }
            Environment.SetEnvironmentVariable("TELRARO_SERVER", address);
            Environment.SetEnvironmentVariable("TELRARO_GOOGLE_URL", address);
            return address;
        }
    }

    /// <summary>Base class of the job tests: a fresh phone (new data folder, new App) per test.</summary>
    public abstract class PhoneTest : IDisposable
    {
        protected PhoneRunner P;
        protected readonly string Home;

        // The test thread runs the phone's main loop and blocks a pool thread; with the default minimum
        // (one thread per core) the app's Task.Run work can wait for a new pool thread longer than the
        // phone's quiet time, and the screen is read before the data arrives.
        static PhoneTest() => ThreadPool.SetMinThreads(Math.Max(16, Environment.ProcessorCount), Math.Max(16, Environment.ProcessorCount));

        protected PhoneTest()
        {
            _ = Server.Url;
            Home = Path.Combine(Path.GetTempPath(), "telraro-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Restart();
        }

        /// <summary>Starts the phone (again) on the same data folder: a new App, as after closing it.</summary>
        protected void Restart()
        {
            // One test process runs many apps: the earlier apps' view models must be collected, or
            // their MessagingCenter subscriptions (weakly held) also answer this app's messages.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            P = PhoneRunner.Start(dataHome: Home);
            P.QuietMs = QuietMs;
        }

        /// <summary>The phone's quiet time (ms) before a screen counts as settled.</summary>
        protected virtual int QuietMs => 700;

        /// <summary>The phone's data folder (secure storage, Download, Pictures/Screenshots).</summary>
        protected string DataFolder => Path.Combine(Home, "phone");

        protected string Send(string line) => P.Send(line);
        protected string Run(params string[] lines) => P.Run(lines);

        /// <summary>Number of the nth (1-based) numbered element whose screen text contains text; fails if none.</summary>
        protected int N(string text, int nth = 1)
        {
            var n = TryN(text, nth);
            Assert.True(n > 0, "no element \"" + text + "\" on the screen:\n" + P.Screen);
            return n;
        }

        protected int TryN(string text, int nth = 1)
        {
            foreach (var line in P.Screen.Split('\n'))
            {
                var marks = Regex.Matches(line, @"\[(\d+)\] ");
                for (int i = 0; i < marks.Count; i++)
                {
                    var end = i + 1 < marks.Count ? marks[i + 1].Index : line.Length;
                    var segment = line.Substring(marks[i].Index, end - marks[i].Index);
                    if (segment.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 && --nth == 0) return int.Parse(marks[i].Groups[1].Value);
                }
            }
            return 0;
        }

        /// <summary>Taps the element showing text; returns what was printed.</summary>
        protected string Tap(string text, int nth = 1) => Send("tap " + N(text, nth));

        /// <summary>Types into the entry whose placeholder (or text) contains field.</summary>
        protected string Type(string field, string text) => Send("type " + N(field) + " " + text);

        /// <summary>`open VmName args` through the app's NavigationService.</summary>
        protected string Open(string vm, string args = "") => Send(("open " + vm + " " + args).TrimEnd());

        /// <summary>Sends "wait 0.25" until cond holds: app code awaiting Task.Delay is not seen as pending
        /// work by the phone. Do not use while a dialog is open (a line answers it).</summary>
        protected void WaitFor(Func<bool> cond, string what, double seconds = 10)
        {
            for (var sw = Stopwatch.StartNew(); !cond(); Send("wait 0.25"))
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what + ":\n" + P.Screen);
        }

        /// <summary>Signs in to Instagram on the sign-in page as a seed user; the main tabs then show.</summary>
        protected string SignIn(string user = "maria", string password = "secret1")
        {
            var printed = Type("Instagram Username", user) + Type("Instagram Password", password) + Tap("button \"signin\"");
            WaitFor(() => P.DialogOpen || P.Screen.StartsWith("== InstagramFeedPage"), "the Discover tab");
            if (P.DialogOpen) printed += Send("Ok"); // the feed's one-time "Tips" alert
            Assert.Contains("== InstagramFeedPage \"Discover\"", P.Screen);
            return printed;
        }

        /// <summary>Restarts the app with a seed user's Instagram credentials stored (job 1's path): it
        /// opens on the main tabs, Discover first. Quicker than SignIn.</summary>
        protected void StartSignedIn(string user = "maria", string password = "secret1")
        {
            Xamarin.Essentials.SecureStorage.SetAsync("instaUsername", user).Wait();
            Xamarin.Essentials.SecureStorage.SetAsync("instaPassword", password).Wait();
            Restart();
            if (P.DialogOpen) Send("Ok");
            Assert.StartsWith("== InstagramFeedPage \"Discover\"", P.Screen);
        }

        public virtual void Dispose()
        {
            if (!P.IsOff) P.Send("quit");
            try { Directory.Delete(Home, true); } catch { }
        }
    }
}
