/*
 * Client for the booking platform's HTTP interface. Each public method packs its arguments into an
 * anonymous object whose property names become the JSON keys. Post sends that object to the
 * configured base URL followed by the method name and returns the raw JSON; Post<T> turns the same
 * answer into a result type. Methods that take no license call the parameterless GetLicense first,
 * so each costs two requests, and a failed login passes a null license on. Any answer with an
 * error key becomes a thrown Exception rather than a return value.
 */
using System;
using System.Net;
using System.Text;
using Common;
using Common.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 预约平台客户端（地址与账号见站点配置）：每个方法 POST 到 地址+方法名，
    /// 内容为同名参数的 JSON 对象；平台拒绝时应答 {"error": 原因}
    /// </summary>
    public class WebServiceForSelriNex : AbstractBLL
    {
        public WebServiceForSelriNex(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public WebServiceForSelriNex(Transfer transfer, HISDataObj hisDataObj) : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 以配置的平台账号登录
        /// </summary>
        public LoginResultInfo GetLicense()
        {
            // All four login values come from site configuration, and param is sent as an empty
            // string.
            return GetLicense(ConfigContent.GetConfigValue("SelriNexJgdm"), ConfigContent.GetConfigValue("SelriNexZhlx"),
                              ConfigContent.GetConfigValue("SelriNexZhm"), ConfigContent.GetConfigValue("SelriNexMm"), "");
        }

        /// <summary>
        /// 登录取授权秘钥；账号或密码错误时 license 为空
        /// </summary>
        public LoginResultInfo GetLicense(string jgdm, string zhlx, string zhm, string mm, string param)
        {
            // The body is {"jgdm":…,"zhlx":…,"zhm":…,"mm":…,"param":…}, with keys taken from the
            // parameter names.
            return Post<LoginResultInfo>("GetLicense", new { jgdm, zhlx, zhm, mm, param });
        }

        /// <summary>
        /// 医院基本信息（平台应答的 JSON）
        /// </summary>
        public string getHosinfo()
        {
            // GetLicense().license becomes a property named license, and it is serialized as JSON
            // null when the login gave none.
            return Post("getHosinfo", new { GetLicense().license, jgdm = ConfigContent.GetConfigValue("SelriNexJgdm") });
        }

        /// <summary>
        /// 本机构期间内某状态的全部预约记录
        /// </summary>
        public AppointmentInfos getBespOrderHis(string bespsdt, string bespedt, string stat, string param)
        {
            // Dates and stat are passed through as strings without checking.
            return Post<AppointmentInfos>("getBespOrderHis", new { GetLicense().license, jgdm = ConfigContent.GetConfigValue("SelriNexJgdm"), bespsdt, bespedt, stat, param });
        }

        /// <summary>
        /// 医生及排班；paramSched：预约日期yyyy-MM-dd,预约时间HH:mm:ss
        /// </summary>
        public DocInfoAndSchedulingInfos GetDocInfoAndSchedulingInfo(string license, string jgdm, string yydm, string zkdm, string ysxm, string sfyy, string paramSched)
        {
            // Unlike getHosinfo and getBespOrderHis, this method and the ones below take license
            // and jgdm from the caller instead of logging in themselves.
            return Post<DocInfoAndSchedulingInfos>("GetDocInfoAndSchedulingInfo", new { license, jgdm, yydm, zkdm, ysxm, sfyy, paramSched });
        }

        /// <summary>
        /// 为账号本人预约排班
        /// </summary>
        public AppointmentInfos Appointment(string license, string jgdm, string pbid, string paramSched)
        {
            return Post<AppointmentInfos>("Appointment", new { license, jgdm, pbid, paramSched });
        }

        /// <summary>
        /// 为他人预约排班
        /// </summary>
        public AppointmentInfos AppointmentNotOwer(string license, string jgdm, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched)
        {
            return Post<AppointmentInfos>("AppointmentNotOwer", new { license, jgdm, pbid, xm, xb, csrq, klx, kh, zjlx, zjhm, lxdh, sjhm, paramSched });
        }

        /// <summary>
        /// 账号期间内某状态的预约记录
        /// </summary>
        public AppointmentInfos GetAppointmentInfoOwer(string license, string jgdm, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            // stat is an int here, so it is serialized as a JSON number rather than a string.
            return Post<AppointmentInfos>("GetAppointmentInfoOwer", new { license, jgdm, yydm, bespsdt, bespedt, stat, paramSched });
        }

        /// <summary>
        /// 某人的预约记录
        /// </summary>
        public AppointmentInfos GetAppointmentInfoNotOwer(string license, string jgdm, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched)
        {
            return Post<AppointmentInfos>("GetAppointmentInfoNotOwer", new { license, jgdm, yydm, xm, sfz, klx, kh, sbbh, paramSched });
        }

        /// <summary>
        /// 调用平台方法，返回应答的 JSON；平台拒绝时抛出其原因
        /// </summary>
        private static string Post(string method, object args)
        {
            // A new WebClient is created and disposed for each call. UploadString sends a POST,
            // and transport failures surface as WebException.
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                // The content type and the client encoding both use UTF-8, so non-ASCII text such
                // as patient names reaches the platform intact.
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                string answer = client.UploadString(ConfigContent.GetConfigValue("SelriNexUrl") + method, JsonConvert.SerializeObject(args));
                // The answer must be a JSON object, otherwise JObject.Parse throws. Any error key,
                // even one whose value is JSON null, yields a non-null token here and makes the
                // call throw with its text.
                JToken error = JObject.Parse(answer)["error"];
                if (error != null)
                {
                    throw new Exception(error.ToString());
                }
                return answer;
            }
        }

        private static T Post<T>(string method, object args)
        {
            // Deserializes the same checked answer into T; keys the answer lacks leave the field's
            // default value.
            return JsonConvert.DeserializeObject<T>(Post(method, args));
        }
    }
}
