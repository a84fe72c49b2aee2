/*
 * Gives the database's current time and reads XML configuration rows from three config tables.
 * GetConfigValue builds on GetConfig. An unknown table name throws, while a missing configuration
 * or key both give "".
 */
using System;
using System.Xml;
using ZYUtilTools;

namespace Common.DataBase
{
    /// <summary>
    /// 数据库信息：当前时间与配置表
    /// </summary>
    public static class DataBaseInfo
    {
        /// <summary>
        /// Table names are pasted into the SQL text, so only these names are accepted, compared
        /// after upper-casing. Any other name throws ArgumentException.
        /// </summary>
        private static readonly string[] ConfigTables = { "MASSUN.MASSUN.MZSK_CONFIG", "MASSUN.MASSUN.MZYSZ_CONFIG", "MASSUN.MASSUN.ARS_CONFIG" };

        /// <summary>
        /// 数据库当前时间
        /// </summary>
        public static DateTime GetDataBaseNow()
        {
            return (DateTime)Transfer.Scalar("SELECT LOCALTIMESTAMP");
        }

        /// <summary>
        /// 配置表中一个配置名的XML文档（&lt;root&gt;&lt;键&gt;值&lt;/键&gt;&lt;/root&gt;），不存在返回 null
        /// </summary>
        public static XmlDocument GetConfig(string tableName, string configName)
        {
            if (Array.IndexOf(ConfigTables, tableName.ToUpperInvariant()) < 0)
            {
                throw new ArgumentException("未知的配置表：" + tableName);
            }
            object value = Transfer.Scalar("SELECT CONFIG_VALUE FROM " + tableName + " WHERE CONFIG_NAME = @p0", configName);
            if (value == null)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // stored text.
            doc.XmlResolver = null;
            doc.LoadXml(value.ToString());
            return doc;
        }

        /// <summary>
        /// 配置项的值，未配置时为 ""
        /// </summary>
        public static string GetConfigValue(string tableName, string configName, string key)
        {
            XmlDocument doc = GetConfig(tableName, configName);
            // key becomes an XPath step; for example, key "PORT" selects /root/PORT. If several
            // children share that name, the first one wins. A key that is not a valid XPath name
            // makes SelectSingleNode throw.
            XmlNode node = doc == null ? null : doc.SelectSingleNode("/root/" + key);
            return node == null ? "" : node.InnerText;
        }
    }
}
