/*
 * Wraps FluentFTP for single operations against one FTP host. Each public transfer or existence
 * check first calls AutoConnect, uses the current thread's client, and ends with Disconnect, so a
 * completed call leaves no open session. AutoConnect builds a passive, unencrypted client, asks
 * the server for UTF-8 names, and falls back to ISO-8859-1 when the reply is not 200 or 202.
 * Connecting is serialized across threads by lockObject, while the transfers themselves run
 * outside the lock.
 */
using FluentFTP;
using FluentFTP.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RedisHelper
{
    /// <summary>
    /// Every instance shares one host, so a new instance changes the host for all. Each thread
    /// keeps its own connection, so one thread's Disconnect never ends another thread's transfer.
    /// </summary>
    public class FtpClientHelper : IFtpClientHelper
    {
        /// <summary>
        /// ftpClient对象
        /// </summary>
        [ThreadStatic]
        private static FtpClient _ftpClient;
        /// <summary>
        /// Set by the constructor and read by AutoConnect on every thread.
        /// </summary>
        private static string _ftphost;
        /// <summary>
        /// Guards only the connect and the UTF8 negotiation.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// 构造函数
        /// 初始化FTP地址
        /// </summary>
        public FtpClientHelper(string ftphost)
        {
            _ftphost = !string.IsNullOrWhiteSpace(ftphost) && ftphost.StartsWith("ftp://") ? ftphost : "ftp://" + ftphost;
        }

        /// <summary>
        /// 是否已经连接，未连接则进行连接
        /// </summary>
        public void AutoConnect()
        {
            // A new client is built when none exists or the old one is disconnected. A failure
            // goes to the caller, so no null or stale client is used after it.
            try
            {
                if (_ftpClient != null)
                {
                    if (!_ftpClient.IsConnected)
                    {
                        FtpClient ftpClient = new FtpClient(new Uri(_ftphost), "ftpuser", "<FTP_PASSWORD>")
                        {
                            EncryptionMode = FtpEncryptionMode.None,//FtpEncryptionMode.None
                            DataConnectionType = FtpDataConnectionType.PASV //PASV
                            , Encoding = System.Text.Encoding.UTF8  //编码方式，一般是UTF8
                        };
                        lock (lockObject)
                        {
                            ftpClient.Connect();//连接到FTP服务器
                            // OPTS UTF8 ON asks the server to use UTF-8 for paths. A reply of 200
                            // or 202 keeps UTF-8; any other code switches to ISO-8859-1, which
                            // maps each byte to one character.
                            var ret = ftpClient.Execute("OPTS UTF8 ON");
                            if (!ret.Code.Equals("200") && !ret.Code.Equals("202"))
                                ftpClient.Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

                        }
                        // Stored only after Connect succeeds, so a failed connect leaves the field
                        // unchanged.
                        _ftpClient = ftpClient;
                    }
                }
                else
                {
                    FtpClient ftpClient = new FtpClient(new Uri(_ftphost), "ftpuser", "<FTP_PASSWORD>")
                    {
                        EncryptionMode = FtpEncryptionMode.None,//FtpEncryptionMode.None
                        DataConnectionType = FtpDataConnectionType.PASV //PASV
                        , Encoding = System.Text.Encoding.UTF8  //编码方式，一般是UTF8
                    };
                    lock (lockObject)
                    {
                        ftpClient.Connect();//连接到FTP服务器
                        var ret = ftpClient.Execute("OPTS UTF8 ON");
                        if (!ret.Code.Equals("200") && !ret.Code.Equals("202"))
                            ftpClient.Encoding = Encoding.GetEncoding("ISO-8859-1");
                    }
                    _ftpClient = ftpClient;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 注销FTP
        /// </summary>
        public void Disconnect()
        {
            // The client is disposed but the field keeps the reference. The next AutoConnect
            // checks IsConnected on it to decide whether to build a new client.
            if (_ftpClient != null && _ftpClient.IsConnected)
            {
                _ftpClient.Disconnect();
                _ftpClient.Dispose();
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="localPath">本地文件路径</param>
        /// <param name="remotePath">上传到FTP服务器中文件路径</param>
        public FtpStatus UploadFile(string localPath, string remotePath)
        {
            AutoConnect();
            // Any result other than Equal, including a missing remote file, leads to an upload. An
            // equal file returns Success with no transfer.
            if (_ftpClient.CompareFile(localPath, remotePath, FtpCompareOption.Auto) != FtpCompareResult.Equal)//如果不相同则重新上传
            {
                _ftpClient.RetryAttempts = 2;//3次试上传
                // Overwrite replaces the remote file, true creates missing remote folders, and
                // Retry uploads again when verification fails, up to RetryAttempts.
                FtpStatus retValue = _ftpClient.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite, true, FtpVerify.Retry);
                Disconnect();
                return retValue;
            }
            else
            {
                Disconnect();
                return FtpStatus.Success;
            }
        }

        public List<FtpResult> UploadDirectory(string localFolder, string remoteFolder)
        {
            AutoConnect();
            // Update mode uploads new files without deleting extra remote files. Skip leaves any
            // file that already exists remotely untouched, and nothing is verified.
            List<FtpResult> retValue = _ftpClient.UploadDirectory(localFolder, remoteFolder, FtpFolderSyncMode.Update, FtpRemoteExists.Skip, FtpVerify.None);
            Disconnect();
            return retValue;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="localPath">下载到本地的文件路径</param>
        /// <param name="remotePath">要下载的FTP上的文件路径</param>
        public FtpStatus DownloadFile(string localPath, string remotePath)
        {
            AutoConnect();
            _ftpClient.RetryAttempts = 2;//3次试下载
            // Append (resume) continues an existing local file instead of replacing it.
            var result = _ftpClient.DownloadFile(localPath, remotePath, FtpLocalExists.Append, FtpVerify.Retry);
            Disconnect();
            return result;
        }

        public List<FtpResult> DownloadDirectory(string localFolder, string remoteFolder)
        {
            AutoConnect();
            _ftpClient.RetryAttempts = 2;//3次试下载
            // Uses the same update mode as the upload. Append resumes existing local files, and
            // Retry downloads again when verification fails.
            List<FtpResult> retValue = _ftpClient.DownloadDirectory(localFolder, remoteFolder, FtpFolderSyncMode.Update, FtpLocalExists.Append, FtpVerify.Retry);
            Disconnect();
            return retValue;
        }

        public bool DirectoryExists(string remoteFolder)
        {
            AutoConnect();
            bool result = _ftpClient.DirectoryExists(remoteFolder);
            Disconnect();
            return result;
        }
        public bool FileExists(string remoteFolder)
        {
            AutoConnect();
            bool result = _ftpClient.FileExists(remoteFolder);
            Disconnect();
            return result;
        }

    }
}
