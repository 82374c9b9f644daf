/*
 * Starts the updater as a single instance and checks the server's version document against the
 * local one. It then either shows the update dialog or launches the main program directly. Any
 * failure while loading or comparing the documents falls through to launching the main program
 * unchanged.
 */
namespace AppStart {
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    static class Program {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main() {
            // The named mutex lets only the first running instance proceed; any later one returns
            // without doing anything.
            _ = new Mutex(false, "MimeTec_SkyScraper_Update_EXE", out bool createdNew);
            if (createdNew) {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                try {
                    XmlDocument localDoc = new XmlDocument();
                    string localXmlPath = Path.Combine(Application.StartupPath, "update.xml");
                    if (!File.Exists(localXmlPath)) {
                        // Without a local update.xml, a built-in document with the same layout
                        // stands in as the local baseline.
                        localDoc.LoadXml(GetXml());
                    } else {
                        localDoc.Load(localXmlPath);
                    }

                    XmlDocument serverDoc = new XmlDocument();
                    // The server document is read from the configured base URL with DTDs ignored.
                    using (XmlReader serverReader = XmlReader.Create(upPath + "update.xml", new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore })) {
                        serverDoc.Load(serverReader);
                    }

                    DateTime localDate = Convert.ToDateTime(localDoc.DocumentElement["PublishDate"].InnerText);
                    DateTime serverDate = Convert.ToDateTime(serverDoc.DocumentElement["PublishDate"].InnerText);

                    // Only a later server PublishDate leads to an update; an equal or earlier date
                    // falls through to RunApp.
                    if (localDate < serverDate) {
                        // Request set to true makes the update mandatory and skips the prompt.
                        // Otherwise Cancel exits without starting anything, No starts the main
                        // program without updating, and Yes opens the dialog.
                        bool request = Convert.ToBoolean(serverDoc.DocumentElement["Request"].InnerText);
                        if (!request) {
                            DialogResult d = MessageBox.Show("系统发现新的版本，是否现在升级？", "升级提示", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                            switch (d) {
                                case DialogResult.Cancel:
                                    Application.ExitThread();
                                    return;
                                case DialogResult.No:
                                    RunApp();
                                    return;
                                default:
                                    break;
                            }
                        }
                        FormUpdate frm = new FormUpdate { DocLocal = localDoc, DocServer = serverDoc };
                        Application.Run(frm);
                        return;
                    }
                } catch (Exception) {
                }
                RunApp();
            }
        }

        private static string GetXml() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Empty);
            _ = sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            _ = sb.Append("<Application Name=\"SkyScriper\" version=\"1.0\">");
            _ = sb.Append("<PublishDate>2011-6-1</PublishDate>");
            _ = sb.Append("<Request>True</Request>");
            _ = sb.Append("<MSI ver=\"1.0\"></MSI>");
            _ = sb.Append("<FileList>");
            _ = sb.Append("<item name=\"jordan.dll\" date=\"2011-6-1\"></item>");
            _ = sb.Append("<item name=\"SkyScraper.exe\" date=\"2011-6-1\"></item>");
            _ = sb.Append("</FileList>");
            _ = sb.Append("</Application>");
            return sb.ToString();
        }

        /// <summary>
        /// Starts the main executable that sits beside this one with the argument runok, then ends
        /// this thread's message loop.
        /// </summary>
        public static void RunApp() {
            _ = Process.Start(Path.Combine(Application.StartupPath, "SkyScraper.exe"), "runok");
            Application.DoEvents();
            Application.ExitThread();
        }
        /// <summary>
        /// 升级服务器地址
        /// </summary>
        public static string upPath = Properties.Settings.Default.UpPath;
    }
}
