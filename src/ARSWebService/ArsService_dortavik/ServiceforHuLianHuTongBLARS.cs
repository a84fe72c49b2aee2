/*
 * Carries out outgoing patient, provider and organization lookups and turns each answer into a
 * result XML string. A query method reads fields from an incoming data XML message, fills one of
 * the message classes, sends it through WebServiceIntercommection and hands the response to
 * SetReturnXml. SetReturnXml sets the shared IsSucc, ErrorStr and ReturnXml fields.
 * GetSuccessOrFailure reads those fields, so it must be called after a query method on the same
 * instance; if called first, it reports success with an empty source.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;

using ZYUtilTools;
using ARSWebService.ArsService_dortavik.DBO;
using System.Text.RegularExpressions;
using ZYARSBLL;
using Common;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// 互联互通接口功能实现文件
    /// </summary>
    public class ServiceforHuLianHuTongBLARS : AbstractBLL
    {
        #region 构造函数
        private HISDataObj hISDataObj;    //HIS数据


        private string action;            //接口操作

        public ServiceforHuLianHuTongBLARS(HISDataObj hISDataObj, string action)
        {
            this.hISDataObj = hISDataObj;     //HIS数据 
            this.action = action;             //接口操作  
        } 

        #endregion

        /// <summary>
        /// 平台请求操作
        /// </summary>
        private string Action = string.Empty;


        /// <summary>
        /// 请求成功过
        /// </summary>
        private bool IsSucc = true;

        /// <summary>
        /// 获取响应结果
        /// </summary>
        /// <returns></returns>
        public string GetSuccessOrFailure()
        {
            // On success, the whole ReturnXml, itself a data document holding the raw response, is
            // nested inside source. On failure only ErrorStr is returned and the response text is
            // dropped. Values are inserted without escaping.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            if (IsSucc)
            {
                sb.Append("<data>");
                sb.Append("<IsFlag>1</IsFlag>");
                sb.Append("<error></error>");
                sb.AppendFormat("<source>{0}</source>", ReturnXml);
                sb.Append("</data>");
            }
            else
            {
                sb.Append("<data>");
                sb.Append("<IsFlag>0</IsFlag>");
                sb.AppendFormat("<error>{0}</error>", ErrorStr);
                sb.Append("<source></source>");
                sb.Append("</data>"); 
            } 

            return sb.ToString();
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        private string ErrorStr = string.Empty;

        private string ReturnXml = string.Empty;

        /// <summary>
        /// 患者检索
        /// </summary>
        public void PatientRegistryFindCandidatesQuery(string message)
        {
            PRPA_IN201305UV02 pRPA_IN201305UV02 = new PRPA_IN201305UV02();
            XmlDocument xml=new XmlDocument();
            xml.LoadXml(message);

            // SelectSingleNode returns null when an element is missing, and reading InnerText then
            // throws. So uId, TypeValue, outPatId, ReceiverId and SenderId must all be present in
            // the message, though they may be empty.
            pRPA_IN201305UV02.Id = xml.SelectSingleNode("//data//uId").InnerText;

            // An empty uId gets a fresh GUID, so every outgoing message still has an id.
            if (pRPA_IN201305UV02.Id == string.Empty)
                pRPA_IN201305UV02.Id = Guid.NewGuid().ToString();

            pRPA_IN201305UV02.CreationTime = DateTime.Now.ToString("yyyyMMddHHmmss");


            string TypeValueStr=xml.SelectSingleNode("//data//TypeValue").InnerText;
            int TypeValue=0;
            // A value that does not parse as an int, including an empty one, falls back to 100;
            // for example "80" gives 80 and "abc" gives 100.
            pRPA_IN201305UV02.TypeValue =int.TryParse(TypeValueStr,out TypeValue) ? TypeValue : 100;    //值为 0 表示完全不匹配，100 表示完全匹配。
            pRPA_IN201305UV02.ValueMemo = "匹配程度";

            pRPA_IN201305UV02.PatId = xml.SelectSingleNode("//data//outPatId").InnerText;
            pRPA_IN201305UV02.PatIdMemo = "本地系统的患者ID";


            pRPA_IN201305UV02.ReceiverId = xml.SelectSingleNode("//data//ReceiverId").InnerText;
            pRPA_IN201305UV02.SenderId = xml.SelectSingleNode("//data//SenderId").InnerText;


            WebServiceIntercommection webServiceIntercommection = new WebServiceIntercommection();
            // Exceptions from building or sending the request are not caught here, so they reach
            // the caller and SetReturnXml does not run.
            string responseXml = webServiceIntercommection.ExecHIPMessageServer("PatientRegistryFindCandidatesQuery", pRPA_IN201305UV02.ToString());
            // An empty response, which the sender returns when URL access is not enabled, becomes
            // a failure with the no-response message.
            SetReturnXml(true, responseXml);
        }



        /// <summary>
        /// 取得接口返回值
        /// </summary>
        /// <param name="issucc">是否成功</param>
        /// <param name="xmlstr">响应xml</param>
        /// <param name="returnregex">成功响应-匹配正则表达式</param>
        /// <param name="errorregex">失败响应-匹配正则表达式</param>
        private void SetReturnXml(bool issucc, string xmlstr, string returnregex = "", string errorregex = "")
        {
		    //解析xml
            if (!String.IsNullOrWhiteSpace(xmlstr))
            {
                // Looks for the acknowledgement element's typeCode attribute in the raw text,
                // ignoring case; the response is not parsed as XML.
                Regex regex = new Regex(@"<acknowledgement typeCode=""(.*?)"">",RegexOptions.IgnoreCase);

                // Failure is the starting state, so only an AA acknowledgement turns it into
                // success.
                IsSucc = false;
                ErrorStr = "解析响应xml时，格式分析失败!";
                try
                {
                    // With no acknowledgement element, the group value is an empty string, which
                    // is not AA, so the result is failure.
                    string typeCode = regex.Match(xmlstr).Groups[1].Value;

                    if (typeCode.Replace("\"", string.Empty).ToUpper() == "AA")
                    {
                        this.IsSucc = true;
                        this.ErrorStr = string.Empty;
                    }
                    else
                    {
                        this.IsSucc = false;

                        // The error text is taken from a text element directly followed by the
                        // closing acknowledgementDetail tag. If that pattern is absent, ErrorStr
                        // becomes an empty string and the default message is lost.
                        Regex CodeRegex = new Regex(@"<text>(.*?)</text></acknowledgementDetail>", RegexOptions.IgnoreCase);
                        this.ErrorStr = CodeRegex.Match(xmlstr).Groups[1].Value;
                    }

                }
                catch (Exception ex)
                {
                    this.IsSucc = false;
                    this.ErrorStr = ex.Message; 
                }

	                
            }
            else
            {
                this.IsSucc = false;
                this.ErrorStr = "接口无响应内容！"; 
            }

            // Built in every case, including empty input; an AA response gives
            // <data><error></error><IsFlag>1</IsFlag><source>…response…</source></data>.
            ReturnXml=string.Format("<data><error>{2}</error><IsFlag>{1}</IsFlag><source>{0}</source></data>",xmlstr,IsSucc?"1":"0",ErrorStr);

        }  
        #region ProviderDetailsQuery 人员检索

        /// <summary>
        /// 人员检索
        /// </summary>
        public void ProviderDetailsQuery(string message)
        {
            PRPM_IN306010UV01 PRPM_IN306010UV01 = new PRPM_IN306010UV01();

            XmlDocument xml = new XmlDocument();

            xml.LoadXml(message);

             PRPM_IN306010UV01.Id = xml.SelectSingleNode("//data//uId").InnerText;

            if (PRPM_IN306010UV01.Id == string.Empty)
                PRPM_IN306010UV01.Id = Guid.NewGuid().ToString();

            PRPM_IN306010UV01.CreationTime = DateTime.Now.ToString("yyyyMMddHHmmss");

            // The gender filter is sent empty, and SexText, birthDateText, UserIdText and
            // UserNameText are fixed labels written as semanticsText.
            PRPM_IN306010UV01.Sex.code =  ""; //患者性别(0-未知的性别 1－男性 2－女性 3－不明的性别 9－未说明的性别 )
            PRPM_IN306010UV01.Sex.name = "";
            PRPM_IN306010UV01.Sex.syscode = "";
            PRPM_IN306010UV01.Sex.sysname = "";

            PRPM_IN306010UV01.SexText = "PrincipalPerson.administrativeGenderCode";              


            // Like uId, ReceiverId and SenderId, the birthDate, UserId and UserName elements must
            // exist in the incoming message.
            PRPM_IN306010UV01.birthDate = xml.SelectSingleNode("//data//birthDate").InnerText;           //出生日期(yyyyMMddHHmmss)唯一，如省略年月日，仅需到年（yyyy）即可
            PRPM_IN306010UV01.birthDateText = "PrincipalPerson.birthDate"; 


            PRPM_IN306010UV01.UserId = xml.SelectSingleNode("//data//UserId").InnerText;                  //医师编码
            PRPM_IN306010UV01.UserIdText = "HealthCareProvider.id"; 

            PRPM_IN306010UV01.UserName = xml.SelectSingleNode("//data//UserName").InnerText;                 //用户名称
            PRPM_IN306010UV01.UserNameText = "PrincipalPerson.name"; 



            PRPM_IN306010UV01.ReceiverId = xml.SelectSingleNode("//data//ReceiverId").InnerText;
            PRPM_IN306010UV01.SenderId = xml.SelectSingleNode("//data//SenderId").InnerText;

            WebServiceIntercommection webServiceIntercommection = new WebServiceIntercommection();
            string responseXml = webServiceIntercommection.ExecHIPMessageServer("ProviderDetailsQuery", PRPM_IN306010UV01.ToString());
            SetReturnXml(true, responseXml);
        }
        #endregion
        #region OrganizationDetailQuery 组织机构详细信息查询



        /// <summary>
        /// 组织机构详细信息查询
        /// </summary>
        /// <param name="message"></param>
        public void OrganizationDetailQuery(string message)
        {
            PRPM_IN406010UV01 PRPM_IN406010UV01 = new PRPM_IN406010UV01();


            XmlDocument xml = new XmlDocument();

            xml.LoadXml(message);

            PRPM_IN406010UV01.Id = xml.SelectSingleNode("//data//uId").InnerText;

            if (PRPM_IN406010UV01.Id == string.Empty)
                PRPM_IN406010UV01.Id = Guid.NewGuid().ToString();

            PRPM_IN406010UV01.CreationTime = DateTime.Now.ToString("yyyyMMddHHmmss");


            // queryDeptId and queryDeptName must exist in the incoming message; their text becomes
            // the organization id and name.
            PRPM_IN406010UV01.DeptId = xml.SelectSingleNode("//data//queryDeptId").InnerText;                  //部门编号
            PRPM_IN406010UV01.DeptName = xml.SelectSingleNode("//data//queryDeptName").InnerText;                  //部门名称



            PRPM_IN406010UV01.ReceiverId = xml.SelectSingleNode("//data//ReceiverId").InnerText;
            PRPM_IN406010UV01.SenderId = xml.SelectSingleNode("//data//SenderId").InnerText;

            WebServiceIntercommection webServiceIntercommection = new WebServiceIntercommection();
            string responseXml = webServiceIntercommection.ExecHIPMessageServer("OrganizationDetailQuery", PRPM_IN406010UV01.ToString());
            SetReturnXml(true, responseXml);
        }
        #endregion
        /// <summary>
        /// Static, so a single value is shared by every instance.
        /// </summary>
        private static DataSet DictInternational = null;
    }



    public class ConvertDictMoel
    {
        /// <summary>
        /// Every property starts as an empty string, so a new instance holds no null values.
        /// </summary>
        public ConvertDictMoel() { ConId = string.Empty; ConCode = string.Empty; ConCodeId = string.Empty; ConName = string.Empty; Param1 = string.Empty; Param2 = string.Empty; }
        /// <summary>
        /// 系统ID
        /// </summary>
        public string ConId {get;set;}

        /// <summary>
        /// 系统值
        /// </summary>
        public string ConName {get;set;}

        /// <summary>
        /// 表类型标识
        /// </summary>
        public string ConCode { get; set; }

        /// <summary>
        /// 字段序列
        /// </summary>
        public string ConCodeId { get; set; }

        /// <summary>
        /// 第三方代码
        /// </summary>
        public string Param1 { get; set; }

        /// <summary>
        /// 第三方代码
        /// </summary>
        public string Param2 { get; set; }
    }
}
