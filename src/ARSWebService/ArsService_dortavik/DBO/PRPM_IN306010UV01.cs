/*
 * Describes a provider details query and renders it as a PRPM_IN306010UV01 HL7 v3 XML string in
 * ToString. Callers set the message id, creation time, gender, birth date, provider id, provider
 * name, receiver and sender, then call ToString. Each value and its paired semantics text become a
 * value element plus a semanticsText element inside queryByParameterPayload. Every inserted string
 * is passed through SecurityElement.Escape.
 */
using System.Linq;
using System.Text;

using System.Web;
using System.Security;
using System.Security.Permissions;
using Common;
using ZYUtilTools;
using System.Data.SqlClient;

namespace ARSWebService.ArsService_dortavik.DBO
{
    /// <summary>
    /// 人员详细信息查询
    /// </summary>
	public class PRPM_IN306010UV01
	{
        /// <summary>
        /// 消息ID
        /// </summary>
        public string Id { get; set; }

        //创建时间(yyyyMMddHHmmss)长度15
        public string CreationTime { get; set; }

        #region 出生日期
        /// <summary>
        /// 出生日期(yyyyMMddHHmmss)唯一，如省略年月日，仅需到年（yyyy）即可
        /// </summary>
        public string birthDate { get; set; }


        /// <summary>
        /// 出生日期备注
        /// </summary>
        public string birthDateText { get; set; }
        #endregion

        #region 性别
        /// <summary>
        /// 性别(0-未知的性别 1－男性 2－女性 3－不明的性别 9－未说明的性别 )
        /// </summary>
        public  struct P_Code
        {
            /// <summary>
            /// Only code, syscode and name are written into the message, as code, codeSystem and
            /// displayName; ToString never renders sysname.
            /// </summary>
            public string code;
            public string name;
            public string syscode;
            public string sysname; 
        }
        /// <summary>
        /// Sex is a public field, not a property, so callers can assign Sex.code and its other
        /// members directly; through a property the getter would return a copy of the struct, and
        /// such assignments would not compile.
        /// </summary>
        public P_Code Sex;

        /// <summary>
        /// 性别备注
        /// </summary>
        public string SexText { get; set; }
        #endregion 

        #region  医师编码
        /// <summary>
        /// 医师编码
        /// </summary>
        public string UserId { get; set; }


        /// <summary>
        /// 医师编码备注
        /// </summary>
        public string UserIdText{ get; set; }

        #endregion

        #region  医师名称
        /// <summary>
        /// 医师名称
        /// </summary>
        public string UserName { get; set; }


        /// <summary>
        /// 医师名称备注
        /// </summary>
        public string UserNameText{ get; set; }
        #endregion

          /// <summary>
        /// 消息接受方ID
        /// </summary>
        public string ReceiverId { get; set; }


        /// <summary>
        /// 消息发送方ID
        /// </summary>
        public string SenderId { get; set; }


        /// <summary>
        /// Appends fixed fragments in document order. A struct left at its default has null
        /// members, which escape to null and render as empty attributes.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(@"<PRPM_IN306010UV01  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" ITSVersion=""XML_1.0""  xsi:schemaLocation=""urn:hl7-org:v3 ../multicacheschemas/PRPM_IN306010UV01.xsd"">");
            sb.AppendFormat(@"<id root=""1ee83ff1-08ab-4fe7-b573-ea777e9bad51"" extension=""{0}""/>", SecurityElement.Escape(Id));
            sb.AppendFormat("<creationTime value=\"{0}\"/>", SecurityElement.Escape(CreationTime));
            // The versionCode, profileId and processing codes are fixed text; only the receiver
            // and sender ids are filled in, as the two device id extensions.
            sb.AppendFormat("	<versionCode code=\"V3-2007-05\"/> <interactionId extension=\"PRPM_IN306010UV01\" root=\"2.16.840.1.113883.1.6\" displayable=\"true\"/> <profileId root=\"2.16.124.113635.1.1.100.0.2.2\"/> <processingCode code=\"P\"/> <processingModeCode code=\"T\"/> <acceptAckCode code=\"AL\"/> <receiver typeCode=\"RCV\"> <telecom></telecom> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.567\" extension=\"{0}\"/> </device> </receiver> <sender typeCode=\"SND\"> <telecom></telecom> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.234\" extension=\"{1}\"/> </device> </sender> ", SecurityElement.Escape(ReceiverId), SecurityElement.Escape(SenderId));
            sb.Append(@"<controlActProcess classCode=""CACT"" moodCode=""EVN""> <code code=""PRPM_TE306010UV01"" codeSystem=""2.16.840.1.113883.1.6""/> <queryByParameterPayload> <statusCode code=""new""/> <administrativeGender>");
            sb.AppendFormat(@"<value code=""{0}"" codeSystem=""{1}"" displayName=""{2}""/> <semanticsText>{3}</semanticsText> </administrativeGender>", SecurityElement.Escape(Sex.code), SecurityElement.Escape(Sex.syscode), SecurityElement.Escape(Sex.name), SecurityElement.Escape(SexText));
            // birthDate is copied as given and may be a full yyyyMMddHHmmss value or just a
            // four-digit year such as 1980, since nothing here checks its format.
            sb.AppendFormat(@"<dOB> <value value=""{0}""/> <semanticsText>{1}</semanticsText> </dOB>", SecurityElement.Escape(birthDate), SecurityElement.Escape(birthDateText));
            sb.AppendFormat(@"<providerID> <value root=""2.16.156.10011.1.4"" extension=""{0}""/> <semanticsText>{1}</semanticsText> </providerID>", SecurityElement.Escape(UserId), SecurityElement.Escape(UserIdText));
            sb.AppendFormat(@"<providerName> <value>{0}</value> <semanticsText>{1}</semanticsText> </providerName>", SecurityElement.Escape(UserName), SecurityElement.Escape(UserNameText));
            sb.Append("</queryByParameterPayload> </controlActProcess> </PRPM_IN306010UV01>");


            return sb.ToString();
        }
	}
}
