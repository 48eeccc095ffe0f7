/*
 * Reads the application's appSettings once into static readonly fields and exposes them through
 * static properties, so most values are fixed for the life of the process; PCDir and RetoucherID
 * have setters and can change. The ApiKey and ServerUrl settings are read without a null check, so
 * if either key is missing the type initializer throws on first use of any member. IpAddress is
 * not a setting: GetIpAddress or a read of ApiServerOnline fills it, and it stays null until one
 * of them runs.
 */
using RestSharp;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace PCJobs
{
    /// <summary>
    /// Config配置管理类
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Redis连接字符串
        /// </summary>
        private readonly static string _redis_server_addr = System.Configuration.ConfigurationManager.AppSettings["RedisConnectionString"];

        /// <summary>
        /// Redis连接地址
        /// </summary>
        public static string redis_server_addr { get { return _redis_server_addr; } }
        /// <summary>
        /// 订单文件夹
        /// </summary>
        private readonly static string pcDir = System.Configuration.ConfigurationManager.AppSettings["LocalDir"]?.ToString();

        /// <summary>
        /// Has no initializer and is not filled from the pcDir field, so it reads null until a
        /// caller assigns it; UploadFile.UploadPath builds every order path from it.
        /// </summary>
        public static string PCDir { get; set; }

        /// <summary>
        /// 工位
        /// </summary>
        private readonly static string retoucherID = System.Configuration.ConfigurationManager.AppSettings["LoginID"]?.ToString();

        /// <summary>
        /// Starts from the LoginID setting, but the setter lets later code replace it for the rest
        /// of the process.
        /// </summary>
        public static string RetoucherID { get; set; } = retoucherID;

        /// <summary>
        /// Ip地址
        /// </summary>
        private static string _IpAddress = null;

        /// <summary>
        /// 服务器Key
        /// </summary>
        private readonly static string apiKey = System.Configuration.ConfigurationManager.AppSettings["ApiKey"].ToString();
        /// <summary>
        /// 自动更新
        /// </summary>
        private readonly static string autoUpdate = System.Configuration.ConfigurationManager.AppSettings["AutoUpdate"]?.ToString();
        public static string AutoUpdate { get => autoUpdate; }

        /// <summary>
        /// 服务器地址
        /// </summary>
        private readonly static string serverUrl = System.Configuration.ConfigurationManager.AppSettings["ServerUrl"].ToString();
        /// <summary>
        /// Shows the address last stored by GetIpAddress or ApiServerOnline. It is null before
        /// either has run, or when the host has no IPv4 address.
        /// </summary>
        public static string IpAddress { get => _IpAddress; }
        /// <summary>
        /// FTP Server
        /// </summary>
        private readonly static string ftpHost = System.Configuration.ConfigurationManager.AppSettings["FtpHost"]?.ToString();

        /// <summary>
        /// These RabbitMQ settings and the addresses below are optional; the ?. operator leaves a
        /// missing key as null instead of throwing.
        /// </summary>
        private readonly static string rabbitmq_host = System.Configuration.ConfigurationManager.AppSettings["rabbitmq_host"]?.ToString();
        private readonly static string rabbitmq_user = System.Configuration.ConfigurationManager.AppSettings["rabbitmq_user"]?.ToString();
        private readonly static string rabbitmq_password = System.Configuration.ConfigurationManager.AppSettings["rabbitmq_password"]?.ToString();

        private readonly static string _ApiServerAdress = System.Configuration.ConfigurationManager.AppSettings["ApiServerAdress"]?.ToString();
        private readonly static string _DiyApiServerAdress = System.Configuration.ConfigurationManager.AppSettings["DiyApiServerAdress"]?.ToString();
        private readonly static string _FileServerHost = System.Configuration.ConfigurationManager.AppSettings["FileServerHost"]?.ToString();
        private readonly static string _FileServerAccessKey = System.Configuration.ConfigurationManager.AppSettings["FileServerAccessKey"]?.ToString();
        private readonly static string _XPPT_SERVER_URL = System.Configuration.ConfigurationManager.AppSettings["XPPT_SERVER_URL"]?.ToString();
        public static string RabbitmqHost => rabbitmq_host;
        public static string RabbitmqUser => rabbitmq_user;
        public static string RabbitmqPassword => rabbitmq_password;

        /// <summary>
        /// 获取本机访问地址
        /// </summary>
        /// <returns></returns>
        public static bool GetIpAddress()
        {
            try
            {
                // Takes the first address of this host whose family prints as InterNetwork, which
                // is IPv4. If there is none, IpAddress becomes null but the method still returns
                // true.
                _IpAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(p => p.AddressFamily.ToString() == "InterNetwork")?.ToString();
                return true;
            }
            catch (Exception ex)
            {
                // A DNS failure is only written to the console. IpAddress keeps its previous value
                // and the method returns false.
                Console.WriteLine(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// Each read opens a new TCP connection and blocks until it connects or fails. On success
        /// it also overwrites IpAddress, so reading this property has side effects.
        /// </summary>
        public static bool ApiServerOnline
        {
            get
            {

                try
                {
                    using (TcpClient tcp_client = new TcpClient())
                    {
                        // Probes the Redis host known to RedisHelper on 6379, the Redis default
                        // port.
                        var ip = RedisHelper.RedisConnectionHelp.ServerIP;
                        tcp_client.Connect(ip, 6379);
                        string ip_and_port = tcp_client.Client.LocalEndPoint.ToString();  //获取本机IP和设置相连服务器IP和端口
                        // The local endpoint shows which local interface address the connection
                        // used to reach that server.
                        System.Net.IPAddress result = ((System.Net.IPEndPoint)tcp_client.Client.LocalEndPoint).Address;
                        if (result.IsIPv4MappedToIPv6)
                        {
                            result = result.MapToIPv4();
                        }
                        _IpAddress = result.ToString();

                        // When the server runs on this machine, the connection uses loopback,
                        // which does not identify the machine. In that case the first IPv4 address
                        // from DNS is taken instead, as GetIpAddress does.
                        if (_IpAddress == "127.0.0.1"|| _IpAddress== "::1")
                        {
                            _IpAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(p => p.AddressFamily.ToString() == "InterNetwork")?.ToString();
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A connect or lookup failure is logged through RedisHelper, and the property
                    // returns false.
                    RedisHelper.Common.CloudLog(ex.ToString());
                }
                return false;

            }

        }
        /// <summary>
        /// 服务器Key
        /// </summary>
        public static string ApiKey { get => apiKey; }
        /// <summary>
        /// 服务器地址
        /// </summary>
        public static string ServerUrl { get { return serverUrl; } }
        /// <summary>
        /// 当前版本
        /// </summary>
        public static string CurrentVersion { get => "2023001"; }
        /// <summary>
        /// FTP
        /// </summary>
        public static string FtpHost { get => ftpHost; }

        public static string ApiServerAdress
        {
            get { return _ApiServerAdress; }
        }

        public static string DiyApiServerAdress
        {
            get { return _DiyApiServerAdress; }
        }

        public static string FileServerHost
        {
            get { return _FileServerHost; }
        }

        public static string FileServerAccessKey
        {
            get { return _FileServerAccessKey; }
        }

        public static string XPPT_SERVER_URL
        {
            get { return _XPPT_SERVER_URL; }
        }
    }
}
