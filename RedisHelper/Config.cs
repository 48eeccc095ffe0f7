/*
 * Reads appSettings values from a configuration opened once and cached in a static field, either
 * the running program's own or the one named in Init.
 */
using System.Configuration;

namespace RedisHelper
{
    public static class Config
    {
        #region 默认读取多配置文件

        static System.Configuration.Configuration cfg;

        public static void Init(string cfgFile = "")
        {
            if (string.IsNullOrEmpty(cfgFile))
                cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            else
                cfg = ConfigurationManager.OpenExeConfiguration(cfgFile);
        }

        public static string ReadConfig(string sKey)
        {
            if (cfg == null)
                Init();

            // An absent key makes this throw.
            return cfg.AppSettings.Settings[sKey].Value;
        }

        #endregion
    }
}
