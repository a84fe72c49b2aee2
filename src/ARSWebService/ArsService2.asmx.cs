/*
 * Answers XML requests about outpatient appointment scheduling: which departments and doctors can
 * be booked and how many slots remain, which appointments exist, which time slots belong to a
 * schedule, and adding or cancelling an appointment. Each public method parses its input string
 * with XmlDocument, hands the values to AppointmentDeptInfoBll or another business object built on
 * the inherited hisDataObj, and builds the reply XML by hand in a StringBuilder. The two
 * availability queries report failure by throwing exceptions whose message reads "code_text";
 * their catch block throws away any partial output and rebuilds a fixed-shape error reply from
 * those two parts. The other methods reply with a Success flag of 1 or 0, plus ErrMsg when it is
 * 0.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Text;
using Common;
using System.Xml;
using ZYARSBLL;
using ZYARSDAL;
using System.Data;


namespace ARSWebService
{
    /// <summary>
    /// The hisDataObj passed to every business object below is not declared in this class; it comes
    /// from AbstractBLL, so each method works against whatever database context that base holds.
    /// </summary>
    public class ArsServices2 : AbstractBLL, IArsServices2
    {
        public void DoWork()
        {
            
        }

        #region IArsServices2 成员
        /// <summary>
        /// 查询科室预约余号（）
        /// </summary>
        /// <param name="inValue">入参节点列表：医院编码(HosID)，查询类型(Type)，科室名(DeptName)，科室代码(DeptCode)</param>
        /// <returns></returns>
        public string QueryDept(string inValue)
        {
            // Setting XmlResolver to null stops LoadXml from resolving external resources that the
            // request text refers to.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The reply is collected here; GetReXml opens it with a TransactionCode copied from
            // the request, and the rows follow until "</Resp>" closes it.
            StringBuilder strServece = new StringBuilder();
            try
            {
                string strHosId = "";
                // The "0" default never matters, because the Type node must exist and its text
                // replaces this value; only "3" gets past the switch below.
                string strType = "0";
                string strDeptName = "";
                string strDeptCode = "";
                DataSet deptResult = new DataSet();
                DataRow[] dr = null;
                AppointmentDeptInfoBll apptBll;
                

                // Every one of the five nodes must be present, even if empty; a missing node makes
                // InnerText throw a NullReferenceException, and that is reported as code -20000
                // rather than with its own text.
                try
                {
                    xmlDoc.LoadXml(inValue);
                    // The header is appended before the Service fields are read, so a failure
                    // after this point leaves partial output that the outer catch clears.
                    strServece.Append(GetReXml(xmlDoc.SelectSingleNode("/Req/TransactionCode").InnerText));
                    strHosId = xmlDoc.SelectSingleNode("/Req/Service/HosID").InnerText;
                    strType = xmlDoc.SelectSingleNode("/Req/Service/Type").InnerText;
                    strDeptName = xmlDoc.SelectSingleNode("/Req/Service/DeptName").InnerText;
                    strDeptCode = xmlDoc.SelectSingleNode("/Req/Service/DeptCode").InnerText;
                }
                catch (Exception e)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                apptBll = new AppointmentDeptInfoBll(hisDataObj);

                // GetConfig is called twice, once for the null check and once to read the flag.
                // When the configuration exists but has no IsWatchSchedultNew node, the resulting
                // NullReferenceException message has no underscore, so the outer catch reports it
                // with code -14444 and its full text.
                if (apptBll.GetConfig("MASSUN.MASSUN.MZSK_CONFIG", "WatchSchedultConfig") == null)
                {
                    throw new Exception("-14444_排班配置异常");
                }
                if (apptBll.GetConfig("MASSUN.MASSUN.MZSK_CONFIG", "WatchSchedultConfig").SelectSingleNode("/root/IsWatchSchedultNew").InnerText == "1")
                {
                    // Type "3" is the only supported query; any other value, including an empty
                    // one, is rejected with -14444.
                    switch (strType)
                    { 
                        //门诊预约
                        case "3":
                            // Bookable departments are searched from the current moment to seven
                            // days ahead.
                            deptResult = apptBll.GetCanAppointmentDepts(strHosId, DateTime.Now, DateTime.Now.AddDays(7));
                            break;
                        default:
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                else
                {
                    throw new Exception("-14444_未开启排班功能");
                }

                // deptResult starts as an empty DataSet, so this branch fails only when
                // GetCanAppointmentDepts itself returns null.
                if (deptResult != null)
                {
                    if (strDeptCode != "")
                    {
                        // Single quotes are doubled because DataTable.Select expressions quote
                        // strings with them. An empty DeptName yields LIKE '%%', which matches
                        // every name. Rows must have DEPT_CLASS_ID 1 and the exact DEPT_ID, and
                        // they are ordered by DEPT_CODE.
                        dr = deptResult.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_ID = '" + strDeptCode.Replace("'", "''") + "' AND DEPT_NAME LIKE '%" + strDeptName.Replace("'", "''") + "%'", "DEPT_CODE ASC");
                    }
                    else
                    {
                        dr = deptResult.Tables[0].Select("DEPT_CLASS_ID=1 AND DEPT_NAME LIKE '%" + strDeptName.Replace("'", "''") + "%'", "DEPT_CODE ASC");
                    }
                }
                else
                {
                    throw new Exception("-30000_获取数据错误");
                }

                // Code 10000 is written before any row is built; if a row then throws, the catch
                // discards it along with everything else.
                strServece.Append("<RespCode>10000</RespCode>");
                strServece.Append("<RespMessage>成功</RespMessage>");
                foreach (DataRow item in dr)
                {
                    // For each schedule row, existing bookings are looked up by department only
                    // (the doctor argument is empty) within the slot window. The window is
                    // WORK_DATE text joined by a space to CYCLE_START or CYCLE_END text, so both
                    // columns must render as text that Convert.ToDateTime can parse.
                    DataSet patRecord = apptBll.GetAppRecord(strHosId, item["DEPT_ID"].ToString(), "", Convert.ToDateTime(item["WORK_DATE"].ToString() + " " + item["CYCLE_START"].ToString()), Convert.ToDateTime(item["WORK_DATE"].ToString() + " " + item["CYCLE_END"].ToString()), false);
                    strServece.Append("<Dept><Code>" + item["DEPT_ID"].ToString());
                    // Only the department name passes through SecurityElement.Escape; the codes,
                    // dates and times are written as they come from the row.
                    strServece.Append("</Code><Name>" + System.Security.SecurityElement.Escape(item["DEPT_NAME"].ToString()));
                    // The element name ParientID is written exactly like this, so any change
                    // alters the reply format that callers read.
                    strServece.Append("</Name><ParientID>" + item["PARENT_DEPT_ID"].ToString());
                    strServece.Append("</ParientID>");
                    strServece.Append("<WorkDate>" + item["WORK_DATE"].ToString() + "</WorkDate>");
                    strServece.Append("<TimeBegin>" + item["CYCLE_START"].ToString() + "</TimeBegin>");
                    strServece.Append("<TimeEnd>" + item["CYCLE_END"].ToString() + "</TimeEnd>");

                    // Remaining slots are COUNTS minus the number of booking rows, e.g. COUNTS 20
                    // with 3 bookings gives 17.
                    if (patRecord != null && patRecord.Tables[0].Rows.Count > 0)
                    {
                        strServece.Append("<Count>" + (Convert.ToDecimal(item["COUNTS"]) - patRecord.Tables[0].Rows.Count) + "</Count>");
                    }
                    else
                    {
                        // With a null result or no bookings, COUNTS is written unchanged.
                        strServece.Append("<Count>" + item["COUNTS"].ToString() + "</Count>");
                    }
                    strServece.Append("<Intro></Intro><Remark></Remark><Address></Address></Dept>");
                }
                // Closes the Resp element that GetReXml left open.
                strServece.Append("</Resp>");
            }
            catch (Exception e)
            {
                // The rebuilt reply always carries TransactionCode 1001 rather than the code sent
                // in the request.
                strServece.Clear();
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>1001</TransactionCode><RespCode>");
                // The message is split on '_'. For example, "-20000_输入参数不正确" gives code -20000 and
                // the text after the underscore. A message with no underscore gets code -14444 and
                // its whole text, and anything after a second underscore is dropped.
                if (e.Message.Split('_').Length < 2)
                {
                    strServece.Append("-14444");
                    strServece.Append("</RespCode><RespMessage>");
                    strServece.Append(e.Message);
                }
                else
                {
                    strServece.Append(e.Message.Split('_')[0]);
                    strServece.Append("</RespCode><RespMessage>");
                    strServece.Append(e.Message.Split('_')[1]);
                }
                strServece.Append("</RespMessage>");
                // An empty Dept element keeps the error reply in the same shape as a successful
                // one.
                strServece.Append("<Dept><Code>");
                strServece.Append("</Code><Name>");
                strServece.Append("</Name><ParientID>");
                strServece.Append("</ParientID>");
                strServece.Append("<WorkDate></WorkDate><TimeBegin></TimeBegin><TimeEnd></TimeEnd>");
                strServece.Append("<Count></Count><Intro></Intro><Remark></Remark><Address></Address></Dept>");
                strServece.Append("</Resp>");
            }
            return strServece.ToString();
        }

        /// <summary>
        /// 查询医生预约余号
        /// </summary>
        /// <param name="inValue">入参节点列表：医院编码(HosID)，查询类型(Type)，科室代码(DeptCode)，医生代码(DoctorCode)，医生名(DoctorName)</param>
        /// <returns></returns>
        public string QueryDoctor(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder strServece = new StringBuilder();
            try
            {
                string strHosId = "";
                string strType = "0";
                string strDeptCode = "";
                string strDocCode = "";
                string strDocName = "";
                DataSet docResult = new DataSet();
                DataRow[] dr = null;
                AppointmentDeptInfoBll apptBll;


                try
                {
                    // As in QueryDept, all five Service nodes must be present, and a missing one
                    // becomes code -20000.
                    xmlDoc.LoadXml(inValue);
                    strServece.Append(GetReXml(xmlDoc.SelectSingleNode("/Req/TransactionCode").InnerText));
                    strHosId = xmlDoc.SelectSingleNode("/Req/Service/HosID").InnerText;
                    strType = xmlDoc.SelectSingleNode("/Req/Service/Type").InnerText;
                    strDeptCode = xmlDoc.SelectSingleNode("/Req/Service/DeptCode").InnerText;
                    strDocCode = xmlDoc.SelectSingleNode("/Req/Service/DoctorCode").InnerText;
                    strDocName = xmlDoc.SelectSingleNode("/Req/Service/DoctorName").InnerText;
                }
                catch (Exception e)
                {
                    throw new Exception("-20000_输入参数不正确");
                }

                apptBll = new AppointmentDeptInfoBll(hisDataObj);

                if (apptBll.GetConfig("MASSUN.MASSUN.MZSK_CONFIG", "WatchSchedultConfig") == null)
                {
                    throw new Exception("-14444_排班配置异常");
                }
                if (apptBll.GetConfig("MASSUN.MASSUN.MZSK_CONFIG", "WatchSchedultConfig").SelectSingleNode("/root/IsWatchSchedultNew").InnerText == "1")
                {
                    // As in QueryDept, only Type "3" is answered, here from GetCanAppointmentDocs
                    // over the same seven-day window.
                    switch (strType)
                    {
                        //门诊预约
                        case "3":
                            docResult = apptBll.GetCanAppointmentDocs(strHosId, DateTime.Now, DateTime.Now.AddDays(7));
                            break;
                        default:
                            throw new Exception("-14444_不支持此类型查询");
                    }
                }
                else
                {
                    throw new Exception("-14444_未开启排班功能");
                }

                if (docResult != null)
                {
                    // The filter always starts with a doctor-name substring match (empty matches
                    // all). The department and doctor code conditions are added only when their
                    // values are non-empty. There is no DEPT_CLASS_ID condition and no sort order,
                    // so rows come in table order.
                    string strFilter = "DOC_NAME LIKE '%" + strDocName.Replace("'", "''") + "%'";
                    if (strDeptCode != "")
                    {
                        strFilter += " AND DEPT_ID = '" + strDeptCode.Replace("'", "''") + "'";
                    }
                    if (strDocCode != "")
                    {
                        strFilter += " AND DOC_ID = '" + strDocCode.Replace("'", "''") + "'";
                    }
                    dr = docResult.Tables[0].Select(strFilter);
                    // Unlike QueryDept, the success code is written inside the non-null branch,
                    // after the filter has run.
                    strServece.Append("<RespCode>10000</RespCode>");
                    strServece.Append("<RespMessage>成功</RespMessage>");
                    foreach (DataRow item in dr)
                    {
                        //统计已挂号号源数
                        DataSet patRecord = apptBll.GetAppRecord(strHosId, "", item["DOC_ID"].ToString(), Convert.ToDateTime(item["WORK_DATE"].ToString() + " " + item["CYCLE_START"].ToString()), Convert.ToDateTime(item["WORK_DATE"].ToString() + " " + item["CYCLE_END"].ToString()), false);
                        // DOC_NAME is escaped; the level, title and code columns are written
                        // without escaping.
                        strServece.Append("<Doctor><DocCode>" + item["DOC_ID"].ToString());
                        strServece.Append("</DocCode><DocName>" + System.Security.SecurityElement.Escape(item["DOC_NAME"].ToString()));
                        strServece.Append("</DocName><Url>");
                        strServece.Append("</Url><Intro>");
                        strServece.Append("</Intro><Spec>");
                        strServece.Append("</Spec><Remark>");
                        // Url, Intro, Spec, Sex and Price are always sent empty; only LevelID,
                        // Level, Title and TitleCode carry row data.
                        strServece.Append("</Remark><LevelID>" + item["USER_LEVEL_ID"].ToString());
                        strServece.Append("</LevelID><Level>" + item["USER_LEVEL"].ToString());
                        strServece.Append("</Level><Sex>");
                        strServece.Append("</Sex><Price>");
                        strServece.Append("</Price><Title>" + item["POST_TITLE_NAME"].ToString());
                        strServece.Append("</Title><TitleCode>" + item["POST_TITLE_ID"].ToString());
                        strServece.Append("</TitleCode>");
                        strServece.Append("<WorkDate>" + item["WORK_DATE"].ToString() + "</WorkDate>");
                        strServece.Append("<TimeBegin>" + item["CYCLE_START"].ToString() + "</TimeBegin>");
                        strServece.Append("<TimeEnd>" + item["CYCLE_END"].ToString() + "</TimeEnd>");

                        if (patRecord != null && patRecord.Tables[0].Rows.Count > 0)
                        {
                            // Same arithmetic as in QueryDept, but the bookings are counted for
                            // the doctor rather than the department.
                            strServece.Append("<Count>" + (Convert.ToDecimal(item["COUNTS"]) - patRecord.Tables[0].Rows.Count) + "</Count>");
                        }
                        else
                        {
                            strServece.Append("<Count>" + item["COUNTS"].ToString() + "</Count>");
                        }
                        // WATCH_SCHEDULE_ID is returned as SID, which matches the SID node that
                        // QueryNumbers reads from its input.
                        strServece.Append("<SID>" + item["WATCH_SCHEDULE_ID"].ToString() + "</SID>");
                        strServece.Append("</Doctor>");
                    }
                }
                else
                {
                    throw new Exception("-30000_获取数据错误");
                }
                strServece.Append("</Resp>");
            }
            catch (Exception e)
            {
                strServece.Clear();
                // The error reply uses the fixed TransactionCode 1002.
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>1002</TransactionCode><RespCode>");
                if (e.Message.Split('_').Length < 2)
                {
                    strServece.Append("-14444");
                    strServece.Append("</RespCode><RespMessage>");
                    strServece.Append(e.Message);
                }
                else
                {
                    strServece.Append(e.Message.Split('_')[0]);
                    strServece.Append("</RespCode><RespMessage>");
                    strServece.Append(e.Message.Split('_')[1]);
                }
                strServece.Append("</RespMessage>");
                // The placeholder Doctor element also contains DocTitle and DocTitleCode, which
                // successful rows do not have, and it has no SID.
                strServece.Append("<Doctor><DocCode>");
                strServece.Append("</DocCode><DocName>");
                strServece.Append("</DocName><DocTitle>");
                strServece.Append("</DocTitle><DocTitleCode>");
                strServece.Append("</DocTitleCode><Url>");
                strServece.Append("</Url><Intro>");
                strServece.Append("</Intro><Spec>");
                strServece.Append("</Spec><Remark>");
                strServece.Append("</Remark><LevelID>");
                strServece.Append("</LevelID><Level>");
                strServece.Append("</Level><Sex>");
                strServece.Append("</Sex><Price>");
                strServece.Append("</Price><Title>");
                strServece.Append("</Title><TitleCode>");
                strServece.Append("</TitleCode>");
                strServece.Append("<WorkDate></WorkDate>");
                strServece.Append("<TimeBegin></TimeBegin>");
                strServece.Append("<TimeEnd></TimeEnd>");
                strServece.Append("<Count></Count>");
                strServece.Append("</Doctor>");
                strServece.Append("</Resp>");
            }
            return strServece.ToString();
        }

        /// <summary>
        /// 查询预约记录
        /// </summary>
        /// <param name="inValue">入参节点列表：客户端编码(HospitalId)，科室代码(DeptCode)，医生代码(DocCode)，查询开始日期(DateBegin)，查询结束日期(DateEnd)</param>
        /// <returns>返回节点列表：</returns>
        public string QueryAppointmentRecord(string inValue)
        {
            // Unlike the two queries above, this method reads a /root document with no
            // TransactionCode and replies with a Success flag instead of RespCode.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder strServece = new StringBuilder();
            string strHospitalId = "";
            string strDeptCode = "";
            string strDocCode = "";
            // Both dates are replaced from the required DateBegin and DateEnd nodes; a missing or
            // unparsable one throws before the query runs.
            DateTime dtBegin = DateTime.Now;
            DateTime dtEnd = DateTime.Now.AddDays(7);
            try
            {
                try
                {
                    xmlDoc.LoadXml(inValue);
                    strHospitalId = xmlDoc.SelectSingleNode("/root/HospitalId").InnerText;
                    strDeptCode = xmlDoc.SelectSingleNode("/root/DeptCode").InnerText;
                    strDocCode = xmlDoc.SelectSingleNode("/root/DocCode").InnerText;
                    dtBegin = Convert.ToDateTime(xmlDoc.SelectSingleNode("/root/DateBegin").InnerText);
                    dtEnd = Convert.ToDateTime(xmlDoc.SelectSingleNode("/root/DateEnd").InnerText);
                }
                catch (Exception e)
                {
                    // The parser's own message is appended after the prefix, so the caller can see
                    // which step failed.
                    throw new Exception("参数错误：" + e.Message);
                }

                AppointmentDeptInfoBll deptBll = new AppointmentDeptInfoBll(hisDataObj);

                // The record query passes true as its last argument, while the slot counts in
                // QueryDept and QueryDoctor pass false.
                DataSet dsResult = deptBll.GetAppRecord(strHospitalId, strDeptCode, strDocCode, dtBegin, dtEnd, true);
                if (dsResult == null)
                {
                    throw new Exception("获取数据错误");
                }

                // An empty result table still produces Success 1 with an empty Records element.
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root><Success>1</Success><Records>");

                foreach (DataRow dr in dsResult.Tables[0].Rows)
                {
                    strServece.Append("<Record>");
                    strServece.Append("<RegisterId>" + dr["REGISTER_ID"].ToString());
                    strServece.Append("</RegisterId><CardNo>" + dr["CARD_ID"].ToString());
                    strServece.Append("</CardNo><PatName>" + dr["REGISTER_NAME"].ToString());
                    strServece.Append("</PatName><AppointmentTime>" + dr["REGISTER_TIME"].ToString());
                    strServece.Append("</AppointmentTime><DocCode>" + dr["DOC_ID"].ToString());
                    strServece.Append("</DocCode><DocName>" + System.Security.SecurityElement.Escape(dr["DOC_NAME"].ToString()));
                    strServece.Append("</DocName><DeptCode>" + dr["DEPT_ID"].ToString());
                    strServece.Append("</DeptCode><DeptName>" + System.Security.SecurityElement.Escape(dr["DEPT_NAME"].ToString()));
                    // AppointmentStatus carries the INVALID_STATUS column value as it stands.
                    strServece.Append("</DeptName><AppointmentStatus>" + dr["INVALID_STATUS"].ToString());
                    strServece.Append("</AppointmentStatus>");
                    strServece.Append("</Record>");
                }
                strServece.Append("</Records></root>");
            }
            catch (Exception e)
            {
                // The exception text goes into ErrMsg without escaping.
                strServece.Clear();
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root><Success>0</Success>");
                strServece.Append("<ErrMsg>" + e.Message + "</ErrMsg></root>");
            }
            return strServece.ToString();
        }

        /// <summary>
        /// 查询余号
        /// </summary>
        /// <param name="inValue">入参节点列表：预约配置内码(SID)</param>
        /// <returns>返回节点列表：预约时间点(RegisterSourceId)预约时间(RegisterSource)，有效期(ValidTime)</returns>
        public string QueryNumbers(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder strServece = new StringBuilder();
            // The "-1" default is replaced whenever the SID node exists; a missing node throws
            // before it would be used.
            string strSID = "-1";
            try
            {
                xmlDoc.LoadXml(inValue);
                strSID = xmlDoc.SelectSingleNode("/root/SID").InnerText;
                AppointmentDeptInfoBll deptBll = new AppointmentDeptInfoBll(hisDataObj);
                // ValidTime comes from a separate configuration entry and is read before the
                // slots. If that entry or its AppointPatWaitTime node is missing, the call fails
                // with Success 0 even when the schedule exists.
                string strTimeOut = deptBll.GetConfig("MASSUN.MASSUN.MZYSZ_CONFIG", "AppointPatOutCall").SelectSingleNode("/root/AppointPatWaitTime").InnerText;
                DataSet dsResult = deptBll.QueryNumbers(strSID);
                if (dsResult != null)
                {
                    strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root><Success>1</Success><Rows>");
                    // Each row adds a RegisterSourceId and RegisterSource pair directly under Rows
                    // with no wrapping element, so callers pair them by their order.
                    foreach (DataRow dr in dsResult.Tables[0].Rows)
                    {
                        strServece.Append("<RegisterSourceId>" + dr["AUTO_ID"].ToString() + "</RegisterSourceId>");
                        // Only the time of day is kept, in 24-hour form such as 14:30:00; the date
                        // part of TIME_DIAN is dropped.
                        strServece.Append("<RegisterSource>" + Convert.ToDateTime(dr["TIME_DIAN"]).ToString("HH:mm:ss") + "</RegisterSource>");
                    }
                    strServece.Append("</Rows><ValidTime>" + strTimeOut + "</ValidTime></root>");
                }
                else
                {
                    throw new Exception("未获取到相应排班");
                }
            }
            catch (Exception e)
            {
                strServece.Clear();
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root><Success>0</Success>");
                strServece.Append("<ErrMsg>" + e.Message + "</ErrMsg></root>");
            }
            return strServece.ToString();
        }

        /// <summary>
        /// 增加预约记录
        /// </summary>
        /// <param name="inValue">入参节点列表：
        /// 类型，1：持卡预约，其他：无卡预约(Type)，
        /// 就诊卡号(OutPatCode)，
        /// 病人姓名(PatName)，
        /// 病人身份证(IDCARD)，
        /// 病人性别(PatSex)，
        /// 病人出生日期(PatBirthDate)，
        /// 病人地址(PatAddress)，
        /// 病人工作单位(PatCompany)，
        /// 病人手机号码(PatMobilPhone)，
        /// 病人家庭电话(PatHomePhone)，
        /// 患者与持卡者关系，仅就诊卡号不为空时有意义(RelationShip)，
        /// 医生ID(DocId)，
        /// 时间点主键(AppointmentTimeId)，
        /// 预约时间(AppointmentLongTime)，
        /// 预约类型，仅持卡预约时使用(AppointmentType)</param>
        /// <returns>返回节点列表：是否成功(Success)，错误信息(ErrMsg)</returns>
        public string AddAppointmentInfo(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder strServece = new StringBuilder();
            // The declaration and root are written before parsing; the catch clears them and
            // writes its own copy.
            strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root>");
            Model.AppointmentRegister.RegisterInfo infoModel = new Model.AppointmentRegister.RegisterInfo();
            bool bResult = false;
            ZYARSBLL.ARS.FPatInfo bllInfo = new ZYARSBLL.ARS.FPatInfo(hisDataObj);
            try
            {
                xmlDoc.LoadXml(inValue);

                // Type "1" takes the card-holder path, which identifies the patient by OutPatCode
                // and RelationShip. Any other value takes the no-card path, which needs the full
                // set of patient details.
                if (xmlDoc.SelectSingleNode("/data/Type").InnerText == "1")
                {
                    infoModel.RegisterCardId = xmlDoc.SelectSingleNode("/data/OutPatCode").InnerText;
                    infoModel.AppointorMobile = xmlDoc.SelectSingleNode("/data/PatMobilPhone").InnerText;
                    infoModel.RelationShip = xmlDoc.SelectSingleNode("/data/RelationShip").InnerText;
                    infoModel.DocId = xmlDoc.SelectSingleNode("/data/DocId").InnerText;
                    infoModel.IdCard = xmlDoc.SelectSingleNode("/data/IDCARD").InnerText;
                    // Both branches set the same constant RegisterTime. AppointTime records when
                    // the booking was made, while RegisterTime2 holds the requested slot time
                    // taken from AppointmentLongTime.
                    infoModel.RegisterTime = "31";
                    infoModel.AppointTime = DateTime.Now;
                    infoModel.TimeDianId = xmlDoc.SelectSingleNode("/data/AppointmentTimeId").InnerText;
                    infoModel.RegisterTime2 = Convert.ToDateTime(xmlDoc.SelectSingleNode("/data/AppointmentLongTime").InnerText);
                    // AppointmentType is parsed only on the card path; a non-numeric value throws
                    // and is reported as Success 0.
                    infoModel.AppointTypeId = Convert.ToInt32(xmlDoc.SelectSingleNode("/data/AppointmentType").InnerText);
                    // The insert returns '|'-separated text, and only a first field of exactly "1"
                    // counts as success; the remaining fields are ignored.
                    bResult = bllInfo.InsertPatInfoForHasCard(infoModel, "0", "").Split('|')[0] == "1";

                }
                else
                {
                    infoModel.RegisterName = xmlDoc.SelectSingleNode("/data/PatName").InnerText;
                    infoModel.IdCard = xmlDoc.SelectSingleNode("/data/IDCARD").InnerText;
                    infoModel.RegisterSex = xmlDoc.SelectSingleNode("/data/PatSex").InnerText;
                    infoModel.RegisterBirth = xmlDoc.SelectSingleNode("/data/PatBirthDate").InnerText;
                    infoModel.RegisterPro = "";
                    infoModel.RegisterAddress = xmlDoc.SelectSingleNode("/data/PatAddress").InnerText;
                    infoModel.RegisterUnit = xmlDoc.SelectSingleNode("/data/PatCompany").InnerText;
                    infoModel.RegisterMobile = xmlDoc.SelectSingleNode("/data/PatMobilPhone").InnerText;
                    infoModel.RegisterHomePhone = xmlDoc.SelectSingleNode("/data/PatHomePhone").InnerText;
                    infoModel.DocId = xmlDoc.SelectSingleNode("/data/DocId").InnerText;
                    infoModel.RegisterTime = "31";
                    infoModel.TimeDianId = xmlDoc.SelectSingleNode("/data/AppointmentTimeId").InnerText;
                    infoModel.AppointTime = DateTime.Now;
                    infoModel.RegisterTime2 = Convert.ToDateTime(xmlDoc.SelectSingleNode("/data/AppointmentLongTime").InnerText);

                    bResult = bllInfo.InsertPatInfoForUnHasCard(infoModel, "0", "").Split('|')[0] == "1";
                }

                if (bResult)
                {
                    strServece.Append("<Success>1</Success>");
                    // RegisterId is read back from infoModel after the insert, so the reply
                    // carries whatever value the insert left in the model.
                    strServece.Append("<RegisterId>" + infoModel.RegisterId + "</RegisterId>");
                }
                else
                {
                    strServece.Append("<Success>0</Success>");
                    // ErrMsg is empty on this path because the text returned by the insert is not
                    // kept.
                    strServece.Append("<ErrMsg></ErrMsg>");
                    strServece.Append("<RegisterId>-1</RegisterId>");
                }
                strServece.Append("</root>");
            }
            catch (Exception e)
            {
                strServece.Clear();
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root>");
                strServece.Append("<Success>0</Success>");
                strServece.Append("<RegisterId>-1</RegisterId>");
                strServece.Append("<ErrMsg>" + e.Message + "</ErrMsg>");
                strServece.Append("</root>");
            }
            return strServece.ToString();
        }

        /// <summary>
        /// 取消预约
        /// </summary>
        /// <param name="inValue">入参节点列表：
        /// 挂号流水号(RegisterId)</param>
        /// <returns>返回节点列表：是否成功(Success)，错误信息(ErrMsg)</returns>
        public string CancelOrder(string inValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            StringBuilder strServece = new StringBuilder();
            strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root>");
            // The opening tags above and this business object are set up outside the try, before
            // any parsing.
            ZYARSBLL.PatAppointmentInfoBll blInfo = new ZYARSBLL.PatAppointmentInfoBll(hisDataObj);
            string strMsg = "";
            try
            {
                xmlDoc.LoadXml(inValue);
                string strRegisterId = xmlDoc.SelectSingleNode("/root/RegisterId").InnerText;
     
                // strMsg is filled through ref by UpdateAppoint and is reported only when the call
                // returns false; the status argument is the constant "1".
                bool canelResult = blInfo.UpdateAppoint(strRegisterId, "1",ref  strMsg, "", "");
                if (canelResult)
                {
                    strServece.Append("<Success>1</Success>");
                }
                else
                {
                    strServece.Append("<Success>0</Success>");
                    strServece.Append("<ErrMsg>" + strMsg + "</ErrMsg>");
                }
                strServece.Append("</root>");
            }
            catch (Exception e)
            {
                strServece.Clear();
                strServece.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><root>");
                strServece.Append("<Success>0</Success>");
                strServece.Append("<ErrMsg>" + e.Message + "</ErrMsg>");
                strServece.Append("</root>");
            }
            return strServece.ToString();
        }

        #endregion IArsServices2 成员

        /// <summary>
        /// Writes the XML declaration, opens Resp and writes the TransactionCode element. Resp
        /// stays open, so every caller must append "&lt;/Resp&gt;" itself. The code is inserted
        /// without escaping.
        /// </summary>
        protected string GetReXml(string TransactionCode)
        {
            string strRetn = "";
            strRetn += "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?><Resp><TransactionCode>";
            strRetn += TransactionCode;
            strRetn += "</TransactionCode>";
            return strRetn;
        }
    }
}
