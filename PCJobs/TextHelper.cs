/*
 * Appends, reads and logs plain text files for the jobs. WriteText appends to any file the caller
 * names. WriteLog writes a timestamped line to the console and to a daily file under the
 * application's Log folder. Each writer is serialized by its own static lock within this process.
 * The read methods open files with read, write and delete sharing, so they can run while other
 * handles still write to or delete the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PCJobs
{
    public class TextHelper
    {
        /// <summary>
        /// 写入text文档（追加）
        /// </summary>
        /// <param name="logPath"></param>
        /// <param name="txtcontant"></param>
        private static readonly object lockObj = new object();
        /// <summary>
        /// WriteText and WriteLog hold different locks, so one never waits on the other; neither
        /// lock has any effect across processes.
        /// </summary>
        private static readonly object lockObj2 = new object();
        public static void WriteText(string logPath, string txtcontant)
        {
            // Null, empty or whitespace-only text writes nothing, not even an empty line.
            if (string.IsNullOrWhiteSpace(txtcontant)) return;
            lock (lockObj)
            {
                // AppendText creates the file when it is missing, but not its directory.
                using (StreamWriter sw = File.AppendText(logPath))
                {
                    sw.WriteLine(txtcontant);
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
        }

        /// <summary>
        /// 逐行（插入）读取txt文档
        /// </summary>
        /// <param name="logPath"></param>
        /// <returns></returns>
        public static List<string> ReadTextList(string logPath)
        {
            List<string> list = new List<string>();
            // FileMode.Open throws when the file is missing rather than returning an empty list.
            using (FileStream fs = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                StreamReader sr = new StreamReader(fs);
                string str = "";
                // Reading stops at the first empty or whitespace line as well as at end of file;
                // example: lines "a", "", "b" yield only "a".
                do
                {
                    str = sr.ReadLine();
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        list.Add(str);
                    }
                } while (!string.IsNullOrWhiteSpace(str));
                sr.Close();
            }
            // Repeated lines are collapsed, so each text appears once.
            return list.Distinct().ToList();
        }

        /// <summary>
        /// 读取txt文档
        /// </summary>
        /// <param name="logPath"></param>
        /// <returns></returns>
        public static string ReadText(string logPath)
        {
            string str;
            using (FileStream fs = File.Open(logPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                StreamReader sr = new StreamReader(fs);
                // Returns the whole content including line breaks; an empty file gives an empty
                // string.
                str = sr.ReadToEnd();
                sr.Close();
            }
            return str;
        }

        /// <summary>
        /// 写入Log文档（追加）
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteLog(string msg)
        {
            Console.WriteLine(System.DateTime.Now.ToString("yyy-MM-dd HH:mm:ss") + " : " + msg);
            string logDir = System.AppDomain.CurrentDomain.BaseDirectory + "Log";
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            // One file per day, named by the current date as Log\yyyy-MM-dd.txt and built by plain
            // concatenation onto BaseDirectory.
            string logPath = System.AppDomain.CurrentDomain.BaseDirectory + "Log\\" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
            try
            {
                lock (lockObj2)
                {
                    using (StreamWriter sw = File.AppendText(logPath))
                    {
                        sw.WriteLine("时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 消息：" + msg);
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
                }
            }
            catch (IOException ex)
            {
                // The fallback write runs outside the lock and is not caught itself, so a second
                // IOException reaches the caller.
                using (StreamWriter sw = File.AppendText(logPath))
                {
                    sw.WriteLine("异常：" + ex.Message);
                    sw.WriteLine("时间：" + System.DateTime.Now.ToString("yyy-MM-dd HH:mm:ss"));
                    sw.Flush();
                    sw.Close();
                    sw.Dispose();
                }
            }
        }
    }
}
