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

        private static Process Start(string app)
        {
            var info = new ProcessStartInfo("mono", "PCNetStation.exe") { WorkingDirectory = app, UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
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

        private static void Stop(string app)
        {
            Process.Start("pkill", "-f " + Path.GetDirectoryName(app)).WaitForExit();
        }

        [Fact]
        public void TheStartChecksTheRuntimeAndRegistersTheProgram()
        {
            var app = CopyApp("up" + Guid.NewGuid().ToString("N").Substring(0, 8));
            try
            {
                var process = Start(app);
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
                Stop(app);
            }
        }

        [Fact]
        public void ANewerVersionOnTheFtpHostIsDownloadedAndHandedToPCUpdate()
        {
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
                ftp.UploadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PCUpdate.exe"), "PCNetStationVersion/2023002/PCUpdate.exe", FtpRemoteExists.Overwrite, true);
                ftp.Upload(System.Text.Encoding.UTF8.GetBytes("2023002"), "PCNetStationVersion/version", FtpRemoteExists.Overwrite, true);
            }
            try
            {
                Start(app);
                WaitFor(() => File.Exists(Path.Combine(app, "PCUpdate", "PCVersion", "version")));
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
                Stop(app);
                // Without its version file the FTP host offers no update to the next start.
                using (var ftp = Ftp()) ftp.DeleteFile("PCNetStationVersion/version");
            }
        }
    }
}
