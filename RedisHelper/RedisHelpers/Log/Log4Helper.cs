/*
 * Holds five named log4net loggers: a general info logger, an error logger and one per job. Each
 * method writes to the matching logger only when its level is enabled. The static constructor
 * applies log4net.config before the first write.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;

namespace RedisHelpers.Log
{
    public class Log4Helper
    {
        public static readonly ILog loginfo = LogManager.GetLogger("loginfo");
        public static readonly ILog logerror = LogManager.GetLogger("logerror");
        public static readonly ILog DownloadJob = LogManager.GetLogger("DownloadJob");
        public static readonly ILog UploadJob = LogManager.GetLogger("UploadJob");
        public static readonly ILog ProdCountJob = LogManager.GetLogger("ProdCountJob"); 
        static Log4Helper()
        {
            // Resolved against the current working directory. ConfigureAndWatch re-reads the file
            // when it changes, so levels can be altered without a restart.
            FileInfo fileInfo = new FileInfo("log4net.config");
            XmlConfigurator.ConfigureAndWatch(fileInfo);   
        }

        public static void WriteLog(string info)
        {
            if (loginfo.IsInfoEnabled)
            {
                loginfo.Info(info);
            }
        }

        /// <summary>
        /// Exceptions go to the error logger with ex attached, so stack traces appear there and not
        /// in loginfo.
        /// </summary>
        public static void WriteLog(string info, Exception ex)
        {
            if (logerror.IsErrorEnabled)
            {
                logerror.Error(info, ex);
            }
        }

        public static void DownloadJobWriteLog(string info)
        {
            if (DownloadJob.IsInfoEnabled)
            {
                DownloadJob.Info(info);
            }
        }

        public static void UploadJobWriteLog(string info)
        {
            if (UploadJob.IsInfoEnabled)
            {
                UploadJob.Info(info);
            }
        }

        public static void ProdCountJobWriteLog(string info)
        {
            if (ProdCountJob.IsInfoEnabled)
            {
                ProdCountJob.Info(info);
            }
        }
    }
}
