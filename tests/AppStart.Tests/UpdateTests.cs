/*
 * xUnit creates a fresh UpdateTests per test, so each test gets its own Run, which Dispose tears
 * down. Tests rewrite the served update.xml, start AppStart, and answer its dialogs by title. They
 * judge the result by SkyScraper's log ("runok" means it was launched), by which files appeared in
 * the program directory, and by whether AppStart wrote a local update.xml.
 */
namespace AppStart.Tests {
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    public class UpdateTests : IDisposable {
        private readonly Run run = new Run();

        public void Dispose() => run.Dispose();

        private string Prog(string name) => Path.Combine(run.Prog, name);

        [Fact]
        public void UpToDateStartsSkyScraperAndDownloadsNothing() {
            // An identical local update.xml leaves nothing newer on the server.
            File.Copy(Path.Combine(run.Sky, "update.xml"), Prog("update.xml"));
            run.Start();
            run.Exited();
            Assert.Equal("runok", run.Log());
            Assert.False(File.Exists(Prog("jordan.dll")));
        }

        [Fact]
        public void UnreachableServerStartsSkyScraper() {
            // The rewritten URL names loopback port 1, which the test expects to be unreachable.
            // Startup must still fall through to SkyScraper.
            run.UpPath("http://127.0.0.1:1/sky/");
            run.Start();
            run.Exited();
            Assert.Equal("runok", run.Log());
        }

        [Fact]
        public void OptionalUpdateAsksCancelNoOrYes() {
            // Three starts share one program directory. Press waits for its button's window
            // itself, so the later rounds need no separate Window call.
            run.Start();
            _ = run.Window("升级提示");
            run.Press("Cancel");
            run.Exited();
            // Cancel must quit without launching SkyScraper, so the log is still empty.
            Assert.Equal("", run.Log());

            run.Start();
            run.Press("No");
            run.Exited();
            Assert.Equal("runok", run.Log());
            Assert.False(File.Exists(Prog("jordan.dll")));

            run.Start();
            run.Press("Yes");
            run.Press("OK");
            run.Exited();
            Assert.True(File.Exists(Prog("jordan.dll")));
        }

        [Fact]
        public void ForcedUpdateFetchesMissingAndNewerFilesOnly() {
            // 服务器上没有 SkyScraper.exe：它与本地同日期，若被下载就会报错
            run.Server("<Request>False", "<Request>True");
            // extra.dll is absent locally, so it must be fetched despite its old date.
            run.Server("</FileList>", "<item name=\"extra.dll\" date=\"2000-1-1\"></item></FileList>");
            File.WriteAllText(Path.Combine(run.Sky, "extra.dll"), "extra");
            run.Start();
            _ = run.Window("提示");
            run.Press("OK");
            run.Exited();
            Assert.Equal("runok", run.Log());
            Assert.Equal(File.ReadAllText(Path.Combine(run.Sky, "jordan.dll")), File.ReadAllText(Prog("jordan.dll")));
            Assert.Equal("extra", File.ReadAllText(Prog("extra.dll")));
            // After a successful update, the server's update.xml is kept locally, so the next
            // start sees nothing new.
            Assert.Contains("extra.dll", File.ReadAllText(Prog("update.xml")));

            run.Start();
            run.Exited();
            // The log holds one line per launch, so the second start adds a second "runok" without
            // any dialog.
            Assert.Equal("runok" + Environment.NewLine + "runok", run.Log());
        }

        [Fact]
        public void InstallerUpdateDownloadsIntoTemplatesAndAsks() {
            string templates = Directory.CreateDirectory(Path.Combine(run.Home, "Templates")).FullName;
            run.Server("<Request>False", "<Request>True");
            run.Server("<MSI ver=\"1.0\"></MSI>", "<MSI ver=\"2.0\">http://127.0.0.1:" + run.Port + "/sky/setup.msi</MSI>");
            File.WriteAllText(Path.Combine(run.Sky, "setup.msi"), "setup");
            run.Start();
            _ = run.Window("提示");
            // The test ends with AppStart still waiting at its question, and Dispose kills it.
            _ = run.Window("Yes");
            // The installer lands in ~/Templates as "sky_setup" followed by today's date as
            // yyyyMMdd and ".msi".
            Assert.Equal("setup", File.ReadAllText(Path.Combine(templates, "sky_setup" + DateTime.Today.ToString("yyyyMMdd") + ".msi")));
            Assert.False(File.Exists(Prog("jordan.dll")));
        }

        [Fact]
        public void FailedDownloadSaysErrorAndLeaves() {
            run.Server("<Request>False", "<Request>True");
            // missing.dll is listed but not served, so its download fails.
            run.Server("</FileList>", "<item name=\"missing.dll\" date=\"2000-1-1\"></item></FileList>");
            run.Start();
            _ = run.Window("错误");
            run.Press("OK");
            run.Exited();
            Assert.Equal("", run.Log());
            // No local update.xml is written, so the next start offers the update again.
            Assert.False(File.Exists(Prog("update.xml")));
        }

        [Fact]
        public void CancelWhileDownloadingLeaves() {
            run.Server("<Request>False", "<Request>True");
            run.Server("</FileList>", "<item name=\"slow.dll\" date=\"2000-1-1\"></item></FileList>");
            // A named pipe with no writer makes the server's read of slow.dll block, which holds
            // the download open so the progress window stays up.
            Process.Start("mkfifo", Path.Combine(run.Sky, "slow.dll")).WaitForExit();
            run.Start();
            _ = run.Window("正在更新文件slow.dll");
            run.Press("取消");
            run.Press("OK");
            run.Exited();
            Assert.Equal("", run.Log());
        }
    }
}
