/*
 * Holds three named log4net loggers for download logging and routes messages to them. Plain text
 * goes to downloadinfo or GalsavanImgDL, and text with an exception goes to downloaderror at Error
 * level.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace RedisHelpers.Log
{
    public class DownloadLog4Helper
    {
        public static readonly ILog loginfo = LogManager.GetLogger("downloadinfo");
        public static readonly ILog logerror = LogManager.GetLogger("downloaderror");
        public static readonly ILog GalsavanImgDL = LogManager.GetLogger("GalsavanImgDL");
        static DownloadLog4Helper()
        {
            // The relative name resolves against the current working directory, and
            // ConfigureAndWatch reloads the settings when the file changes.
            FileInfo fileInfo = new FileInfo("log4netDL.config");
            XmlConfigurator.ConfigureAndWatch(fileInfo);
        }

        public static void WriteLog(string info)
        {
            if (loginfo.IsInfoEnabled)
            {
                loginfo.Info(info);
            }
        }

        public static void WriteLog(string info, Exception ex)
        {
            if (logerror.IsErrorEnabled)
            {
                logerror.Error(info, ex);
            }
        }
        public static void GalsavanImgDLWriteLog(string info)
        {
            if (GalsavanImgDL.IsInfoEnabled)
            {
                GalsavanImgDL.Info(info);
            }
        }
    }
}
