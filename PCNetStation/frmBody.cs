using FluentFTP;
using PCJobs;
using PCNetStation.Properties;
using RedisHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PCNetStation
{
    public partial class frmBody : Form
    {
        private System.Timers.Timer tmrAnim;
        private TaskScheduleForm scheduleForm { get; set; }

        public frmBody()
        {
            // Runs before the controls exist. CloseFormNow only queues Application.Exit after 1 s,
            // so construction still completes.
            CheckRuntime();

            InitializeComponent();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
        }
        /// <summary>
        /// 检查运行环境
        /// </summary>
        public void CheckRuntime()
        {

            if (!RedisHelper.Common.GetDotNetVersion("4.7"))
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = "explorer.exe";
                info.Arguments = "RuntimeSoft";
                Process p = Process.Start(info);
                p.WaitForExit();

                DialogResult dr = MessageBox.Show("当前缺少运行环境，请双击安装！\n \n 安装完成后请重新打开本工具软件。", "提示", MessageBoxButtons.OK);
                if (dr == DialogResult.OK)
                {
                    CloseFormNow();
                }
                else
                    CloseFormNow();

            }

        }
        public void CloseFormNow()
        {
            bBusy = false;
            Activate();
            Task.Delay(1000).ContinueWith((t) =>
            {
                Application.Exit();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private bool bBusy = false;
        private bool bExit = false;
        private bool IsUpdate = false;
        private string updateArguments = string.Empty;
        private void Form1_Load(object sender, EventArgs e)
        {
            // True means this form is closing for an update, so login and start-up are skipped.
            if (UpdateVersion())
            {
                return;
            }

            string filePath = AppDomain.CurrentDomain.BaseDirectory + "LoginInfo";
            if (!File.Exists(filePath))
            {
                // With no saved account, the login dialog takes over. Its save path creates and
                // initializes another frmBody, so this one stays uninitialized.
                LoginInputText inputText = new LoginInputText();
                inputText.ShowDialog();
                return;

            }
            else
            {
                string info;
                using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    StreamReader read = new StreamReader(fs);
                    info = read.ReadToEnd();
                    read.Close();
                }
                if (string.IsNullOrWhiteSpace(info))
                {
                    LoginInputText inputText = new LoginInputText();
                    inputText.ShowDialog();
                    return;
                }

                // The file must hold "folder|account"; without a '|', arr[1] throws.
                string[] arr = info.Split('|');
                RedisHelper.Common.CloudLog($"获取账号{arr[1]}，工作路径：{arr[0]}");
                // Set before FormInit, which shows RetoucherID in the menu.
                ConfigManager.PCDir = arr[0];
                ConfigManager.RetoucherID = arr[1];

                FormInit();
            }

        }
        public void FormInit()
        {
            //首次运行时本窗体不显示，创建句柄后定时器才能切换到界面线程
            if (!IsHandleCreated)
                CreateHandle();
            ni.Visible = true;
            ni.Icon = Resources.ico3;
            //消息循环结束时移除托盘图标（Mono 的托盘图标不随窗体释放，进程结束时再移除会出错）
            Application.ThreadExit += (s, e) => ni.Visible = false;
            ni.BalloonTipClicked += new EventHandler(NotifyIcon1_BalloonTipClicked);
            mnuVersion.Text = "当前版本: " + ConfigManager.CurrentVersion;
            mnuUserLogin.Text = "当前用户: " + ConfigManager.RetoucherID;
            bBusy = true;
            RebuildMenu();

            // Subscribed before JobFactory.Init, so any events raised during Init are handled.
            JobFactory.OnStart += JobFactory_OnStart;
            JobFactory.OnFinish += JobFactory_OnFinish;
            JobFactory.ShowMsg += JobFactory_ShowMsg;
            JobFactory.openScheForm += JobFactory_OpenScheForm;

            // The tray icon changes from ico3 to ico2 while Init runs.
            ni.Icon = Resources.ico2;
            bool bResult = JobFactory.Init();
            if (!bResult)
            {
                MessageBox.Show("启动失败,请稍后重试！", "启动失败");
                CloseFormNow();
                return;
            }

            //自动开机启动
            try
            {
                //exe的名称
                string name = "zenbeRoPCNet";
                //获取exe的路径
                string path = this.GetType().Assembly.Location;
                RedisHelper.Common.CloudLog($"获取exe路径 {path}");
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.ClassesRoot;
                RedisHelper.Common.CloudLog("获取注册表信息");
                // Writing under HKEY_CLASSES_ROOT and HKEY_LOCAL_MACHINE needs administrator
                // rights. A denial lands in the catch below.
                Microsoft.Win32.RegistryKey key2 = key.CreateSubKey(name, true);

                object exePath = key2.GetValue("URL Protocol");
                // If the key is already registered with this exe path, this returns early. The Run
                // entry below is therefore written only on the pass that registers the protocol.
                if (exePath != null && exePath.ToString() == path)
                {
                    return;
                }
                //设置为自动执行exe
                key2.SetValue("URL Protocol", path);
                // The default value together with the "URL Protocol" value make Windows treat the
                // key as a URL scheme.
                key2.SetValue("", $"URL:{name} Protocol Handler");
                RedisHelper.Common.CloudLog("写入注册表成功！");

                Microsoft.Win32.RegistryKey target = key2.CreateSubKey("shell");
                target = target.CreateSubKey("open");
                target = target.CreateSubKey("command", true);
                // Quoted so that a path containing spaces is passed as one command.
                target.SetValue("", string.Format("\"{0}\"", path));
                RedisHelper.Common.CloudLog("注册表设置开机启动成功！");

                Microsoft.Win32.RegistryKey key3 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key3.SetValue(name, path);

            }
            catch (Exception ex)
            {
                RedisHelper.Common.CloudLog($"注册表写入失败：{ex.Message}----{ex.StackTrace}");
                MessageBox.Show("错误：" + ex.Message + $"  \n 首次运行 请先关闭360、QQ安全管家、火绒、安全狗等安全软件，再运行本程序。", "注册表写入失败");

            }
        }
        private void JobFactory_OpenScheForm()
        {
            //任务在后台线程上打开进度窗口：窗口在界面线程上显示，不另开消息循环（Mono 下两个线程各有窗口会互相卡住，在对话框的消息循环里退出时主循环不结束）
            if (InvokeRequired)
            {
                // Needs the handle that FormInit creates.
                BeginInvoke(new Action(JobFactory_OpenScheForm));
                return;
            }
            if (scheduleForm == null)
            {
                scheduleForm = new TaskScheduleForm();
                scheduleForm.StartPosition = FormStartPosition.CenterScreen;
                scheduleForm.Show();
            }
            else
            {
                // A disposed form cannot be shown again, so a new one is made.
                if (scheduleForm.IsDisposed)
                {
                    scheduleForm = new TaskScheduleForm();
                    scheduleForm.Show();
                }
                else if (scheduleForm.Visible == false)
                {
                    // A hidden form is disposed first so that its refresh timer, held in
                    // components, stops.
                    scheduleForm.Dispose();
                    scheduleForm = new TaskScheduleForm();
                    scheduleForm.Show();
                }
                else
                {
                    scheduleForm.Activate();
                }
            }


        }

        private void JobFactory_ShowMsg(string msg, string title)
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        private void JobFactory_OnFinish(string JobName, bool bSuccess, string Message)
        {
            tmrAnim.Stop();
        }
        private void JobFactory_OnStart(string JobName, bool bSuccess, string Message)
        {
            if (tmrAnim == null)
            {
                tmrAnim = new System.Timers.Timer(500);
                tmrAnim.Interval = 500;
                //托盘图标在界面线程上切换
                tmrAnim.SynchronizingObject = this;
                tmrAnim.Elapsed += TmrAnim_Elapsed;
                tmrAnim.Enabled = true;
            }

            if (!string.IsNullOrEmpty(JobName))
            {
                try
                {
                    // Only the items named in RebuildMenu ("上传", "下载") exist. Any other name finds
                    // no item, and the exception is swallowed.
                    mnuBody.Items[JobName].Text = JobName + " " + Message;
                }
                catch
                {
                }
            }
            // Restarts a timer that OnFinish stopped; on a running timer it has no effect.
            tmrAnim.Start();
        }
        private void TmrAnim_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // mnuBody.Tag is the toggle, so the icon alternates between ico2 and ico1 on each 500
            // ms tick.
            if (mnuBody.Tag == null)
            {
                ni.Icon = Resources.ico2;
                mnuBody.Tag = "1";
            }
            else
            {
                ni.Icon = Resources.ico1;
                mnuBody.Tag = null;
            }
        }
        private void NotifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            //新消息提示窗口被点击
        }
        private void RebuildMenu()
        {
            // Insert(0) moves the item just added to the top. After both pairs, the menu begins
            // 上传, 下载.
            ToolStripItem tsi = mnuBody.Items.Add("下载");
            tsi.Name = "下载";
            mnuBody.Items.Insert(0, tsi);

            tsi = mnuBody.Items.Add("上传");
            tsi.Name = "上传";
            mnuBody.Items.Insert(0, tsi);

        }

        private void mnuBody_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

            switch (e.ClickedItem.Name)
            {
                case "mnuSchduleTb"://进度明细
                    JobFactory_OpenScheForm();
                    break;
                case "mnuLog":
                    {

                        //修改账号
                        LoginInputText inputText = new LoginInputText();
                        inputText.updateflag = 1;
                        inputText.Show();
                        break;
                    }
                case "mnuExit":
                    // Disabled so that further clicks cannot queue another exit before the first
                    // one happens.
                    mnuExit.Text = "正在退出...";
                    mnuExit.Enabled = false;

                    CloseFormNow();

                    break;
            }
        }


        /// <summary>
        /// 更新版本
        /// </summary>
        private bool UpdateVersion()
        {
            bool isUpdate = false;

            string ftpHost = ConfigManager.FtpHost;
            // With no FTP host configured, no update check is made.
            if (string.IsNullOrWhiteSpace(ftpHost))
                return isUpdate;

            try
            {
                FtpClientHelper helper = new FtpClientHelper(ftpHost);
                string directory = "PCNetStationVersion";
                string versionFile = directory + "/version";
                if (helper.DirectoryExists(directory) && helper.FileExists(versionFile))
                {
                    string localVersionPath = Path.Combine(Directory.GetCurrentDirectory(), "PCUpdate", "PCVersion", "version");
                    //下载会续传已有的文件，先删除上次的版本文件，每次都读取服务器上的版本
                    if (File.Exists(localVersionPath))
                        File.Delete(localVersionPath);
                    var status = helper.DownloadFile(localVersionPath, versionFile);
                    if (status != FtpStatus.Success)
                    {
                        return isUpdate;
                    }
                    string version;
                    using (FileStream fs = File.Open(localVersionPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        StreamReader read = new StreamReader(fs);
                        version = read.ReadToEnd();
                        read.Close();
                    }
                    // Versions are whole numbers: a server "12" against a current "11" offers the
                    // update. Text that is not a number throws, is logged below, and start-up
                    // continues.
                    if (Convert.ToInt32(version) > Convert.ToInt32(ConfigManager.CurrentVersion))
                    {
                        DialogResult result = MessageBox.Show($"发现新版本 {version},请升级！", "新版本", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        if (result == DialogResult.Yes) //更新  
                        {
                            string localDirectory = Path.Combine(Directory.GetCurrentDirectory(), "PCUpdate", "PCVersion");
                            // Files land under PCUpdate/PCVersion/PCNetStationVersion/<version>,
                            // with the remote path kept below the local folder. That is where they
                            // are listed next.
                            List<FtpResult> localPath = helper.DownloadDirectory(localDirectory, directory + "/" + version);
                            string currentDirectory = Path.Combine("PCUpdate/PCVersion/PCNetStationVersion", version);

                            //先处理升级程序PCUpdate更新问题
                            List<string> files = Directory.GetFiles(localDirectory + "/PCNetStationVersion/" + version).Where((m) =>
                            {
                                return Path.GetFileNameWithoutExtension(m).Contains("PCUpdate");
                            }).ToList();
                            if (files.Count > 0)
                            {
                                foreach (string fileNameTemp in files)
                                {
                                    //升级程序更新
                                    string fileName = Path.GetFileName(fileNameTemp);
                                    string updateFilePath = Path.Combine(Directory.GetCurrentDirectory(), fileName);
                                    RedisHelper.Common.CloudLog("要更新的本地升级程序：" + updateFilePath);
                                    File.Copy(fileNameTemp, updateFilePath, true);
                                }
                            }
                           
                            // For example, version 12 on Windows gives
                            // "PCUpdate/PCVersion/PCNetStationVersion\12|PCNetStation.exe". That
                            // is the update folder, relative to the working directory, followed by
                            // the program to start.
                            string arguments = currentDirectory + "|" + "PCNetStation.exe";
                            updateArguments = arguments;
                            IsUpdate = true;
                            // Hooked before Close so the updater starts only once this form has
                            // closed.
                            this.FormClosed += FrmBody_FormClosed;
                            Close();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                RedisHelper.Common.CloudLog("更新程序报错：" + ex.Message + " --- " + ex.StackTrace);

            }
            return isUpdate;
        }

        private void FrmBody_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (IsUpdate)
            {
                //启动升级程序，传递参数：最新版本的路径及程序名称
                string path = Application.StartupPath + "\\PCUpdate.exe";
                Task.Delay(1000).Wait();
                // The updater is launched only if the file is present.
                if (File.Exists(path))
                    Process.Start(path, updateArguments);
            }
        }
    }
}
