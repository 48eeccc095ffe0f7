/*
 * Copies an update folder's files and subfolders over the working directory, then launches an
 * application from there. Main takes one argument shaped "folder|exe", waits three seconds, and
 * copies the folder's top-level files except those whose name contains "PCUpdate". It then copies
 * each subdirectory whose path lacks "bak" through CopyEntireDir and starts the named exe.
 * WriteLog records each step to the console and to a daily file, and Main logs any exception
 * before rethrowing it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCUpdate
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no argument the program exits without logging, copying or starting anything.
            if (args.Length == 0) return;
            string argument = args[0];
            WriteLog("收到更新的参数：" + argument);
            // Blocks for three seconds before any file is read or copied.
            Task.Delay(3 * 1000).Wait();
            var param = argument.Split('|');//第一个参数是更新版本文件夹路径，第二个参数是PCNetStation文件名
            string updatePath = param?[0];
            try
            {
                // Path.Combine returns the second path unchanged when it is rooted, so the folder
                // may be given as an absolute path or as a path relative to the working directory.
                updatePath = Path.Combine(Directory.GetCurrentDirectory(), updatePath);
                WriteLog("本地版本文件路径：" + updatePath);
                //更新文件
                if (Directory.Exists(updatePath))
                {
                    // Only top-level files are taken here, and the subfolders are handled further
                    // down.
                    var allfiles = Directory.GetFiles(updatePath)?.Where(m => !Path.GetFileNameWithoutExtension(m).Contains("PCUpdate"));
                    WriteLog("需要更新的文件：" + String.Join("\n", allfiles));
                    foreach (var file in allfiles)
                    {
                        string fileName = Path.GetFileName(file);
                        //更新的文件如果是自己就不覆盖，不然会出错，先下载PCUpdate.exe，然后在启动命令里更新其他的。
                        if (fileName.Contains("PCUpdate"))
                            continue;
                        string destDir = Path.Combine(Directory.GetCurrentDirectory(), fileName);
                        WriteLog("要更新的本地文件：" + destDir);
                        // Passing true overwrites an existing local file of the same name.
                        File.Copy(file, destDir, true);
                    }
                    //更新目录
                    var allDirs = Directory.GetDirectories(updatePath)?.Where(m => !m.Contains("bak")).ToList();
                    // The "bak" test runs on the full path, so if the update folder's own path
                    // contains "bak", every subdirectory is skipped.
                    if (allDirs != null && allDirs.Count > 0)
                    {
                        foreach (var dir in allDirs)
                        {
                            var dirInfo = new DirectoryInfo(dir);
                            var destDir = Directory.GetCurrentDirectory() + "\\" + dirInfo.Name;
                            WriteLog($"更新目录：{dir}目标目录：{destDir}");
                            CopyEntireDir(dir, destDir);
                        }
                    }

                    // The optional second field picks the exe to start: "Update|App.exe" starts
                    // App.exe from the working directory, while "Update" alone starts
                    // PCNetStation.exe.
                    string startFileName = (param.Length > 1 ? param[1] : null) ?? "PCNetStation.exe";
                    string updateExePath = Path.Combine(Directory.GetCurrentDirectory(), startFileName);
                    //启动exe更新应用
                    WriteLog($"更新文件成功，打开 {startFileName} : " + updateExePath);
                    Process.Start(updateExePath);
                }
            }
            catch (Exception e)
            {
                WriteLog("更新文件产生错误:" + e.Message + "---" + e.StackTrace);
                // Rethrowing after logging lets the exception end the process as unhandled.
                throw;
            }
        }

        public static void CopyEntireDir(string sourcePath, string destPath)
        {
            foreach (var folder in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                if (!Directory.Exists(folder.Replace(sourcePath, destPath)))
                    Directory.CreateDirectory(folder.Replace(sourcePath, destPath));
            }
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }
            foreach (var file in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(sourcePath, destPath), true);
        }

        /// <summary>
        /// Appends each message with a timestamp and a separator to Log\yyyy-MM-dd.txt under the
        /// base directory, creating the Log folder on first use.
        /// </summary>
        public static void WriteLog(String msg)
        {
            Console.WriteLine(msg);

            String logPath = AppDomain.CurrentDomain.BaseDirectory + "Log";
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            string logFile = AppDomain.CurrentDomain.BaseDirectory + "Log" + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

            try
            {
                using (StreamWriter sw = File.AppendText(logFile))//将返回值写日志
                {
                    sw.WriteLine("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 消息：" + msg);
                    sw.WriteLine("**************************************************");
                    sw.WriteLine();
                    // Update the underlying file.
                    sw.Flush();
                    //Close the file
                    sw.Close();
                    sw.Dispose();
                }
            }
            catch (IOException e)
            {
                // On an IO error the same file is reopened to record the error message, and a
                // failure here propagates to the caller.
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine("异常：" + e.Message);
                    sw.WriteLine("时间：" + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                    sw.WriteLine("**************************************************");
                    sw.WriteLine();
                    // Update the underlying file.
                    sw.Flush();
                    //Close the file
                    sw.Close();
                    sw.Dispose();
                }
            }
        }
    }
}
