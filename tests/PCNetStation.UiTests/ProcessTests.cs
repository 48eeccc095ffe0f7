using FluentFTP;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PCNetStation.UiTests
{
    /// <summary>
    /// PCNetStation.exe started as its user starts it, from a copy of its folder, under Xvfb.
    /// </summary>
    public class ProcessTests
    {
        private static string CopyApp(string login)
        {
            var app = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"), "PCNetStation");
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(app);
            foreach (var file in Directory.GetFiles(bin).Where(m => !Path.GetFileName(m).StartsWith("PCNetStation") || Path.GetFileName(m).StartsWith("PCNetStation.exe")))
                if (!file.EndsWith(".sqlite")) File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            var work = Path.Combine(Path.GetDirectoryName(app), "work");
            Directory.CreateDirectory(work);
            File.WriteAllText(Path.Combine(app, "LoginInfo"), work + "|" + login);
            return app;
        }

        /// <summary>
        /// Starts the program in a process group of its own, which PCUpdate and the program it
        /// starts again join too.
        /// </summary>
        private static Process Start(string app, string display = null)
        {
            var info = new ProcessStartInfo("setsid", "mono PCNetStation.exe") { WorkingDirectory = app, UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (display != null) info.EnvironmentVariables["DISPLAY"] = display;
            var process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            return process;
        }

        private static string Log(string app)
        {
            var file = Path.Combine(app, "Log", "tempLog", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            return File.Exists(file) ? PCJobs.TextHelper.ReadText(file) : "";
        }

        private static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        private static string RegistryValue(string key, string name)
        {
            var file = Path.Combine("/etc/mono/registry", key, "values.xml");
            try
            {
                return System.Xml.Linq.XDocument.Load(file).Root.Elements("value").FirstOrDefault(m => (string)m.Attribute("name") == name)?.Value;
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return null; // not there yet, or being written
            }
        }

        /// <summary>
        /// Ends the process started and its group.
        /// </summary>
        private static void Stop(Process process)
        {
            Process.Start(new ProcessStartInfo("kill", "-KILL -- -" + process.Id) { UseShellExecute = false, RedirectStandardError = true }).WaitForExit();
            process.WaitForExit(10000);
        }

        [Fact]
        public void TheStartChecksTheRuntimeAndRegistersTheProgram()
        {
            var app = CopyApp("up" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var process = Start(app);
            try
            {
                WaitFor(() => Log(app).Contains("注册表设置开机启动成功"));
                Thread.Sleep(1000);

                var log = Log(app);
                Assert.Contains("本机.net环境检查：4.8.04084", log);
                Assert.Contains("注册并且监听消费者", log);
                Assert.DoesNotContain("注册表写入失败", log);
                Assert.False(process.HasExited);
                // Read from Mono's registry store, which the program writes a few seconds after a
                // change; this process keeps its own copy of keys it has opened.
                var exe = Path.Combine(app, "PCNetStation.exe");
                WaitFor(() => RegistryValue(@"ClassesRoot/zenberopcnet", "URL Protocol") == exe, 10);
                WaitFor(() => RegistryValue(@"ClassesRoot/zenberopcnet/shell/open/command", "") == "\"" + exe + "\"", 10);
                WaitFor(() => RegistryValue(@"LocalMachine/software/microsoft/windows/currentversion/run", "zenbeRoPCNet") == exe, 10);
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void ExitInTheTrayMenuEndsTheProgram()
        {
            // A display of its own with a system tray (README), so that the program's icon is the
            // only one: bottom right of the screen, its menu above it with 任务进度明细 and 退出.
            var screen = Process.Start("Xvfb", ":98 -screen 0 1280x800x24");
            Thread.Sleep(1000);
            var tray = Process.Start(new ProcessStartInfo("trayer", "--edge bottom --align right --widthtype pixel --width 120 --height 32") { UseShellExecute = false, EnvironmentVariables = { ["DISPLAY"] = ":98" } });
            var app = CopyApp("ux" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var process = Start(app, ":98");
            void Mouse(string action) => Process.Start(new ProcessStartInfo("xdotool", "mousemove " + action) { UseShellExecute = false, EnvironmentVariables = { ["DISPLAY"] = ":98" } }).WaitForExit();
            try
            {
                WaitFor(() => Log(app).Contains("注册表设置开机启动成功"));
                Thread.Sleep(1000);
                // 退出 while the progress window is open.
                Mouse("1266 784 click 3");
                Thread.Sleep(1500);
                Mouse("1140 727 click 1");
                Thread.Sleep(2000);
                Mouse("1266 784 click 3");
                Thread.Sleep(1500);
                Mouse("1200 771 click 1");

                Assert.True(process.WaitForExit(15000));
            }
            finally
            {
                Stop(process);
                tray.Kill();
                screen.Kill();
            }
        }

        [Fact]
        public void ANewerVersionOnTheFtpHostIsDownloadedAndHandedToPCUpdate()
        {
            // FluentFTP's net45 build ends the program under Mono now and then (Directory.Build.props).
            Assert.StartsWith(".NETStandard", typeof(FtpClient).Assembly.GetCustomAttributes(false).OfType<System.Runtime.Versioning.TargetFrameworkAttribute>().Single().FrameworkName);
            var app = CopyApp("uv" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var host = new Uri("ftp://" + System.Configuration.ConfigurationManager.AppSettings["FtpHost"]);
            FtpClient Ftp()
            {
                var client = new FtpClient(host.Host, host.Port, "ftpuser", "<FTP_PASSWORD>");
                client.Connect();
                return client;
            }
            using (var ftp = Ftp())
            {
                ftp.Upload(System.Text.Encoding.UTF8.GetBytes("2023002"), "PCNetStationVersion/2023002/notes-2023002.txt", FtpRemoteExists.Overwrite, true);
                ftp.Upload(System.Text.Encoding.UTF8.GetBytes("2023002"), "PCNetStationVersion/version", FtpRemoteExists.Overwrite, true);
            }
            // The version file of an earlier check, as long as the new one, is read again.
            Directory.CreateDirectory(Path.Combine(app, "PCUpdate", "PCVersion"));
            File.WriteAllText(Path.Combine(app, "PCUpdate", "PCVersion", "version"), "2023001");
            var process = Start(app);
            try
            {
                WaitFor(() => { try { return File.ReadAllText(Path.Combine(app, "PCUpdate", "PCVersion", "version")) == "2023002"; } catch (IOException) { return false; } });
                Thread.Sleep(3000);
                // 发现新版本 2023002 asks in a message box in the middle of the screen; Enter says Yes.
                Process.Start("xdotool", "mousemove 640 400 key Return").WaitForExit();

                WaitFor(() => File.Exists(Path.Combine(app, "notes-2023002.txt")));
                Assert.True(File.Exists(Path.Combine(app, "PCUpdate", "PCVersion", "PCNetStationVersion", "2023002", "notes-2023002.txt")));
                // PCUpdate copied the version folder over the program's and started it again.
                WaitFor(() => Log(app).Split(new[] { "本机.net环境检查" }, StringSplitOptions.None).Length > 2);
                // Under Mono its base folder is the one above the program's (README).
                var updateLog = Path.Combine(Path.GetDirectoryName(app), "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
                Assert.Contains("收到更新的参数：PCUpdate/PCVersion/PCNetStationVersion/2023002|PCNetStation.exe", File.ReadAllText(updateLog));
            }
            finally
            {
                Stop(process);
                // Without its version file the FTP host offers no update to the next start.
                using (var ftp = Ftp()) ftp.DeleteFile("PCNetStationVersion/version");
            }
        }
    }
}
