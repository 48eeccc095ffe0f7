using System;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using PCJobs;
using RedisHelper;

namespace PCNetStation
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            #region 通过Mutex判断程序是否已经在运行
            // The named mutex is created already owned; ret is true only when no other process
            // holds this name, and the using block keeps it until Main returns.
            using (Mutex mutex = new Mutex(true, "PCNetStation", out bool ret))
            {
                if (ret)//获取互斥量成功说明没有运行该程序的进程
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    //管理员身份
                    WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
                    WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
                    if (windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        TextHelper.WriteLog("管理员身份启动");
                        // Run blocks until the form closes, so the mutex stays held for the
                        // program's whole life.
                        Application.Run(new frmBody());
                    }
                    else
                    {
                        TextHelper.WriteLog("非管理员身份启动");
                        ProcessStartInfo ProcessInfo = new ProcessStartInfo();
                        ProcessInfo.UseShellExecute = true;
                        ProcessInfo.WorkingDirectory = Environment.CurrentDirectory;
                        ProcessInfo.FileName = Application.ExecutablePath;
                        // The "runas" verb with UseShellExecute asks Windows to start a new,
                        // elevated copy of this executable.
                        ProcessInfo.Verb = "runas";
                        try
                        {
                            TextHelper.WriteLog("尝试设置以管理员身份启动");
                            Process.Start(ProcessInfo);
                        }
                        catch
                        {
                            // Process.Start throws when elevation is refused or fails; this
                            // process then just ends.
                            return;
                        }
                        Application.Exit();
                    }
                }
                else//获取互斥量失败说明已经有一个该程序的进程在运行，让当前进程直接退出
                {
                    MessageBox.Show("应用程序已经在运行中...");
                    Thread.Sleep(4000);
                }
            }
            #endregion
        }
    }
}
