using FluentFTP;
using System.Collections.Generic;

namespace RedisHelper
{
    /// <summary>
    /// Contract only: single-file methods return a FluentFTP FtpStatus, folder methods return one
    /// FtpResult per file moved. Both methods take the local path first and the remote path second.
    /// </summary>
    public interface IFtpClientHelper
    {
        /// <summary>
        /// 上传单个文件
        /// </summary>
        /// <param name="remotePath">远程文件路径</param>
        /// <param name="localPath">本地文件路径</param>
        FtpStatus UploadFile(string localPath, string remotePath);

        /// <summary>
        /// 上传本地目录到FTP服务器
        /// </summary>
        /// <param name="remoteFolder">远程目录 --目标目录</param>
        /// <param name="localFolder">本地目录 --源目录</param>
        List<FtpResult> UploadDirectory(string localFolder, string remoteFolder);

        /// <summary>
        /// 下载文件到本地
        /// </summary>
        /// <param name="localPath">本地文件路径</param>
        /// <param name="remotePath">远程文件路径</param>
        FtpStatus DownloadFile(string localPath, string remotePath);


        /// <summary>
        /// 从FTP服务器下载文件夹到本地
        /// </summary>
        /// <param name="localFolder">本地目录 --路径必须真实存在</param>
        /// <param name="remoteFolder">远程目录</param>
        List<FtpResult> DownloadDirectory(string localFolder, string remoteFolder);
    }
}
