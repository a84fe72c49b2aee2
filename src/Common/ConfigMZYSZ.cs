/*
 * Reads one key of a named configuration from MZYSZ_CONFIG through DataBaseInfo, giving "" when
 * the configuration or the key is absent.
 */
using Common.DataBase;

namespace Common
{
    /// <summary>
    /// 门诊医生站配置（MZYSZ_CONFIG）
    /// </summary>
    public static class ConfigMZYSZ
    {
        /// <summary>
        /// 配置项的值，未配置时为 ""
        /// </summary>
        public static string GetConfigValueForValue(string configName, string key)
        {
            return DataBaseInfo.GetConfigValue("MASSUN.MASSUN.MZYSZ_CONFIG", configName, key);
        }
    }
}
