/*
 * Handles raw HTTP posts whose body is an XML interface document. The funcode element selects one
 * ServiceForWisdomHealthBL method, which receives the whole body text and produces the reply
 * written back as text/plain. Parse failures, unknown function codes and business exceptions
 * become an interface reply with code 1, which is also passed to AddErrorLog; an empty body gets
 * the same error shape without being logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using ZYARSBLL.ServiceForWisdomHealth;

namespace ARSWebService.ServiceForWisdomHealth
{
    /// <summary>
    /// Handler1 的摘要说明
    /// </summary>
    public class Handler1 : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string strVar = "";
            string strRetn = "";
            StringBuilder strExce = new StringBuilder();

            #region server模式        

            context.Response.ContentType = "text/plain";
      
            //采用流的方式读取请求
            Stream dd = context.Request.InputStream;
            // A StreamReader built from just a stream reads as UTF-8 unless a byte-order mark says
            // otherwise.
            StreamReader reader = new StreamReader(dd);
            strVar = reader.ReadToEnd();

            if (strVar != "")
            {
                //方法名
                string strFunCode = "";
                XmlDocument xmlDc = new XmlDocument();
                xmlDc.XmlResolver = null;
                // The business object is created with null and shared by every case, including the
                // error logging in the catch.
                ServiceForWisdomHealthBL blObj = new ServiceForWisdomHealthBL(null);
                try
                {
                    try
                    {
                        xmlDc.LoadXml(strVar);
                        strFunCode = xmlDc.SelectSingleNode("/interface/funcode").InnerText;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("输入参数错误！"+e.Message);
                    }

                    // Each recognised code passes the unparsed request text to its method; any
                    // other code throws and goes through the error path.
                    switch (strFunCode)
                    {
                        //科室列表
                        case "100101":
                            strRetn = blObj.getDeptInfoWithscheduled(strVar);
                            break;
                        //医生列表
                        case "100102":
                            strRetn = blObj.getDocInfoWithscheduledByDeptId(strVar);
                            break;
                        //医生下时点详细信息
                        case "100103":
                            strRetn = blObj.getDocInfoWithscheduledByDeptIdAndDocId(strVar);
                            break;
                        //医生下所有时点的可用预约记录
                        case "100104"://getDocTimeDianInfoCanUseDetails
                            strRetn = blObj.getDocTimeDianInfoCanUseDetails(strVar);
                            break;  
                        //预约挂号
                        case "100105":
                            strRetn = blObj.appointment(strVar); 
                            break;
                        //患者预约查询，分诊排队查询接口
                        case "100109":
                            strRetn = blObj.GetMzQueue(strVar);
                            break;
                        //取消预约点
                        case "100107":
                            strRetn = blObj.cancelAppointment(strVar);
                            break;
                        default:
                            throw new Exception("本服务不包含此接口方法");
                    }
                }
                catch (Exception ex)
                {
                    strExce.Clear();
                    // Encoding.UTF8.BodyName is "utf-8", so the declaration names UTF-8.
                    strExce.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><interface>");
                    strExce.Append("<code>1</code><message>");
                    strExce.Append(System.Security.SecurityElement.Escape(ex.Message));
                    strExce.Append("</message></interface>");
                    strRetn = strExce.ToString();

                    // When the funcode could not be read, strFunCode is still empty in this log
                    // call.
                    blObj.AddErrorLog(strVar,strRetn, "", strFunCode, strFunCode + "执行异常");                    
                }
            }
            else
            {
                // An empty body is answered directly and is not logged.
                strExce.Clear();
                strExce.Append("<?xml version=\"1.0\" encoding=\"" + Encoding.UTF8.BodyName + "\" ?><interface>");
                strExce.Append("<code>1</code><message>");
                strExce.Append("无传入参数");
                strExce.Append("</message></interface>");
                strRetn = strExce.ToString();
            }

            context.Response.Write(strRetn);

            #endregion
        }

        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET use a fresh handler instance for each request.
                return false;
            }
        }
    }
}
