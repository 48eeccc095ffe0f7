/*
 * Hands out StackExchange.Redis connections. The RedisConnectionString app setting is connected
 * lazily on first use of Instance, and each other distinct connection string gets one multiplexer
 * that later calls reuse.
 */
using StackExchange.Redis;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;

namespace RedisHelper
{
    /// <summary>
    /// Redis连接管理：配置的连接只建一次，其他连接字符串各建一个并复用
    /// </summary>
    public static class RedisConnectionHelp
    {
        private static readonly string RedisConnectionString = ConfigurationManager.AppSettings["RedisConnectionString"];

        /// <summary>
        /// With Lazy's default thread-safe mode, concurrent first callers share one Connect. If
        /// Connect throws, that exception is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<ConnectionMultiplexer> _instance = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(RedisConnectionString));

        private static readonly ConcurrentDictionary<string, ConnectionMultiplexer> _connections = new ConcurrentDictionary<string, ConnectionMultiplexer>();

        /// <summary>
        /// 所有没有自己前缀的实例共用的key前缀
        /// </summary>
        public static readonly string SysCustomKey = "";

        /// <summary>
        /// 配置的连接
        /// </summary>
        public static ConnectionMultiplexer Instance => _instance.Value;

        /// <summary>
        /// 配置的连接字符串中的主机
        /// </summary>
        public static string ServerIP
        {
            get
            {
                // Parses the setting on every call and takes only the first endpoint. A host name
                // comes back as written, so "localhost:6379" yields "localhost"; an IP endpoint
                // yields its address text.
                var endPoint = ConfigurationOptions.Parse(RedisConnectionString).EndPoints[0];
                return endPoint is DnsEndPoint dns ? dns.Host : ((IPEndPoint)endPoint).Address.ToString();
            }
        }

        public static ConnectionMultiplexer GetConnectionMultiplexer(string connectionString)
        {
            // Under a race on a new string, Connect may run more than once, but every caller
            // receives the one multiplexer stored for that string.
            return _connections.GetOrAdd(connectionString, m => ConnectionMultiplexer.Connect(m));
        }
    }
}
