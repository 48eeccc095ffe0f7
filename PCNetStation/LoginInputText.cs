using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCJobs;
using System.IO;
namespace PCNetStation
{
    public partial class LoginInputText : Form
    {
        /// <summary>
        /// 0 on first run: saving opens the main window. 1 when the account is changed from the
        /// menu: saving asks for a restart and exits.
        /// </summary>
        public int updateflag { get; set; } = 0;
        public LoginInputText()
        {
            InitializeComponent();

            FormClosed += LoginInputText_FormClosed;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folder = new FolderBrowserDialog() { Description = "请选择工作目录路径", RootFolder = Environment.SpecialFolder.MyComputer };
            if (folder.ShowDialog() == DialogResult.OK)
            {
                string resultPath = folder.SelectedPath;
                textBox1.Text = resultPath;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string folderPath = textBox1.Text;
            string account = textBox2.Text;
            if (string.IsNullOrWhiteSpace(folderPath) || string.IsNullOrWhiteSpace(account))
            {
                MessageBox.Show("目录或者修片师账号必填！", "信息必填提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Stored as "folder|account", the format read back by LoginInputText_Load and
            // frmBody.Form1_Load.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "LoginInfo";
            string info = folderPath + "|" + account;
            File.WriteAllText(filePath, info);
            ConfigManager.PCDir = folderPath;
            ConfigManager.RetoucherID = account;
            this.Close();
            Task.Delay(1200).Wait();
            CloseWin();
        }

        private void CloseWin()
        {
            string infoMessage = "保存成功！";
            // Taken before updateflag changes below, so the first-run path (0, then 1) does not
            // exit.
            bool isExit = updateflag == 1;
            if (updateflag == 1)
            {
                infoMessage = "修改成功，请手动启动程序！";
            }
            if (updateflag == 0)
            {
                frmBody frm = new frmBody();
                // Set before the message box, so the delayed check in LoginInputText_FormClosed
                // sees 1 and keeps the new main window running.
                updateflag = 1;
                // The main form is not shown. FormInit creates its handle and puts the icon in the
                // tray.
                frm.FormInit();
            }
            DialogResult dr = MessageBox.Show(infoMessage);
            if (dr == DialogResult.OK)
            {
            }
            //提示关闭后再退出：提示框开着时退出，Mono 下提示框的消息循环会收走退出消息
            if (isExit)
            {
                Task.Delay(3000).ContinueWith((t) =>
                {
                    Application.Exit();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void LoginInputText_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing without saving leaves updateflag at 0, which ends the application after 1 s.
            Task.Delay(1000).ContinueWith((t) =>
            {
                //保存后 updateflag 已为 1，不退出
                if (updateflag == 0)
                    Application.Exit();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void LoginInputText_Load(object sender, EventArgs e)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "LoginInfo";
            if (!File.Exists(filePath))
            {
                return;
            }

            string info;
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                StreamReader read = new StreamReader(fs);
                info = read.ReadToEnd();
                read.Close();
            }
            if (string.IsNullOrWhiteSpace(info))
            {
                return;
            }
            // The file must contain a '|'; otherwise arr[1] throws.
            string[] arr = info.Split('|');
            textBox1.Text = arr[0];
            textBox2.Text = arr[1];
        }
    }
}
