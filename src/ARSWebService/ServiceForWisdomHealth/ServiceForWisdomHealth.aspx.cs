/*
 * Exposes getInfo as a page web method that reads the funcode from an interface XML document and
 * forwards the whole text to ServiceForWisdomHealthBL. It recognises only department list 100101
 * and doctor list 100102; any other code returns an empty string. Errors are returned as an
 * interface reply with code 0, while Handler1 uses code 1 for the same kind of error.
 */
using System;
using System.Web.UI;
using System.Xml;
using ZYARSBLL.ServiceForWisdomHealth;

namespace ARSWebService.ServiceForWisdomHealth
{
    public class ServiceForWisdomHealth : Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Being static and marked WebMethod lets the page answer this call directly, with no page
        /// instance or form.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string getInfo(string inValue)
        {
            //方法名
            string strFunCode = "";
            string strRetn = "";
            System.Text.StringBuilder strExce = new System.Text.StringBuilder();
            XmlDocument xmlDc = new XmlDocument();
            xmlDc.XmlResolver = null;
            try
            {
                try
                {
                    xmlDc.LoadXml(inValue);
                    strFunCode = xmlDc.SelectSingleNode("/interface/funcode").InnerText;
                }
                catch (Exception e)
                {
                    throw new Exception("输入参数错误！" + e.Message);
                }

                // The business object is created only after the funcode has been read
                // successfully.
                ServiceForWisdomHealthBL blObj = new ServiceForWisdomHealthBL(null);
                // There is no default case, so an unrecognised funcode leaves strRetn as "" and no
                // error is raised.
                switch (strFunCode)
                {
                    //科室列表
                    case "100101":
                        strRetn = blObj.getDeptInfoWithscheduled(inValue);
                        break;
                    //医生列表
                    case "100102":
                        strRetn = blObj.getDocInfoWithscheduledByDeptId(inValue);
                        break;
                    
                }
            }
            catch (Exception ex)
            {
                strExce.Clear();
                strExce.Append("<?xml version=\"1.0\" encoding=\"" + System.Text.Encoding.UTF8.BodyName + "\" ?><interface>");
                strExce.Append("<code>0</code><message>");
                // Escaping the message keeps characters such as < or & from breaking the reply
                // XML.
                strExce.Append(System.Security.SecurityElement.Escape(ex.Message));
                strExce.Append("</message></interface>");
                strRetn = strExce.ToString();
            }
            return strRetn;
        }
    }
}
