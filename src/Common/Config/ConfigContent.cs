using System.Configuration;

namespace Common.Config
{
    /// <summary>
    /// 站点配置（Web.config 的 appSettings）
    /// </summary>
    public static class ConfigContent
    {
        /// <summary>
        /// 配置项的值，未配置时为 ""
        /// </summary>
        public static string GetConfigValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
