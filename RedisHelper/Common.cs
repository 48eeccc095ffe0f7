/*
 * Static helpers for copying files, emptying folders, checking image extensions, hashing files
 * with MD5, comparing the installed .NET Framework version, starting tasks with a limit, and
 * logging. Each logging wrapper first sends the message to WriteLog, which prints a console line
 * and appends to a per-day text file under Log\tempLog in the application base directory. It then
 * passes the message to a named log4net logger from Log4Helper or DownloadLog4Helper. The wrappers
 * swallow every exception, so a logging failure never reaches their caller.
 */
using RedisHelpers.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace RedisHelper
{
    public class Common
    {
        /// <summary>
        /// Held by WriteLog around each append, so threads of this process do not write the day's
        /// file at the same time.
        /// </summary>
        public static readonly object lockObj = new object();


        /// <summary>
        /// Copies into destinationPath under the text after the last backslash, overwriting any
        /// file of that name: C:\in\a.jpg gives a.jpg, and a name with no backslash is kept whole
        /// because LastIndexOf returns -1. Returns false only when the source is missing.
        /// </summary>
        public static bool copyFiles(string sourceFile, string destinationPath)
        {
            bool isSuccessful = false;
            string sourceFileName = sourceFile.Substring(sourceFile.LastIndexOf('\\') + 1);

            string destinationFile = Path.Combine(destinationPath, sourceFileName);
            if (File.Exists(sourceFile))
            {
                File.Copy(sourceFile, destinationFile, true);
                isSuccessful = true;
            }
            return isSuccessful;
        }
        /// <summary>
        /// 清空文件夹
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteFolder(string dir)
        {
            if (Directory.Exists(dir)) //如果存在这个文件夹删除之 
            {
                // Only the contents are deleted. The dir itself stays, or is created when absent,
                // so on return it exists and is empty.
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(d))
                    {
                        FileInfo fi = new FileInfo(d);
                        // File.Delete throws on read-only files, so the flag is reset first. The
                        // text check also matches combined flags such as "ReadOnly, Archive".
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;
                        File.Delete(d); //直接删除其中的文件                           
                    }
                    else
                    {
                        DirectoryInfo d1 = new DirectoryInfo(d);
                        // Directory.Delete without recursion removes only empty folders, so a
                        // non-empty subfolder is emptied by recursion first. This also clears
                        // read-only files inside it.
                        if (d1.GetFileSystemInfos().Length != 0)
                        {
                            DeleteFolder(d1.FullName); ////递归删除子文件夹
                        }
                        Directory.Delete(d);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(dir); //则创建
            }
        }
        /// <summary>
        /// 判断文件是否为图片
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static bool IsImageFile(string filepath)
        {
            if (filepath == null) return false;
            // Photo.JPG yields .jpg and matches; a name with no extension yields an empty string
            // and returns false.
            filepath = Path.GetExtension(filepath).ToLower();
            if (string.IsNullOrEmpty(filepath)) return false;
            string allowExtensions = ".bmp,.png,.gif,.jpg,.jpeg,.cr2,.cr3";
            return allowExtensions.Split(',').Contains(filepath);
        }
        private static string GetDatetime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Returns the MD5 as 32 lowercase hex characters. The file is opened for reading only.
        /// Any failure to open or read the file returns "" and a length of 0, so callers must treat
        /// "" as no hash.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName, out long fileLength)
        {
            try
            {
                using (FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read))
                {
                    System.Security.Cryptography.MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    // Read while the stream is open, because a closed stream throws on Length.
                    fileLength = file.Length;
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception)
            {
                fileLength = 0;
                return "";
            }
        }
        /// <summary>
        /// WriteLog already prints one console line, so the message appears twice on the console.
        /// The log4net copy goes to the loginfo logger.
        /// </summary>
        public static void CloudLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                Log4Helper.WriteLog(content);
                Console.WriteLine(GetDatetime() + " --- " + content);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Only the log4net entry gets the exception, through the logerror logger; the temp file
        /// and the console receive content alone.
        /// </summary>
        public static void CloudLog(string content, Exception ex)
        {
            try
            {
                Common.WriteLog(content);
                Log4Helper.WriteLog(content, ex);
                Console.WriteLine(GetDatetime() + " --- " + content);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes to the temp file and the DownloadJob logger, without the second console print.
        /// The next two wrappers follow the same pattern for UploadJob and ProdCountJob.
        /// </summary>
        public static void DownloadJobWriteLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                Log4Helper.DownloadJobWriteLog(content);
            }
            catch (Exception)
            {
            }
        }
        public static void UploadJobWriteLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                Log4Helper.UploadJobWriteLog(content);
            }
            catch
            {
            }
        }
        public static void ProdCountJobWriteLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                Log4Helper.ProdCountJobWriteLog(content);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Like CloudLog, but the log4net entries go to the download loggers configured by
        /// DownloadLog4Helper.
        /// </summary>
        public static void DownloadLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                DownloadLog4Helper.WriteLog(content);
                Console.WriteLine(GetDatetime() + " --- " + content);
            }
            catch
            {
            }
        }
        public static void DownloadLog(string content, Exception ex)
        {
            try
            {
                Common.WriteLog(content);
                DownloadLog4Helper.WriteLog(content, ex);
                Console.WriteLine(GetDatetime() + " --- " + content);
            }
            catch
            {
            }
        }
        public static void GalsavanImgDLWriteLog(string content)
        {
            try
            {
                Common.WriteLog(content);
                DownloadLog4Helper.GalsavanImgDLWriteLog(content);
            }
            catch { }
        }
        /// <summary>
        /// 判断本机.net版本
        /// </summary>
        /// <returns></returns>
        public static bool GetDotNetVersion(string version)
        {
            string strVersion = "0";
            using (Microsoft.Win32.RegistryKey netRegKey = Microsoft.Win32.Registry.LocalMachine
            .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                // Keys starting with v, such as v2.0.50727 or v4, are checked. A key with its own
                // Version value is used directly; otherwise its subkeys, such as Full under v4,
                // supply one.
                foreach (string versionKeyName in netRegKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v"))
                    {
                        Microsoft.Win32.RegistryKey versionKey = netRegKey.OpenSubKey(versionKeyName);
                        string _version = (string)versionKey.GetValue("Version", "");
                        // Versions are compared as strings, not numerically: 4.8.04084 beats
                        // 4.0.30319 because its third character, 8, sorts after 0.
                        if (string.Compare(_version, strVersion) > 0)
                        {
                            strVersion = _version;
                        }

                        if (_version != "") continue;

                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            Microsoft.Win32.RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                            _version = (string)subKey.GetValue("Version", "");

                            if (string.Compare(_version, strVersion) > 0)
                            {
                                strVersion = _version;
                            }

                        }
                    }
                }
            }

            Common.CloudLog("本机.net环境检查：" + strVersion);
            // True only when the best version sorts strictly after the argument. With 4.8.04084
            // found, "4.5" gives true and "4.8.04084" gives false.
            return string.Compare(strVersion, version) > 0;
        }

        #region 日志模块
        //写入临时日志
        public static void WriteLog(string msg)
        {
            Console.WriteLine(DateTime.Now.ToString("yyy-MM-dd HH:mm:ss") + " : " + msg);
            // 设置日志路径
            string logFolder = AppDomain.CurrentDomain.BaseDirectory + "Log\\tempLog";
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            // 定义文件名
            string fileName = logFolder + "\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

            try
            {
                lock (lockObj)
                {
                    using (StreamWriter writer = File.AppendText(fileName))
                    {
                        writer.WriteLine("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 消息：" + msg);
                        writer.Flush();
                        writer.Close();
                        writer.Dispose();
                    }
                }
            }
            catch (IOException ex)
            {
                // On an IOException, the exception message, not msg, is appended outside the lock;
                // an error here reaches the caller.
                using (StreamWriter writer = File.AppendText(fileName))
                {
                    writer.WriteLine("异常：" + ex.Message);
                    writer.WriteLine("时间：" + DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                    writer.Flush();
                    writer.Close();
                    writer.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps at most threadCount unfinished tasks by blocking the caller until one ends, then
        /// drops completed ones. The list is not synchronised, so call this from one thread.
        /// Faulted or cancelled tasks do not count as running, but stay in the list so that the
        /// caller's WaitAll still sees their errors.
        /// </summary>
        public static void MultiTaskExcute(List<Task> taskList, int threadCount, Action action)
        {
            // 判断已经启动的线程数，保证线程数
            if (taskList.Count(t => !t.IsCompleted) >= threadCount)
            {
                // 等待已经启动的某个线程完成
                Task.WaitAny(taskList.Where(t => !t.IsCompleted).ToArray());

                // With threadCount 4 and four unfinished tasks, the caller blocks in WaitAny.
                // Tasks that ran to completion are then disposed and removed, and the fifth task
                // starts.
                foreach (Task task in taskList.Where(t => t.Status == TaskStatus.RanToCompletion))
                {
                    if (task.IsCompleted)
                    {
                        task.Dispose();
                    }
                }

                taskList.RemoveAll(t => t.Status == TaskStatus.RanToCompletion);
            }

            // 启动新线程
            taskList.Add(Task.Run(action));
        }

        /// <summary>
        /// Waits the same way but never disposes or removes tasks, so every call grows the list and
        /// finished tasks keep their Result values there.
        /// </summary>
        public static void MultiTaskExcute<T>(List<Task<T>> taskList, int threadCount, Func<T> action)
        {
            // 判断已经启动的线程数，保证线程数
            if (taskList.Count(t => !t.IsCompleted) >= threadCount)
            {
                // 等待已经启动的某个线程完成
                Task[] activeTaskArray = taskList.Where(t => !t.IsCompleted).ToArray();
                Task.WaitAny(activeTaskArray);
            }

            // 启动新线程
            taskList.Add(Task.Run(action));
        }
        #endregion
    }
}
