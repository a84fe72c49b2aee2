/*
 * Reads one configuration value for the interconnection platform; the lookup is the same call as
 * the booking one, against the same configuration table.
 */
using Common.DataBase;

namespace ZYARSBLL
{
    /// <summary>
    /// 互联互通平台配置（ARS_CONFIG 中的 ARSHuLianHuTongServersConfig）
    /// </summary>
    public static class ConfigARSForHLHT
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
