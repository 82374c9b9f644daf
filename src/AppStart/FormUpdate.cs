/*
 * Runs an update in a progress dialog. The caller must set both version documents before the form
 * loads. Loading the form starts a background worker that compares the two documents. It then
 * downloads either a single installer package or each listed file whose server date is newer. The
 * worker changes controls only through Invoke, and it closes the form or ends the application
 * itself.
 */
namespace AppStart {
    using System;
    using System.Windows.Forms;
    using System.Threading;
    using System.Net;
    using System.Xml;
    using System.IO;
    using System.Diagnostics;

    public class FormUpdate : Form {
        private ProgressBar pBar;
        private Label labTitle;
        private Button btnCancel;
        private LinkLabel linkLabel1;
        /// <summary>
        /// Created in FormUpdate_Load and marked as background, so it does not keep the process
        /// alive once the message loop ends.
        /// </summary>
        private Thread updateThread;
        /// <summary>
        /// RunUpdate reads both documents without null checks; a missing document or element lands
        /// in its catch, which exits the application.
        /// </summary>
        private XmlDocument docLocal;
        private XmlDocument docServer;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.labTitle = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // pBar
            // 
            this.pBar.Location = new System.Drawing.Point(22, 42);
            this.pBar.Name = "pBar";
            this.pBar.Size = new System.Drawing.Size(653, 34);
            this.pBar.TabIndex = 0;
            // 
            // labTitle
            // 
            this.labTitle.AutoSize = true;
            this.labTitle.Location = new System.Drawing.Point(20, 27);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = new System.Drawing.Size(53, 12);
            this.labTitle.TabIndex = 1;
            this.labTitle.Text = "下载进度";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(576, 82);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(20, 87);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(173, 12);
            this.linkLabel1.TabIndex = 3;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "升级缓慢？点击这里下载完整包";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // FormUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 119);
            this.ControlBox = false;
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.labTitle);
            this.Controls.Add(this.pBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FormUpdate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        public FormUpdate() {
            InitializeComponent();
        }

        /// <summary>
        /// 本地版本描述文件
        /// </summary>
        public XmlDocument DocLocal
        {
            get=> docLocal;
            set=> docLocal=value;
        }
        /// <summary>
        /// 服务器端版本描述文件
        /// </summary>
        public XmlDocument DocServer
        {
            get=> docServer;
            set=> docServer=value;
        }
        /// <summary>
        /// The installer branch wins when the server names an installer path and the local ver
        /// attribute sorts before the server's as a string. For example, "1.0" against "1.1" gives
        /// -1, so only the package is fetched and the file list is ignored.
        /// </summary>
        private void RunUpdate() {
            try {
                string locNum = DocLocal.DocumentElement["MSI"].Attributes["ver"].Value;
                string serNum = DocServer.DocumentElement["MSI"].Attributes["ver"].Value;
                string locPath = DocLocal.DocumentElement["MSI"].InnerText;
                string serPath = DocServer.DocumentElement["MSI"].InnerText;
                if (serPath != "" && locNum.CompareTo(serNum) == -1) {
                    string dPath = Environment.GetFolderPath(Environment.SpecialFolder.Templates) + Path.DirectorySeparatorChar;
                    // The file name carries today's date, so downloads on different days get
                    // separate files while a second download on the same day overwrites the first.
                    string dPathFile = dPath + "sky_setup" + DateTime.Today.ToString("yyyyMMdd") + ".msi";
                    this.Invoke((MethodInvoker)delegate { labTitle.Text = "正在下载安装程序..."; labTitle.Refresh(); });
                    if (DownFile(serPath, dPathFile)) {
                        if (Question("安装程序下载完成，是否现在运行它？")) {
                            _ = Process.Start(dPathFile);
                        } else {
                            _ = new Process { StartInfo = { FileName = dPath, Arguments = "/select," + dPathFile } }.Start();
                        }
                        // Saving the server document makes it the local baseline, so the next
                        // start no longer treats this version as new; a failed download skips this
                        // and the check repeats.
                        DocServer.Save(Path.Combine(Application.StartupPath, "update.xml"));
                    }
                    this.Invoke((MethodInvoker)delegate { this.Close(); });
                    return;
                }
                XmlElement eleLocal = DocLocal.DocumentElement["FileList"];
                XmlElement eleServer = DocServer.DocumentElement["FileList"];
                // A server item is downloaded when the local list has no item of that name or the
                // local date is earlier; both dates go through Convert.ToDateTime, so they must
                // parse in the current culture.
                foreach (XmlNode item in eleServer.ChildNodes) {
                    string fName = item.Attributes["name"].Value;
                    DateTime fDate = Convert.ToDateTime(item.Attributes["date"].Value);
                    XmlNode tempNode = eleLocal.SelectSingleNode("item[@name='" + fName + "']");
                    if (tempNode == null || Convert.ToDateTime(tempNode.Attributes["date"].Value) < fDate) {
                        string loc = Path.Combine(Application.StartupPath, fName);
                        string upPath = Program.upPath + fName;

                        this.Invoke((MethodInvoker)delegate () { labTitle.Text = "正在更新文件" + fName; labTitle.Refresh(); });
                        // Stops at the first failed file before update.xml is saved, so the local
                        // list keeps its old dates and already replaced files are fetched again on
                        // the next run.
                        if (!DownFile(upPath, loc)) {
                            Application.ExitThread();
                            return;
                        }
                    }
                }
                Alert("系统升级成功！");
                DocServer.Save(Path.Combine(Application.StartupPath, "update.xml"));
                Program.RunApp();
                this.Invoke((MethodInvoker)delegate () { this.Close(); });
            } catch (Exception) {
                Application.Exit();
            }
        }

        #region 消息框
        public bool Question(string msg) {
            DialogResult d = MessageBox.Show(msg, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return d == DialogResult.Yes;
        }
        private void ERR(string msg) {
            _ = MessageBox.Show(msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        private void Alert(string msg) {
            _ = MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        #endregion

        #region 下载文件

        /// <summary>
        /// Streams the response to localPath in 1 MB chunks and advances the bar by each chunk's
        /// size. Returns false after showing the error for any failure, including the request or
        /// the file open.
        /// </summary>
        private bool DownFile(string url, string localPath) {
            try {
                MethodInvoker md = null;
                long length;
                Uri httpUrl = new Uri(url);
                // 打开网络连接
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(httpUrl);
                httpReq.Method = "GET";
                httpReq.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
                httpReq.ContentType = "application/x-www-form-urlencoded";
                httpReq.Proxy = null;
                HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse();
                Stream resSt = httpRes.GetResponseStream();
                // FileMode.Create truncates an existing file, so the old copy is lost as soon as
                // the download starts.
                FileStream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                length = httpRes.ContentLength;
                this.Invoke((MethodInvoker)delegate () {
                    pBar.Maximum = Convert.ToInt32(length);
                    pBar.Value = 0;
                });
                byte[] buffer = new byte[1048576];
                int nReadSize = resSt.Read(buffer, 0, buffer.Length);
                while (nReadSize > 0) {
                    fs.Write(buffer, 0, nReadSize);
                    // Built once and reused; it captures the variable nReadSize rather than a
                    // copy. Invoke waits for the UI thread, so each call adds the chunk just
                    // written before the next Read changes it.
                    if (md == null) {
                        md = delegate () {
                            try {
                                // An increment past Maximum throws and is swallowed, leaving the
                                // bar as it was; the Invoke after the loop fills it.
                                pBar.Value = pBar.Value + nReadSize;
                            } catch {
                            }
                        };
                    }

                    this.Invoke(md);

                    nReadSize = resSt.Read(buffer, 0, buffer.Length);
                    resSt.Flush(); //清理这个缓冲区 
                }
                this.Invoke((MethodInvoker)delegate () { pBar.Value = pBar.Maximum; });
                fs.Close();
                resSt.Close();
                httpRes.Close();
                return true;
            } catch (Exception except) {
                ERR("升级文件下载失败：\n" + except.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Ends the UI message loop, so Application.Run in Main returns.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            Application.ExitThread();
        }

        private void FormUpdate_Load(object sender, EventArgs e) {
            updateThread = new Thread(new ThreadStart(RunUpdate))
            {
                IsBackground = true
            };
            updateThread.Start();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            _ = Process.Start("http://forum.example");
        }
    }
}
