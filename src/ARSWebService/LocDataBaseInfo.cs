/*
 * Provides the database's current time by forwarding to
 * Common.DataBase.DataBaseInfo.GetDataBaseNow, so callers read the server database clock instead
 * of the web server clock.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Common.DataBase;

namespace ARSWebService
{
    /// <summary>
    /// 获取数据库中的时间信息
    /// </summary>
    public class LocDataBaseInfo
    { 
        /// <summary>
        /// 获取数据库中当前的时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetDataBaseNow()
        {

            return DataBaseInfo.GetDataBaseNow();
        }
 
    }
}
