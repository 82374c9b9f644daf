/*
 * Each instance builds a throwaway temp tree with three parts: a program directory holding
 * AppStart and SkyScraper copied from the test output, a server directory that python3 serves over
 * HTTP on a free loopback port, and a private HOME. The constructor points AppStart's config at
 * that server and returns only once the server accepts connections. Tests then edit update.xml
 * with Server, launch AppStart under mono with Start, and find and click its dialogs by exact
 * title through xdotool. They read what SkyScraper appended to its log. Dispose kills whatever is
 * still running and deletes the whole tree.
 */
namespace AppStart.Tests {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// 一次运行：测试自己的程序目录、本机空闲端口上的升级服务器替身，以及 Xvfb 上的对话框。
    /// </summary>
    sealed class Run : IDisposable {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so each Run gets its own
        /// directory and runs do not share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "appstart-" + Guid.NewGuid().ToString("N"));
        public string Prog => Path.Combine(Root, "prog");
        public string Sky => Path.Combine(Root, "srv", "sky");
        public string Home => Path.Combine(Root, "home");
        public int Port;
        Process server, app;

        public Run() {
            string bin = AppDomain.CurrentDomain.BaseDirectory, stubs = bin;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) {
                // BaseDirectory ends with a separator, and GetDirectoryName("/a/b/") gives "/a/b",
                // so without TrimEnd the walk upward would never move.
                stubs = Path.GetDirectoryName(stubs.TrimEnd(Path.DirectorySeparatorChar));
            }
            _ = Directory.CreateDirectory(Prog);
            _ = Directory.CreateDirectory(Sky);
            _ = Directory.CreateDirectory(Home);
            foreach (string f in new[] { "AppStart.exe", "AppStart.exe.config", "SkyScraper.exe" }) {
                File.Copy(Path.Combine(bin, f), Path.Combine(Prog, f));
            }
            foreach (string f in Directory.GetFiles(Path.Combine(stubs, "stubs", "update-server", "sky"))) {
                File.Copy(f, Path.Combine(Sky, Path.GetFileName(f)));
            }
            // Binding port 0 lets the OS choose a free port. The listener is stopped again so
            // python3 can bind that same number.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // The config file must point at this server before any Start, because AppStart reads
            // its update URL from it.
            UpPath("http://127.0.0.1:" + Port + "/sky/");
            // The server's root is Root/srv, so the URL path /sky/ maps onto Sky.
            // BeginErrorReadLine keeps draining the redirected request log so it never fills the
            // pipe.
            server = Process.Start(new ProcessStartInfo("python3", "-m http.server " + Port + " --bind 127.0.0.1 --directory " + Path.Combine(Root, "srv")) { UseShellExecute = false, RedirectStandardError = true });
            server.BeginErrorReadLine();
            Until(() => { try { using (new TcpClient("127.0.0.1", Port)) { return true; } } catch (SocketException) { return false; } }, "升级服务器");
        }

        public void UpPath(string url) {
            string config = Path.Combine(Prog, "AppStart.exe.config");
            // "." does not match a newline, so every <value>…</value> on a line gets the URL,
            // including ones in other settings.
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config), "<value>.*</value>", "<value>" + url + "</value>"));
        }

        /// <summary>改写服务器上的 update.xml。</summary>
        public void Server(string from, string to) {
            string xml = Path.Combine(Sky, "update.xml");
            // Plain Replace changes every occurrence; if `from` is not present, the file is
            // rewritten unchanged and nothing fails.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace(from, to));
        }

        public void Start() {
            ProcessStartInfo si = new ProcessStartInfo("mono", "AppStart.exe") { WorkingDirectory = Prog, UseShellExecute = false };
            // HOME is redirected so per-user paths such as ~/Templates resolve inside Home and are
            // deleted afterwards.
            si.EnvironmentVariables["HOME"] = Home;
            app = Process.Start(si);
        }

        /// <summary>等到名为 name 的窗口出现。</summary>
        public string Window(string name) {
            string id = null;
            // The assignment inside the lambda keeps the first window whose title matches exactly.
            // Polling repeats the whole search until it matches.
            Until(() => (id = Array.Find(Xdotool("search --name .").Split('\n'), w => w != "" && Xdotool("getwindowname " + w) == name)) != null, "窗口 " + name);
            return id;
        }

        /// <summary>按下名为 name 的按钮。</summary>
        public void Press(string name) => _ = Xdotool("mousemove --window " + Window(name) + " 5 5 click 1");

        /// <summary>等到程序退出。</summary>
        public void Exited() => Assert.True(app.WaitForExit(60000), "AppStart 没有退出");

        /// <summary>SkyScraper 替身写下的日志；没有启动时为空。</summary>
        public string Log() {
            string log = Path.Combine(Prog, "SkyScraper.log");
            // AppStart may exit before the SkyScraper it launched has written its line, hence the
            // fixed wait.
            Thread.Sleep(3000);
            return File.Exists(log) ? File.ReadAllText(log).Trim() : "";
        }

        static string Xdotool(string args) {
            Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Output is read to the end before WaitForExit so a full stdout pipe cannot block
            // xdotool.
            string s = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return s;
        }

        static void Until(Func<bool> done, string what) {
            // done runs before any sleep, so an immediate success costs nothing. Otherwise it
            // gives up after 300 tries of 100 ms, about 30 s.
            for (int i = 0; !done(); i++) {
                Assert.True(i < 300, "等不到" + what);
                Thread.Sleep(100);
            }
        }

        public void Dispose() {
            // app stays null when Start was never called, hence the null check.
            foreach (Process p in new[] { app, server }) {
                if (p != null && !p.HasExited) {
                    p.Kill();
                }
            }
            Directory.Delete(Root, true);
        }
    }
}
