/*
 * Holds the fields of a patient lookup request and turns them into a PRPA_IN201305UV02 XML message
 * string through ToString. A caller fills the properties first and then calls ToString once; the
 * result is sent as the body of an outgoing request. Each string value goes through
 * SecurityElement.Escape, so characters such as <, & and quotes become XML entities, while the
 * surrounding element text is fixed.
 */
using Common;
using System.Linq;
using System.Security;
using System.Text;

namespace ARSWebService.ArsService_dortavik.DBO
{
    /// <summary>
    /// 患者检索 XML格式:PRPA_IN201305UV02
    /// </summary>
	public class PRPA_IN201305UV02
	{
        /// <summary>
        /// 消息ID
        /// </summary>
        public string Id { get; set; }

        //创建时间(yyyyMMddHHmmss)长度15
        public string CreationTime { get; set; }

        /// <summary>
        /// 匹配程度
        /// </summary>
        public int TypeValue { get; set; }

        /// <summary>
        /// 匹配程度 备注
        /// </summary>
        public string ValueMemo { get; set; }


        /// <summary>
        /// 患者ID
        /// </summary>
        public string PatId { get; set; }

        /// <summary>
        /// 患者ID 备注
        /// </summary>
        public string PatIdMemo { get; set; }
         
          /// <summary>
        /// 消息接受方ID
        /// </summary>
        public string ReceiverId { get; set; }


        /// <summary>
        /// 消息发送方ID
        /// </summary>
        public string SenderId { get; set; }


        /// <summary>
        /// Builds the message by appending fixed XML fragments in document order, so the appends
        /// must stay in this sequence for the tags to nest correctly. A null property escapes to
        /// null, which AppendFormat writes as an empty attribute or element.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();


            sb.Append(@"<PRPA_IN201305UV02  ITSVersion=""XML_1.0"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" >");
            sb.AppendFormat("<id root=\"2.16.156.10011.0\" extension=\"{0}\"/>", SecurityElement.Escape(Id));
            sb.AppendFormat("<creationTime value=\"{0}\"/>", SecurityElement.Escape(CreationTime));
            sb.Append(@"<interactionId root=""2.16.840.1.113883.1.6"" extension=""PRPA_IN201305UV02""/>");
            sb.AppendFormat(@"<processingCode code=""P""/> <processingModeCode code=""R""/> <acceptAckCode code=""AL""/> <receiver typeCode=""RCV""> <device classCode=""DEV"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.0.1.1"" extension=""{0}""/> </device> </receiver> <sender typeCode=""SND""> <device classCode=""DEV"" determinerCode=""INSTANCE""> <id root=""2.16.156.10011.0.1.2"" extension=""{1}""/> </device> </sender> ", SecurityElement.Escape(ReceiverId), SecurityElement.Escape(SenderId));
            // Id is written twice, first as the message id and here as the queryId extension, so
            // both always carry the same value.
            sb.AppendFormat(@"<controlActProcess classCode=""CACT"" moodCode=""EVN""> <code code=""PRPA_TE201305UV02"" codeSystem=""2.16.840.1.113883.1.6""/> <queryByParameter> <queryId root=""2.16.156.10011.0"" extension=""{0}""/> <statusCode code=""new""/> <initialQuantity value=""2""/> <matchCriterionList> <minimumDegreeMatch> ", SecurityElement.Escape(Id));
            // TypeValue is an int and is formatted without escaping; it fills the minimum match
            // degree, e.g. 100 gives value="100".
            sb.AppendFormat(@"<value xsi:type=""INT"" value=""{0}""/><semanticsText>{1}</semanticsText>", TypeValue, SecurityElement.Escape(ValueMemo));
            sb.Append(@"</minimumDegreeMatch> </matchCriterionList> <parameterList> <livingSubjectId>");
            sb.AppendFormat(@"<value root=""2.16.156.10011.0.2.2"" extension=""{0}""/>", SecurityElement.Escape(PatId));
            sb.AppendFormat("<semanticsText>{0}</semanticsText>", SecurityElement.Escape(PatIdMemo));
            sb.Append("</livingSubjectId> </parameterList> </queryByParameter> </controlActProcess> </PRPA_IN201305UV02>");


            return sb.ToString();
        }
	}
}
