/*
 * Describes an organization details query and renders it as a PRPM_IN406010UV01 HL7 v3 XML string
 * through ToString. Callers set the message id, creation time, department id and name, receiver
 * and sender before calling ToString. Every inserted value is escaped with SecurityElement.Escape.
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
    /// 组织机构详细信息查询
    /// </summary>
	public class PRPM_IN406010UV01
	{
        /// <summary>
        /// 消息ID
        /// </summary>
        public string Id { get; set; }

        //创建时间(yyyyMMddHHmmss)长度15
        public string CreationTime { get; set; }


        #region 部门编号
        /// <summary>
        /// 部门编号
        /// </summary>
        public string DeptId { get; set; }

        #endregion

        #region 部门名称
        /// <summary>
        /// 部门名称
        /// </summary>
        public string DeptName { get; set; }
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
        /// Builds the XML by appending fragments in document order. Unlike the provider query, the
        /// semanticsText values here are fixed in the template rather than taken from properties.
        /// </summary>
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();

            // The root element declares the xsi namespace, which the xsi:schemaLocation attribute
            // on the same tag needs.
            sb.Append(@"<PRPM_IN406010UV01  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" ITSVersion=""XML_1.0"" xsi:schemaLocation=""urn:hl7-org:v3 ../multicacheschemas/PRPM_IN406010UV01.xsd"">");
            sb.AppendFormat(@"<id root=""140CD76A-ED0E-400B-9FD3-60387BCDE0EQ"" extension=""{0}""/>", SecurityElement.Escape(Id));
            sb.AppendFormat("<creationTime value=\"{0}\"/>", SecurityElement.Escape(CreationTime));
            // Receiver and sender ids fill the two device id extensions, in the order of the
            // format arguments.
            sb.AppendFormat("<versionCode code=\"V3-2007-05\"/> <interactionId extension=\"PRPM_IN406010UV01\" root=\"2.16.840.1.113883.1.6\" displayable=\"true\"/> <profileId root=\"2.16.124.113635.1.1.100.0.2.2\"/> <processingCode code=\"P\"/> <processingModeCode code=\"T\"/> <acceptAckCode code=\"AL\"/> <receiver typeCode=\"RCV\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.567\" extension=\"{0}\"/> </device> </receiver> <sender typeCode=\"SND\"> <device classCode=\"DEV\" determinerCode=\"INSTANCE\"> <id root=\"1.2.840.114350.1.13.999.234\" extension=\"{1}\"/> </device> </sender> ", SecurityElement.Escape(ReceiverId), SecurityElement.Escape(SenderId));
	        sb.Append("<controlActProcess classCode=\"CACT\" moodCode=\"EVN\"> <code code=\"PRPM_TE406010UV01\" codeSystem=\"2.16.840.1.113883.1.6\"/> <queryByParameterPayload><statusCode code=\"new\"/>");
            // DeptId becomes the organizationID extension and DeptName the organizationName value;
            // an empty DeptName still produces an empty value element.
            sb.AppendFormat("<organizationID> <value root=\"2.16.156.10011.1.26\" extension=\"{0}\"/> <semanticsText>AssignedEntity.id</semanticsText> </organizationID>", SecurityElement.Escape(DeptId));
            sb.AppendFormat("<organizationName> <value>{0}</value> <semanticsText>PrincipalOrganization.name</semanticsText> </organizationName>", SecurityElement.Escape(DeptName));
            // The status filter is always active; no property controls it.
            sb.Append("<status> <value code=\"active\"/> </status> </queryByParameterPayload> </controlActProcess> </PRPM_IN406010UV01>");
             


            return sb.ToString();
        } 
	}
}
