/*
 * Sends an outgoing XML message to a configured endpoint as JSON over HTTP POST and returns the
 * raw response text. The constructor loads the access mode, default URL and credentials from the
 * ARSHuLianHuTongServersConfig settings. ExecHIPMessageServer then picks a per-action URL,
 * converts the XML payload to JSON and posts it. The URL field is shared state: an action-specific
 * override replaces it on the instance, so a later call on the same object starts from that URL.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

namespace ARSWebService.ArsService_dortavik.DBO
{
    public class WebServiceIntercommection : Common.AbstractBLL
    {
        /// <summary>
        /// 路由方式访问
        /// </summary>
        private string WebUrlWay { get; set; }

        /// <summary>
        /// 管理平台ESBURL地址
        /// </summary>
        private string WebUrlGuest { get; set; }

        /// <summary>
        /// URL访问ESB消息服务签名用户名
        /// </summary>
        private string WebUrlUserName { get; set; }

        /// <summary>
        /// URL访问ESB消息服务签名密码
        /// </summary>
        private string WebUrlPassWord { get; set; }

        /// <summary>
        /// 初始化 WebUrlGuest
        /// </summary>
        public WebServiceIntercommection()
        {
            // Any value other than "1" is normalized to "0", so only an exact "1" enables sending.
            // In mode "0", ExecHIPMessageServer returns an empty string.
            WebUrlWay = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersWay") == "1" ? "1" : "0";

            WebUrlGuest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "ARSWcfUrl");

            WebUrlUserName = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUserName");
            WebUrlPassWord = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersPassWord");
        }


        #region  //该函数主要解析服务端的消息 ExecHIPMessageServer（）

        /// <summary>
        /// 该函数主要解析服务端的消息
        /// </summary>
        /// <param name="action">动作</param>
        /// <param name="param">数据</param>
        /// <returns>结果</returns>
        public  string ExecHIPMessageServer(string action,string param)
        {  
            try
            {

                #region  //判断接口访问
                // For each known action, an action-specific URL replaces the default when it is
                // configured and non-empty. An unknown action or an empty setting keeps the
                // current WebUrlGuest; for example, an empty
                // HlHtWebServersUrl_ProviderDetailsQuery leaves the ARSWcfUrl value in use.
                if (action == "PatientRegistryFindCandidatesQuery")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_PatientRegistryFindCandidatesQuery");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "AddProviderRequest")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_AddProviderRequest");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "UpdateProviderRequest")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_UpdateProviderRequest");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "ProviderDetailsQuery")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_ProviderDetailsQuery");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "AddOrganizationRequest")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_AddOrganizationRequest");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "UpdateOrganizationRequest")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_UpdateOrganizationRequest");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                }
                if (action == "OrganizationDetailQuery")
                {
                    string URLguest = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue("ARSHuLianHuTongServersConfig", "HlHtWebServersUrl_OrganizationDetailQuery");
                    WebUrlGuest = URLguest == "" ? WebUrlGuest : URLguest;
                } 
                #endregion

                string HttpResult = "";

                if (WebUrlWay == "1")
                {
                    #region //URL方式访
                    // These checks compare against an empty string and throw, so a missing URL,
                    // user name or password is logged by the catch block below before any request
                    // is made.
                    if (WebUrlGuest == string.Empty)
                    {
                        throw new Exception("接口地址为空。");
                    }

                    if (WebUrlUserName == "")
                    {
                        throw new Exception("ESB用户名为空。");
                    }
                    if (WebUrlPassWord == "")
                    {
                        throw new Exception("ESB密码为空。");
                    }

                      System.Text.UTF8Encoding ChangeCode=new System.Text.UTF8Encoding();


                        // param must be well-formed XML, or LoadXml throws. Json.NET's
                        // SerializeXmlNode turns it into a JSON object keyed by element names,
                        // which is embedded unquoted as the message value.
                        XmlDocument xmlRoot = new XmlDocument();
                        xmlRoot.LoadXml(param);
                        string JSON= Newtonsoft.Json.JsonConvert.SerializeXmlNode(xmlRoot);
                        
                        // action is concatenated into the JSON text as-is, so it must not contain
                        // quotes or backslashes. The body is encoded as UTF-8, and its byte count,
                        // not its character count, is used for ContentLength.
                        byte[] postData =ChangeCode.GetBytes(
                            @"{""action"":""" + action + @""",""message"":" + JSON + "}"); ; 


                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(WebUrlGuest);


                    // Credentials travel as two custom headers named username and password.
                    request.Headers.Add("username",WebUrlUserName);
                    request.Headers.Add("password", WebUrlPassWord);

                    request.Method = "POST";
                    request.ContentType = "application/json";
                    request.ContentLength=postData.Length;
                    Stream requestStream = request.GetRequestStream();
                    requestStream.Write(postData,0,postData.Length);
                    requestStream.Close();

                    // GetResponse throws a WebException on timeouts and on non-success HTTP status
                    // codes, so those cases also end in the catch block.
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse(); //响应超时
                    Stream stream = response.GetResponseStream();
                    StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);
                    // The response body is read as UTF-8 regardless of the charset the server
                    // declares.
                    HttpResult = sr.ReadToEnd();
                    response.Close();
                    #endregion 
                }
                return HttpResult;
            }
            catch (Exception ex)
            {

                // Logs the exception together with the action and the original XML message, then
                // rethrows so the caller sees the failure.
                ZYARSDAL.ErrorLog.AddErrorLog("ExecHIPMessageServer",ex+"[action:"+action+"][message:"+param+"]", "WebServiceIntercommection");
                throw ex;
            }
        }

        #endregion

    }
}
