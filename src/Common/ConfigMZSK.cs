/*
 * Reads one key of a named configuration from MZSK_CONFIG through DataBaseInfo, giving "" when the
 * configuration or the key is absent.
 */
using Common.DataBase;

namespace Common
{
    /// <summary>
    /// 门诊收款配置（MZSK_CONFIG）
    /// </summary>
    public static class ConfigMZSK
    {
        /// <summary>
        /// 配置项的值，未配置时为 ""
        /// </summary>
        public static string GetConfigValueForValue(string configName, string key)
        {
            return DataBaseInfo.GetConfigValue("MASSUN.MASSUN.MZSK_CONFIG", configName, key);
        }
    }
}
