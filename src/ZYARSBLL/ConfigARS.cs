/*
 * Reads one booking configuration value by passing a fixed configuration table name, plus the
 * caller's name and key, to the shared database helper.
 */
using Common.DataBase;

namespace ZYARSBLL
{
    /// <summary>
    /// 预约挂号配置（ARS_CONFIG）
    /// </summary>
    public static class ConfigARS
    {
        /// <summary>
        /// 配置项的值，未配置时为 ""
        /// </summary>
        public static string GetConfigValueForValue(string configName, string key)
        {
            return DataBaseInfo.GetConfigValue("MASSUN.MASSUN.ARS_CONFIG", configName, key);
        }
    }
}
