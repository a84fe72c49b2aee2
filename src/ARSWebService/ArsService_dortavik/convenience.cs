/*
 * Serves an XML-in, XML-out appointment interface: each operation loads a Request document, reads
 * its nodes by XPath, sets up the hospital and database context, calls department, schedule and
 * appointment business classes, and hand-builds a Response string with ResultCode, ResultMsg and
 * list or order fields. Most operations first store GetHisDataBoj's result in the inherited
 * hisDataObj field, because each business object they then create is built from that field.
 * bookOrder later changes that field's HospitalId, DeptId and UserSysId, and cancelClinicPay uses
 * the field as it stands. Every XML operation catches any exception and answers ResultCode 1111
 * with the exception message.
 */
using Common;
using ZYHISBLLComm.ARS;
using Model.AppointmentRegister;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel.Channels;
using System.Text;
using Model;
using System.Xml;
using ZYARSBLL.COMM;
using Common.Config;
using Common.DEPT;
using ZYARSBLL;
using ZYARSDAL;
using ZYUtilTools;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// hisDataObj comes from Common.AbstractBLL; the operations below reassign or change it per
    /// call, so whatever context one call leaves in it is what the next call on the same instance
    /// starts from, and cancelClinicPay reads it without resetting it.
    /// </summary>
    public class convenience : Common.AbstractBLL, Iconvenience
    {
        /// <summary>
        /// Has an empty body, so calling it changes nothing.
        /// </summary>
        public void DoWork()
        {
           
        }

        /// <summary>
        /// 获取系统用户信息
        /// </summary>
        /// <param name="systemUserId"></param>
        /// <returns></returns>
        public Model.SystemUser GetSysUser(string systemUserId)
        {
            // Looks the user up through whatever context hisDataObj holds at call time; bookOrder
            // calls this only after GetHisDataBoj has set that context, and turns a null result
            // into an exception.
            SystemUserBL uBl = new SystemUserBL(hisDataObj);
            return uBl.GetSystemUserById(systemUserId);
        }

        /// <summary>
        /// Builds a fresh context for the current database, resolves the hospital id from the mark,
        /// and both stores it in hisDataObj and returns it; callers assign the return value back to
        /// the same field, which leaves the field as it already is.
        /// </summary>
        private HISDataObj GetHisDataBoj(string HospitalMark)
        {
            // The context has to exist first because AppointmentBL is constructed on it;
            // HospitalId is then set on that same object, so the business object and the field see
            // the same lookup result.
            hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            AppointmentBL appointmentBl = new AppointmentBL(hisDataObj);
            hisDataObj.HospitalId = appointmentBl.GetHospitalIdByMark(HospitalMark);
            return hisDataObj;
        }

        /// <summary>
        /// 获取科室信息
        /// </summary>
        /// <param name="InValue">入参格式：
        /// 由于无结构变化，此处在原测试程序基础上做优化处理
        /// </param>
        /// <returns>统一输出格式</returns>
        public string queryDeptInfos(string InValue)
        {
            // The XML declaration and the opening Response element are written before the try
            // block, so the success path and the catch path both end in the single closing tag
            // appended after it.
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // request.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                // HospitalMark is required: SelectSingleNode returns null when it is absent,
                // reading InnerText then throws, and the catch below answers 1111 with that
                // exception message.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string DeptAliasMark=ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentConfig", "InterfaceDeptAlias");
                // An empty configuration value becomes "0"; department aliases are used only when
                // the value is exactly "1".
                DeptAliasMark = DeptAliasMark == "" ? "0" : DeptAliasMark;
                string DeptName = "";
                // GetXmlNode uses the absolute path /Request/DeptName, so DeptName counts as
                // present only as a direct child of Request; otherwise the empty string is passed
                // on as the name filter.
                if (GetXmlNode(xmlDoc, "Request", "DeptName") != null)
                {
                     DeptName = xmlDoc.SelectSingleNode("//Request//DeptName").InnerText;
                }

                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl=new DepartmentBL(hisDataObj);
                DataSet ds = dBl.GetDeptsNotInvalid(HospitalMark, DeptName);

                // A null DataSet or one with no tables is a failure (1111), while a first table
                // with zero rows is still a success (0000) with CycleNum 0 and an empty
                // Departments element.
                if (ds != null && ds.Tables.Count > 0)
                {
                    OutValue.Append("<ResultCode>0000</ResultCode>");
                    OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // CycleNum is the number of department rows, and one Department element is
                        // written per row.
                        OutValue.Append("<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        OutValue.Append("<Departments>");
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            OutValue.Append("<Department>");
                            OutValue.Append("<DepartmentCode>" + dr["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            //配置开启时返回别名，以免显示编码
                            if (DeptAliasMark == "1")
                            {
                                // A DBNull alias converts to an empty string, so both null and
                                // empty aliases fall back to DEPT_NAME; for example, with the
                                // setting "1" and DEPT_ALIAS empty, DEPT_NAME is written, and with
                                // the setting "0" DEPT_NAME is written whatever the alias holds.
                                if (string.IsNullOrEmpty(dr["DEPT_ALIAS"].ToString()))
                                {
                                    OutValue.Append("<DepartmentName>" + dr["DEPT_NAME"].ToString() + "</DepartmentName>");
                                }
                                else
                                {
                                    OutValue.Append("<DepartmentName>" + dr["DEPT_ALIAS"].ToString() + "</DepartmentName>");
                                }
                            }
                            else
                            {
                                OutValue.Append("<DepartmentName>" + dr["DEPT_NAME"].ToString() + "</DepartmentName>");
                            }                            
                            OutValue.Append("<DepartmentDesc>" + dr["DEPT_DESCRIPTION"].ToString() + "</DepartmentDesc>");
                            OutValue.Append("<DepartmentClassId>" + dr["DEPT_CLASS_ID"].ToString() + "</DepartmentClassId>");
                            OutValue.Append("<DepartmentClassName>" + dr["DEPT_CLASS_NAME"].ToString() + "</DepartmentClassName>");
                            OutValue.Append("<ParentDeptId>" + dr["PARENT_DEPT_ID"].ToString() + "</ParentDeptId>");
                            OutValue.Append("<ParentName>" + dr["PARENT_NAME"].ToString() + "</ParentName>");
                            OutValue.Append("</Department>");
                        }
                        OutValue.Append("</Departments>");
                    }
                    else
                    {
                        OutValue.Append("<CycleNum>0</CycleNum>");
                        OutValue.Append("<Departments>");
                        OutValue.Append("</Departments>");
                    }
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<Departments>");
                    OutValue.Append("</Departments>");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including malformed request XML or a missing required node, ends
                // here with ResultCode 1111 and the exception text as ResultMsg.
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<Departments>");
                OutValue.Append("</Departments>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

        /// <summary>
        /// 查询排班
        /// </summary>
        /// <param name="InValue">入参格式：
        /// 由于无结构变化，此处在原测试程序基础上做优化处理
        /// </param>
        /// <returns>统一输出格式</returns>
        public string querySchedules(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(InValue);
                // All six filter nodes are required; any one missing makes InnerText throw and the
                // whole call answers 1111.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string StartDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string EndDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string DepartmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string SessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string DoctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;

                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl=new DepartmentBL(hisDataObj);
                string IsOpenNewMZJH = Common.Config.ConfigContent.GetConfigValue("IsOpenNewMZJH");
                // An empty setting is normalised to "0", and the flag is passed as text into the
                // schedule query.
                IsOpenNewMZJH = IsOpenNewMZJH != "" ? IsOpenNewMZJH : "0";//是否启用新号源模式
                 // Every request value is passed on as text; DepartmentCode, SessionCode and
                 // DoctorCode may be empty, but their nodes must exist.
                 DataSet ds = dBl.GetDocsNotInvalid(HospitalMark, StartDate, EndDate, DepartmentCode, SessionCode, DoctorCode, IsOpenNewMZJH);
                // Same split as queryDeptInfos: no DataSet or no tables gives 1111, an empty first
                // table gives 0000 with an empty Schedules list.
                if (ds != null && ds.Tables.Count > 0)
                {
                    OutValue.Append("<ResultCode>0000</ResultCode>");
                    OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        OutValue.Append("<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        OutValue.Append("<Schedules>");
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            OutValue.Append("<Schedule>");
                            // WORK_DATE is parsed with DateTime.Parse under the current culture
                            // and rewritten as yyyy-MM-dd; a value that does not parse throws and
                            // sends the call to the catch branch.
                            OutValue.Append("<ServiceDate>" + DateTime.Parse(dr["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "</ServiceDate>");
                            OutValue.Append("<SessionCode>" + dr["TIMEPERIOD"].ToString() + "</SessionCode>");
                            OutValue.Append("<SessionCodeName>" + dr["TIMEPERIOD_NAME"].ToString() + "</SessionCodeName>");
                            OutValue.Append("<DepartmentId>" + dr["DEPT_ID"].ToString() + "</DepartmentId>");
                            OutValue.Append("<DepartmentCode>" + dr["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            OutValue.Append("<DepartmentName>" + dr["DEPT_NAME"].ToString() + "</DepartmentName>");
                            OutValue.Append("<DoctorId>" + dr["USER_SYS_ID"].ToString() + "</DoctorId>");
                            OutValue.Append("<DoctorCode>" + dr["USER_CODE"].ToString() + "</DoctorCode>");
                            OutValue.Append("<DoctorName>" + dr["UESR_NAME"].ToString() + "</DoctorName>");
                            OutValue.Append("<DoctorTitle>" + dr["POST_TITLE_NAME"].ToString() + "</DoctorTitle>");
                            OutValue.Append("<DoctorSpec>" + dr["USER_SPECIALTY"].ToString() + "</DoctorSpec>");
                            // The column object is concatenated directly; string concatenation
                            // calls ToString on it, so a DBNull gives an empty element just as an
                            // explicit ToString would.
                            OutValue.Append("<QueueType>" + dr["REGISTER_CLASS_ID"] + "</QueueType>");//排队类型
                            OutValue.Append("<QueueTypeName>" + dr["REGISTER_CLASS_Name"] + "</QueueTypeName>");//排队类型
                            OutValue.Append("<AllNum>" + dr["APPOINTMENT_LIMITS"].ToString() + "</AllNum>");
                            OutValue.Append("<AvailableNum>" + dr["REGISTER_LEFT"].ToString() + "</AvailableNum>");
                            // In the IsOnlineTriageLimit element that follows, Convert.ToBoolean
                            // needs a value the column can convert; a DBNull there throws
                            // InvalidCastException and the call answers 1111.
                            OutValue.Append("<DoctorDesc>" + dr["DOC_DESCRIPTION"].ToString() + "</DoctorDesc>");
                            //返回是否开启线上分诊限制及截止时间
                            OutValue.Append("<IsOnlineTriageLimit>" + (Convert.ToBoolean(dr["FLAG_ONLINE_TRIAGE_LIMIT"]) ? "1" : "0") + "</IsOnlineTriageLimit>");
                            OutValue.Append("<OnlineTriageEndTime>" + dr["ONLINE_TRIAGE_END_TIME"].ToString() + "</OnlineTriageEndTime>");
                            OutValue.Append("<Fee>" + dr["PRICE_SECOND"] + "</Fee>");
                            OutValue.Append("<ScheduleId>" + dr["WATCH_SCHEDULE_ID"].ToString() + "</ScheduleId>");
                            OutValue.Append("<CycleStartTime>" + dr["CYCLE_START"].ToString() + "</CycleStartTime>");
                            OutValue.Append("<CycleEndTime>" + dr["CYCLE_END"].ToString() + "</CycleEndTime>");
                            OutValue.Append("<CycleId>" + dr["CYCLE_ID"].ToString() + "</CycleId>");
                            OutValue.Append("<CycleName>" + dr["CYCLE_NAME"].ToString() + "</CycleName>");
                            OutValue.Append("<RoomId>" + dr["ROOM_ID"].ToString() + "</RoomId>");
                            OutValue.Append("<RoomName>" + dr["ROOM_NAME"].ToString() + "</RoomName>");
                            OutValue.Append("</Schedule>");
                        }
                        OutValue.Append("</Schedules>");
                    }
                    else
                    {
                        OutValue.Append("<CycleNum>0</CycleNum>");
                        OutValue.Append("<Schedules>");
                        OutValue.Append("</Schedules>");
                    }
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<Schedules>");
                    OutValue.Append("</Schedules>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<Schedules>");
                OutValue.Append("</Schedules>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }
        /// <summary>
        /// 查询预约时点接口
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string queryAppointTimes(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string ServiceDate = xmlDoc.SelectSingleNode("//Request//ServiceDate").InnerText;
                string DepartmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string SessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string DoctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;
                //挂号周期ID
                string CycleId = string.Empty;
                // CycleId is optional; a missing or empty node leaves it empty, and that emptiness
                // later decides between the per-cycle and the per-session query.
                if (xmlDoc.SelectSingleNode("//Request//CycleId") != null && xmlDoc.SelectSingleNode("//Request//CycleId").InnerText != "")
                {
                    CycleId = xmlDoc.SelectSingleNode("//Request//CycleId").InnerText;
                }
                // When the Source node is absent the value "1" is kept; a present but empty node
                // replaces it with an empty string.
                string Source = "1";//默认为1. 挂号平台
                //时点类型
                string TimeDianType = "0";
                
                
                //兼容原有的情况
                if (xmlDoc.SelectSingleNode("//Request//Source") != null)
                {
                    Source = xmlDoc.SelectSingleNode("//Request//Source").InnerText;
                }
                try
                {
                    // This test in effect only checks that the node exists: when it is missing,
                    // calling ToString on null throws, the empty catch swallows it and
                    // TimeDianType stays "0"; when present, the node's ToString is never empty, so
                    // its InnerText, even an empty one, is taken.
                    if (!string.IsNullOrEmpty(xmlDoc.SelectSingleNode("//Request//TimeDianType").ToString()))
                    {
                        TimeDianType = xmlDoc.SelectSingleNode("//Request//TimeDianType").InnerText;
                    }
                }
                catch (Exception e)
                {
                }
                
                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl = new DepartmentBL(hisDataObj);
                string IsCanAppointToday = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "IsCanAppointToday");
                // An empty setting means "0", which keeps same-day booking off: no hour limit is
                // read and no time-of-day filter is applied below.
                IsCanAppointToday = IsCanAppointToday == "" ? "0" : IsCanAppointToday;
                string OnlyDeptTimesDeptIdList = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "OnlyDeptTimesDeptIdList"); //指定科室只允许预约时点号源的挂号来源
                //是否按照号源数限制挂号数量 0 按照挂号科室限制 1 按照开诊设置中的限制数量限制
                var setAppoLimitsByType = Common.ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "SetAppointmentLimitsByType");

                // GetAllTimes returns the clinic periods; its first table must hold CYCLE_ID,
                // CYCLE_END and FLAG_INVALID for the filters below. setAppoLimitsByType is
                // compared only with "2" in this method, which turns on the same-day time filter
                // and the triage number output.
                ZYARSBLL.COMM.FaceOutWatchSchedule faceOutBll = new ZYARSBLL.COMM.FaceOutWatchSchedule(hisDataObj);
                DataSet allTimesDs = faceOutBll.GetAllTimes();
                DataTable allTimesDt = allTimesDs.Tables[0]; //时段
                // 1 is the fallback period id used when no period matches the session and no
                // CycleId was sent.
                decimal cycleIdValue = 1;
                //如果上午挂号，将时段为上午的全部选中，如果是下午挂号将时段为下午的全部选中
                List<decimal> allTimesList = null;
                // Periods are split by comparing CYCLE_END as text: "11:30:00.0000000" sorts
                // before "12:00:00.0000000" and is taken for AM, "17:00:00.0000000" sorts after
                // and is taken otherwise. Any SessionCode other than "AM" takes the afternoon
                // branch, a period ending exactly at 12:00:00.0000000 falls in neither list, and
                // only rows whose FLAG_INVALID text is 否 are kept.
                if (SessionCode == "AM")//上午
                {
                    allTimesList = (from q in allTimesDt.AsEnumerable()
                                    where q["CYCLE_END"].ToString().CompareTo("12:00:00.0000000") < 0
                                     && q["FLAG_INVALID"].ToString() == "否"
                                    select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                }
                else
                {
                    allTimesList = (from q in allTimesDt.AsEnumerable()
                                    where q["CYCLE_END"].ToString().CompareTo("12:00:00.0000000") > 0
                                    && q["FLAG_INVALID"].ToString() == "否"
                                    select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                }
                if (allTimesList.Count > 0)
                {
                    // The first matching row in table order is used; the list is not sorted.
                    cycleIdValue = allTimesList[0];
                }
                // A CycleId sent by the caller overrides the derived period, except "0", which
                // keeps the derived one; a CycleId of "0" is still non-empty and so still selects
                // GetAppointTimesForCycleId below.
                if (CycleId != "" && CycleId != "0")
                {
                    cycleIdValue = Convert.ToDecimal(CycleId);
                }
                //根据排班信息查询出包含该医生的时点id
                string thisDocTimeDianId = faceOutBll.GetThisDocTimeDianId(DoctorCode,DepartmentCode,cycleIdValue,ServiceDate);

                //将时点id 逗号分隔处理
                StringBuilder sb=new StringBuilder();
                // Quotes each id for the query text: "3,7" becomes "'3','7',", and removing the
                // last character leaves "'3','7'". An empty id string still splits into one empty
                // element, giving "''", so the builder is never empty when its last character is
                // removed.
                string[] ads = thisDocTimeDianId.Split(',');
                foreach (string s1 in ads)
                {
                    sb.Append("'" + s1+"',");
                }
                string timeDianIdStr = sb.Remove(sb.Length - 1, 1).ToString();

                string appointTodayHourLimit = "0";
                // The hour limit is looked up only when same-day booking is on; otherwise "0" is
                // passed to the query, and an empty setting also becomes "0".
                if (IsCanAppointToday == "1")
                {
                    appointTodayHourLimit = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "AppointTodayHourLimit");
                    appointTodayHourLimit = appointTodayHourLimit == "" ? "0" : appointTodayHourLimit;//当日挂号限制小时数
                }
                // With a CycleId the query is keyed by that cycle, otherwise by SessionCode; both
                // receive the same source, limit type, quoted time point ids, department list and
                // time point type.
                DataSet ds;
                //如果传了诊次，按照诊次查询时点   默认按照时段查询时点
                if (CycleId != "")
                {
                    ds = dBl.GetAppointTimesForCycleId(HospitalMark, ServiceDate, DepartmentCode, CycleId, DoctorCode, appointTodayHourLimit, Source, setAppoLimitsByType, timeDianIdStr, OnlyDeptTimesDeptIdList, TimeDianType);
                }
                else
                {
                    ds = dBl.GetAppointTimes(HospitalMark, ServiceDate, DepartmentCode, SessionCode, DoctorCode, appointTodayHourLimit, Source, setAppoLimitsByType, timeDianIdStr, OnlyDeptTimesDeptIdList, TimeDianType);
                }
                // The time point query has to return a second table with at least one row; its
                // MAX_DIAN becomes ReservedNum, and if that table or row is missing this line
                // throws and the call answers 1111.
                int maxDian = Convert.ToInt32(ds.Tables[1].Rows[0]["MAX_DIAN"]);//当天最大号源数
                if (ds != null && ds.Tables.Count > 0)
                {
                    //排除那些已过当日当时的时点
                    DateTime curDateTime = hisDataObj.DateTimeNow;
                    // "1=1" is a DataTable.Select expression that keeps every row; the time
                    // condition below is appended to it with AND.
                    string whereCdt = " 1=1 ";
                    DateTime selectDate = default(DateTime);
                    try
                    {
                        selectDate = Convert.ToDateTime(ServiceDate);
                    }
                    catch (Exception)
                    {
                        // An unparseable ServiceDate becomes yesterday, which never equals today's
                        // date, so the same-day filter is skipped instead of the call failing.
                        selectDate = curDateTime.AddDays(-1);
                    }
                    // The filter applies only when all three hold: same-day booking enabled,
                    // ServiceDate equal to today's date from hisDataObj.DateTimeNow, and
                    // setAppoLimitsByType "2"; it then keeps only rows whose GET_TIME_DIAN is not
                    // earlier than GET_TIME.
                    if (IsCanAppointToday == "1" && curDateTime.ToString("yyyy-MM-dd") == selectDate.ToString("yyyy-MM-dd")
                     && setAppoLimitsByType == "2")//当天预约  按照号源限制
                    {
                        whereCdt += " AND GET_TIME_DIAN >=GET_TIME ";
                    }
                    DataRow[] drcheck = ds.Tables[0].Select(whereCdt);
                    // The department id is needed to test membership in OnlyDeptTimesDeptIdList;
                    // if the code yields no row, it stays empty.
                    DataSet depDs = dBl.GetAllDeptByDeptCode(DepartmentCode);
                    string depId = "";
                    if (depDs != null && depDs.Tables[0].Rows.Count > 0)
                    {
                        depId = depDs.Tables[0].Rows[0]["DEPT_ID"].ToString();
                    }
                    //指定科室不根据时点区分来源
                    bool isIgnoreTimeDian = false;
                    if (OnlyDeptTimesDeptIdList != "")//如果为空需要判断时点
                    {
                        // Membership is an exact string match per comma-separated entry: with the
                        // list "12,15" a department id of "15" matches, but "12, 15" yields " 15"
                        // and does not match.
                        string[] aDepId = OnlyDeptTimesDeptIdList.Split(',');
                        foreach (string s1 in aDepId)
                        {
                            //指定科室如果不需要区分来源预约 预约不根据时点进行区分
                            if (depId == s1)
                            {
                                isIgnoreTimeDian = true;
                                break;
                            }
                        }
                    }
                    if (drcheck != null && drcheck.Length > 0)
                    {
                        StringBuilder TimeInfos = new StringBuilder();
                        var webTimeCount = 0;
                        foreach (DataRow dr in drcheck)
                        {
                            // For departments in that list every row is emitted; otherwise a row
                            // with a non-empty TIME_DIAN_ID_STR is emitted only if its AUTO_ID
                            // appears in that list, and rows with an empty TIME_DIAN_ID_STR are
                            // always emitted.
                            if (!isIgnoreTimeDian)//如果是指定科室 不区分来源挂号
                            {
                                if (dr["TIME_DIAN_ID_STR"].ToString() != "")//设置了限号来源时按照时点设置分配
                                {
                                    //查询出此时点拥有的限号来源
                                    string tdStr = "," + dr["TIME_DIAN_ID_STR"].ToString() + ",";
                                    // Wrapping both sides in commas makes the search match whole
                                    // entries: with TIME_DIAN_ID_STR "3,14" and AUTO_ID "4",
                                    // ",3,14," does not contain ",4,", whereas a bare search for
                                    // "4" would have matched inside "14".
                                    string autoId = "," + dr["AUTO_ID"].ToString() + ",";
                                    if (tdStr.IndexOf(autoId) < 0)
                                    {
                                        //不满足预约来源条件 继续下一个循环
                                        continue;
                                    }
                                }
                            }
                            // Counts only emitted rows, so CycleNum can be smaller than the number
                            // of rows that passed the time filter.
                            webTimeCount++;
                            TimeInfos.Append("<TimeInfo>");
                            // SourceID joins DoctorCode, the work date as yyyy-MM-dd and AUTO_ID
                            // with underscores, the same three-part form bookOrder documents for
                            // its SourceID input.
                            TimeInfos.Append("<SourceID>" + DoctorCode + "_" + DateTime.Parse(dr["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "_" + dr["AUTO_ID"].ToString() + "</SourceID>");
                            TimeInfos.Append("<ServiceDate>" + DateTime.Parse(dr["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "</ServiceDate>");
                            TimeInfos.Append("<DepartmentCode >"+DepartmentCode+"</DepartmentCode>");
                            TimeInfos.Append("<DoctorCode>" + DoctorCode + "</DoctorCode>");
                            // StartTime is the TIME_DIAN value reduced to HH:mm:ss; EndTime is
                            // always sent empty.
                            TimeInfos.Append("<StartTime>" + DateTime.Parse(dr["TIME_DIAN"].ToString()).ToString("HH:mm:ss") + "</StartTime>");//返回时点而不是接诊时间
                            TimeInfos.Append("<EndTime></EndTime>");
                            //按照号源限制时返回分诊序号
                            if (setAppoLimitsByType == "2")
                            {
                                // TRIAGE_SHOW_NO is sent only in the "2" mode; in every other mode
                                // the element is present but empty.
                                TimeInfos.Append("<TriageShowNo>" + dr["TRIAGE_SHOW_NO"].ToString() + "</TriageShowNo>");
                            }
                            else
                            {
                                TimeInfos.Append("<TriageShowNo></TriageShowNo>");
                            }
                            
                            // Num holds the same three parts as SourceID run together without
                            // separators, with the date as yyyyMMdd.
                            TimeInfos.Append("<Num>" + DoctorCode + DateTime.Parse(dr["WORK_DATE"].ToString()).ToString("yyyyMMdd") + dr["AUTO_ID"].ToString() + "</Num>");
                            TimeInfos.Append("</TimeInfo>");
                        }
                        OutValue.Append("<ResultCode>0000</ResultCode>");
                        OutValue.Append("<ResultMsg>成功</ResultMsg>");
                        OutValue.Append("<CycleNum>" + webTimeCount + "</CycleNum>");
                        OutValue.Append("<ReservedNum>" + maxDian + "</ReservedNum>");
                        OutValue.Append("<TimeInfos>");
                        OutValue.Append(TimeInfos);
                        OutValue.Append("</TimeInfos>");
                    }
                    else
                    {
                        // An empty result after filtering is still a success with CycleNum 0;
                        // unlike the non-empty branch it carries no ReservedNum element.
                        OutValue.Append("<ResultCode>0000</ResultCode>");
                        OutValue.Append("<ResultMsg>成功</ResultMsg>");
                        OutValue.Append("<CycleNum>0</CycleNum>");
                        OutValue.Append("<TimeInfos>");
                        OutValue.Append("</TimeInfos>");
                    }
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<TimeInfos>");
                    OutValue.Append("</TimeInfos>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<TimeInfos>");
                OutValue.Append("</TimeInfos>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

        /// <summary>
        /// 预约
        /// </summary>
        /// <param name="InValue">入参格式：
        ///<Request>
        ///    <HospitalMark>医院标识</HospitalMark>
        ///    <SourceID>医生编号_出诊日期_时点表自增ID</SourceID>
        ///    <ServiceDate>出诊日期</ServiceDate>
        ///    <DepartmentCode>科室编号</DepartmentCode>
        ///    <DoctorCode>医生编号</DoctorCode>
        ///    <StartTime>开始时间</StartTime>
        ///    <EndTime>结束时间</EndTime>
        ///    <PatientName>病人姓名</PatientName>
        ///    <Sex>性别</Sex>
        ///    <Phone>联系电话</Phone>
        ///    <CardNo>就诊卡号</CardNo>
        ///    <CardCode>就诊卡类型</CardCode>
        ///    <RecordId>病历号</RecordId>
        ///    <AppointmentSource>预约来源</AppointmentSource>
        ///    <IsSendMobileSMS>是否发送短信通知</IsSendMobileSMS>           
        ///</Request>  
        /// ServiceDate和SourceID必传
        /// </param>
        /// <returns></returns>
        public string bookOrder(string InValue)
        {
            // ret receives the insert result as "flag|order code"; it stays empty when no time
            // point is found or the slot check fails, and an empty ret produces the
            // no-available-slot reply.
            string ret = "";
            string IsSendMobileMsg = "0";//是否发送短息
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // These optional inputs are declared outside the try block and keep their empty
            // defaults when their nodes are absent.
            string AppointSource = string.Empty;
            string RecordId = string.Empty;
            string nCoV2019 = string.Empty;
            try
            {
                xmlDoc.LoadXml(InValue);
                // HospitalMark through CardNo are required; any of these nodes missing throws and
                // the catch answers 1111.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string SourceID = xmlDoc.SelectSingleNode("//Request//SourceID").InnerText;
                string ServiceDate = xmlDoc.SelectSingleNode("//Request//ServiceDate").InnerText;
                string DepartmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string DoctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;
                string StartTime = xmlDoc.SelectSingleNode("//Request//StartTime").InnerText;
                string EndTime = xmlDoc.SelectSingleNode("//Request//EndTime").InnerText;
                string PatientName = xmlDoc.SelectSingleNode("//Request//PatientName").InnerText;
                string Phone = xmlDoc.SelectSingleNode("//Request//Phone").InnerText;
                string CardNo = xmlDoc.SelectSingleNode("//Request//CardNo").InnerText;

                if (xmlDoc.SelectSingleNode("//Request//RecordId") != null && xmlDoc.SelectSingleNode("//Request//RecordId").InnerText != "")
                {
                    RecordId = xmlDoc.SelectSingleNode("//Request//RecordId").InnerText;
                }
                //是否发送手机短信
                try
                {
                    // A missing IsSendMobileSMS node throws inside this try and is ignored, so the
                    // flag keeps "0"; AppointmentSource and nCoV2019 below are read the same way
                    // with empty defaults.
                    IsSendMobileMsg = xmlDoc.SelectSingleNode("//Request//IsSendMobileSMS").InnerText;
                }
                catch (Exception e)
                {
                }
                try
                {
                    AppointSource = xmlDoc.SelectSingleNode("//Request//AppointmentSource").InnerText;
                }
                catch (Exception e)
                {
                }
                try
                {
                    if (xmlDoc.SelectSingleNode("//Request//nCoV2019") != null && xmlDoc.SelectSingleNode("//Request//nCoV2019").InnerText != "")
                    {
                        nCoV2019 = xmlDoc.SelectSingleNode("//Request//nCoV2019").InnerText;
                    }
                }
                catch (Exception e)
                {
                }
                // When Sex is absent "1" is used; a present but empty node gives an empty value.
                string Sex = "1";
                //性别
                if (xmlDoc.SelectSingleNode("//Request//Sex") != null)
                {
                    Sex = xmlDoc.SelectSingleNode("//Request//Sex").InnerText;
                }

                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl = new DepartmentBL(hisDataObj);
                string CardCode = "";
                if (xmlDoc.SelectSingleNode("//Request//CardCode") != null)
                {
                    CardCode = xmlDoc.SelectSingleNode("//Request//CardCode").InnerText;
                }
               
                // The lookup returns the department id and name joined by a comma; a result
                // without a comma makes the index 1 access throw, and a name that itself contains
                // a comma is cut at that comma.
                string deptIdAndDeptName = dBl.GetDeptNameByCode(DepartmentCode);
                string deptId = deptIdAndDeptName.Split(',')[0];
                string deptName = deptIdAndDeptName.Split(',')[1];

                // The doctor lookup uses the same "id,name" form and is scoped to the department
                // id just found.
                string docIdAndDocName = dBl.GetDocIdByDocCode(DoctorCode, deptId);
                string docId = docIdAndDocName.Split(',')[0];
                string docName = docIdAndDocName.Split(',')[1];

                AppointmentBL appointBll = new AppointmentBL(hisDataObj);
                // An empty time point id skips the whole booking block, leaving ret empty and
                // producing the no-available-slot reply.
                string timeDianId = appointBll.GetTimeDianIdByDeptId(docId, deptId, StartTime, EndTime,ServiceDate);
                string showNo = "";//医院分诊序号
                string rangeTime2 = "";//时点
                if (timeDianId != "")
                {
                    AppointmentDeptInfoBll bll = new AppointmentDeptInfoBll(hisDataObj);
                    // TIME_DIAN and ORDER_NO of the first row become the time point and the
                    // displayed sequence number; with no rows both stay empty.
                    DataSet ds = bll.SelectTimeInfo(timeDianId);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                        {
                            rangeTime2 = ds.Tables[0].Rows[0]["TIME_DIAN"].ToString();
                            showNo = ds.Tables[0].Rows[0]["ORDER_NO"].ToString();
                        }
                    }
                    RegisterInfo model = new RegisterInfo();
                    model.IdCard = CardNo;
                    model.DocId = docId;
                    model.RegisterTime = "51";//原有的 是用来随便标识
                    model.AppointTime = hisDataObj.DateTimeNow;
                    model.AppointorMobile = Phone;
                    model.TimeDian = rangeTime2;//此处传核心里面查询的时点
                    model.TimeDianId = timeDianId;
                    // Combines the service date with the time point; if rangeTime2 is empty the
                    // result is midnight of ServiceDate, and an unparseable date throws.
                    model.RegisterTime2 = Convert.ToDateTime(ServiceDate + " " + rangeTime2);//此处也传就诊日期
                    model.RelationShip = "0";
                    model.AppointTypeId = 0;
                    model.RegisterMobile = Phone;
                    model.RegisterUnit = "";
                    model.RegisterPro = "";
                    model.RegisterBirth = "";
                    // AppointmentSource must be numeric when given, because Int32.Parse throws
                    // otherwise and the call answers 1111.
                    if (!string.IsNullOrEmpty(AppointSource) && AppointSource != null)
                    {
                        model.AppointmentSource = Int32.Parse(AppointSource);
                    }
                    else
                    {
                        //预约来源为空时默认为30
                        model.AppointmentSource = 30;
                    }
                    //性别信息
                    model.RegisterSex = Sex;
                    model.RecordId = RecordId;//病历号

                    if (!string.IsNullOrEmpty(nCoV2019))
                    {
                        model.nCoV2019 = nCoV2019;
                    }
                    else
                    {
                        model.nCoV2019 = "1";//新版系统中的该属性只显示是与否
                    }

                    //就诊卡验证(卡种+卡号)
                    if (!string.IsNullOrEmpty(CardCode))
                    {
                        // With a card type, exactly one matching card row is required: its
                        // OUT_PAT_ID becomes the patient id, while zero or several rows end the
                        // call early with different messages.
                        PatAppointmentInfoBll patBll = new PatAppointmentInfoBll(hisDataObj);
                        DataSet patInfo = patBll.getInfoByCardId(CardCode);
                        if (patInfo.Tables[0].Rows.Count == 1)//只有存在唯一有效就诊卡信息才允许获取档案号
                        {
                            model.OutPatId = patInfo.Tables[0].Rows[0]["OUT_PAT_ID"].ToString();
                        }
                        else
                        {
                            if (patInfo.Tables[0].Rows.Count == 0)
                            {
                                // The early replies close Response themselves, since they return
                                // before the closing tag appended at the end of the method; unlike
                                // the other failure replies they carry no ShowNo element.
                                OutValue.Append("<ResultCode>1111</ResultCode>");
                                OutValue.Append("<ResultMsg>没找到有效的就诊卡信息</ResultMsg>");
                                OutValue.Append("<OrderCode></OrderCode>");
                                OutValue.Append("<ServiceDate></ServiceDate>");
                                OutValue.Append("<RangeTime></RangeTime>");
                                OutValue.Append("<Fee></Fee>");
                                OutValue.Append("<Num></Num>");
                                OutValue.Append("<PatientName></PatientName>");
                                OutValue.Append("<CardNo></CardNo>");
                                OutValue.Append("<DepartmentName></DepartmentName>");
                                OutValue.Append("<DoctorName></DoctorName>");
                                OutValue.Append("</Response>");
                                return OutValue.ToString();
                            }
                            else
                            {
                                OutValue.Append("<ResultCode>1111</ResultCode>");
                                OutValue.Append("<ResultMsg>存在同卡号的就诊卡</ResultMsg>");
                                OutValue.Append("<OrderCode></OrderCode>");
                                OutValue.Append("<ServiceDate></ServiceDate>");
                                OutValue.Append("<RangeTime></RangeTime>");
                                OutValue.Append("<Fee></Fee>");
                                OutValue.Append("<Num></Num>");
                                OutValue.Append("<PatientName></PatientName>");
                                OutValue.Append("<CardNo></CardNo>");
                                OutValue.Append("<DepartmentName></DepartmentName>");
                                OutValue.Append("<DoctorName></DoctorName>");
                                OutValue.Append("</Response>");
                                return OutValue.ToString();
                            }
                        }
                        
                    }
                    else
                    {
                        // Without a card type the patient id is "-1", and the card-less insert
                        // path is taken further down.
                        model.OutPatId = "-1";
                    }
                    int isH = -1;//是否医生特级
                    model.RegisterName = PatientName;

                    // Rejects slots already past: with the current time 10:05 and a slot of 10:00
                    // on the same day, AppointTime is later than RegisterTime2 and the reply is
                    // 1111.
                    if (model.AppointTime > model.RegisterTime2)//预约时间大于排班的预约时间
                    {
                        OutValue.Append("<ResultCode>1111</ResultCode>");
                        OutValue.Append("<ResultMsg>已过预约时间点，不可进行过点预约</ResultMsg>");
                        OutValue.Append("<OrderCode></OrderCode>");
                        OutValue.Append("<ServiceDate></ServiceDate>");
                        OutValue.Append("<RangeTime></RangeTime>");
                        OutValue.Append("<Fee></Fee>");
                        OutValue.Append("<Num></Num>");
                        OutValue.Append("<PatientName></PatientName>");
                        OutValue.Append("<CardNo></CardNo>");
                        OutValue.Append("<DepartmentName></DepartmentName>");
                        OutValue.Append("<DoctorName></DoctorName>");
                        OutValue.Append("<ShowNo></ShowNo>");
                        OutValue.Append("</Response>");
                        return OutValue.ToString();
                    }

                    // The doctor's system account must exist and not be invalid; both thrown
                    // exceptions become a 1111 reply carrying their message.
                    SystemUser sysUser = GetSysUser(docId);
                    if (sysUser == null)
                    {
                        throw new Exception("获取工作人员系统账号信息模型失败！");
                    }
                    else
                    {
                        if (sysUser.IsInvalid)
                        {
                            throw new Exception("工作人员系统账号信息已经作废！");
                        }
                    }

                    // The context is switched to the doctor's hospital, department and user before
                    // the next business objects are built, so the duplicate check, slot check and
                    // insert all run under that context rather than the hospital resolved from
                    // HospitalMark.
                    hisDataObj.HospitalId = sysUser.HospitalId;
                    hisDataObj.DeptId = sysUser.DeptId;
                    hisDataObj.UserSysId = docId;
                    PatAppointmentInfoBll patAppointBll = new PatAppointmentInfoBll(hisDataObj);
                    ZYARSBLL.ARS.FPatInfo fPInfo = new ZYARSBLL.ARS.FPatInfo(hisDataObj);
                    //防止同一病历号重复预约
                    if (!string.IsNullOrEmpty(RecordId))
                    {
                        // When the lookup for this record number and card type returns a non-empty
                        // id, the reply is success with that id and no insert is made; this reply
                        // has no RangeTime2.
                        string registerIdOfInterface = patAppointBll.GetRegisterByRecordId(RecordId, CardCode);
                        if (!string.IsNullOrEmpty(registerIdOfInterface))//如果返回的不为空 则返回接口已经存在号源
                        {
                            OutValue.Append("<ResultCode>0000</ResultCode>");
                            OutValue.Append("<ResultMsg>成功</ResultMsg>");
                            OutValue.Append("<OrderCode>" + registerIdOfInterface +"</OrderCode>");
                            OutValue.Append("<ServiceDate>" + ServiceDate + "</ServiceDate>");
                            OutValue.Append("<RangeTime>" + StartTime + "-" + EndTime + "</RangeTime>");
                            OutValue.Append("<Fee>0</Fee>");
                            OutValue.Append("<Num>诊号</Num>");
                            OutValue.Append("<PatientName>" + System.Security.SecurityElement.Escape(PatientName) + "</PatientName>");
                            OutValue.Append("<CardNo>" + System.Security.SecurityElement.Escape(CardNo) + "</CardNo>");
                            OutValue.Append("<DepartmentName>" + deptName + "</DepartmentName>");
                            OutValue.Append("<DoctorName>" + docName + "</DoctorName>");
                            OutValue.Append("<ShowNo>" + showNo + "</ShowNo>");
                            OutValue.Append("</Response>");
                            return OutValue.ToString();
                        }

                    }


                    // rangeTime2.Substring(0, 5) takes the HH:mm part and needs at least five
                    // characters; a shorter time point throws and the call answers 1111. A false
                    // result leaves ret empty.
                    var isTrue = patAppointBll.CheckTodayIsTrue("", model.DocId, model.RegisterTime2.ToString(),
                    model.TimeDianId, CardCode, model.IdCard, model.RegisterMobile, 5,
                    sysUser.DeptId, rangeTime2.Substring(0, 5), isH);//判断该时段的真实性 true真实，false不真实
                    if (!isTrue)//时段不真实则不预约
                    {
                        ret = "";
                    }
                    else if (CardCode == "")//判断是否就诊卡为空
                    {
                        // An empty card type uses the card-less insert; otherwise the card type is
                        // set on the model and the card-based insert is used, both with the SMS
                        // flag and the doctor's department.
                        ret = fPInfo.InsertPatInfoForUnHasCard(model, IsSendMobileMsg, sysUser.DeptId);
                    }
                    else//不为空则直接根据相应的就诊卡号+类型进行挂号
                    {
                        model.RegisterCardId = CardCode;
                        ret = fPInfo.InsertPatInfoForHasCard(model, IsSendMobileMsg, sysUser.DeptId);
                    }
                }
                if (ret == "")
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>该时间段内无可用号源</ResultMsg>");
                    OutValue.Append("<OrderCode></OrderCode>");
                    OutValue.Append("<ServiceDate></ServiceDate>");
                    OutValue.Append("<RangeTime></RangeTime>");
                    OutValue.Append("<Fee></Fee>");
                    OutValue.Append("<Num></Num>");
                    OutValue.Append("<PatientName></PatientName>");
                    OutValue.Append("<CardNo></CardNo>");
                    OutValue.Append("<DepartmentName></DepartmentName>");
                    OutValue.Append("<DoctorName></DoctorName>");
                    OutValue.Append("<ShowNo></ShowNo>");
                }
                else
                {
                   
                    // The insert result is split on '|': a first part of "1" is success and the
                    // second part becomes OrderCode, so "1|A100" gives OrderCode A100; any other
                    // first part gives the failure reply.
                    if (ret.Split('|')[0] == "1")
                    {
                        OutValue.Append("<ResultCode>0000</ResultCode>");
                        OutValue.Append("<ResultMsg>成功</ResultMsg>");
                        OutValue.Append("<OrderCode>" + ret.Split('|')[1] + "</OrderCode>");
                        OutValue.Append("<ServiceDate>" + ServiceDate + "</ServiceDate>");
                        OutValue.Append("<RangeTime>" + StartTime + "-" + EndTime + "</RangeTime>");
                        OutValue.Append("<RangeTime2>" + rangeTime2 + "</RangeTime2>");
                        
                        OutValue.Append("<Fee>0</Fee>");
                        OutValue.Append("<Num>诊号</Num>");
                        // SecurityElement.Escape turns <, >, &, quotes and apostrophes into
                        // entities, so these two caller-supplied values keep markup characters as
                        // text in the reply.
                        OutValue.Append("<PatientName>" + System.Security.SecurityElement.Escape(PatientName) + "</PatientName>");
                        OutValue.Append("<CardNo>" + System.Security.SecurityElement.Escape(CardNo) + "</CardNo>");
                        OutValue.Append("<DepartmentName>" + deptName + "</DepartmentName>");
                        OutValue.Append("<DoctorName>" + docName + "</DoctorName>");
                        OutValue.Append("<ShowNo>" + showNo + "</ShowNo>");
                    }
                    else
                    {
                        OutValue.Append("<ResultCode>1111</ResultCode>");
                        OutValue.Append("<ResultMsg>失败</ResultMsg>");
                        OutValue.Append("<OrderCode></OrderCode>");
                        OutValue.Append("<ServiceDate></ServiceDate>");
                        OutValue.Append("<RangeTime></RangeTime>");
                        OutValue.Append("<Fee></Fee>");
                        OutValue.Append("<Num></Num>");
                        OutValue.Append("<PatientName></PatientName>");
                        OutValue.Append("<CardNo></CardNo>");
                        OutValue.Append("<DepartmentName></DepartmentName>");
                        OutValue.Append("<DoctorName></DoctorName>");
                        OutValue.Append("<ShowNo></ShowNo>");
                    } 
                  
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>"+ex.Message+"</ResultMsg>");
                OutValue.Append("<OrderCode></OrderCode>");
                OutValue.Append("<ServiceDate></ServiceDate>");
                OutValue.Append("<RangeTime></RangeTime>");
                OutValue.Append("<Fee></Fee>");
                OutValue.Append("<Num></Num>");
                OutValue.Append("<PatientName></PatientName>");
                OutValue.Append("<CardNo></CardNo>");
                OutValue.Append("<DepartmentName></DepartmentName>");
                OutValue.Append("<DoctorName></DoctorName>");
                OutValue.Append("<ShowNo></ShowNo>");
          
            }
            OutValue.Append("</Response>");
            return OutValue.ToString();

        }
  
        /// <summary>
        /// 退约功能接口
        /// </summary>
        /// <param name="InValue">入参格式:
        /// <\Request>
        ///  <\HospitalMark>医院编号<\HospitalMark>
        ///  <\OrderCode>预约号<\OrderCode>
        /// <\Request>
        /// </param>
        /// <returns></returns>
        public string cancelOrder(string InValue)
        {
            string isAppointCancelSendMobileMsg = "0";
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {

                xmlDoc.LoadXml(InValue);
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string OrderCode = xmlDoc.SelectSingleNode("//Request//OrderCode").InnerText;
                try
                {
                    // A missing IsSendMobileSMS node throws inside this try and is ignored,
                    // leaving the flag at "0".
                    isAppointCancelSendMobileMsg = xmlDoc.SelectSingleNode("//Request//IsSendMobileSMS").InnerText;
                }
                catch (Exception e)
                {
                }

                // The cancelling operator passed to UpdateAppoint is always "1".
                string AppointCancelOperator = "1";
                string errorMsg = "";
                hisDataObj = GetHisDataBoj(HospitalMark);
                PatAppointmentInfoBll appointBll = new PatAppointmentInfoBll(hisDataObj);
                // UpdateAppoint reports failures through errorMsg; the already-voided message is
                // also accepted, so cancelling an order a second time still returns 0000 with its
                // OrderCode.
                if (appointBll.UpdateAppoint(isAppointCancelSendMobileMsg, OrderCode, AppointCancelOperator, ref errorMsg) || errorMsg == "该预约记录已经作废！")
                {
                    OutValue.Append("<ResultCode>0000</ResultCode>");
                    OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    OutValue.Append("<OrderCode>" + OrderCode + "</OrderCode>");
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    // The failure text is joined directly to errorMsg with no separator.
                    OutValue.Append("<ResultMsg>失败"+errorMsg+"</ResultMsg>");
                    OutValue.Append("<OrderCode></OrderCode>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>"+ex.Message+"</ResultMsg>");
                OutValue.Append("<OrderCode></OrderCode>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

        /// <summary>
        /// 查询用户预约信息
        /// </summary>
        /// <param name="InValue">入参格式:
        /// <Request>
        ///     <HospitalMark>医院标识</HospitalMark>   
        ///     <StartDate>开始日期</StartDate>
        ///     <EndDate>结束日期</EndDate>
        ///     <DateFlag>日期标识</DateFlag>
        ///     <OrderCode>预约号</OrderCode>
        ///     <PatientName>病人姓名</PatientName>
        ///     <Phone>联系电话</Phone>
        ///     <CardNo>就诊卡号</CardNo>
        ///     <CardCode>就诊卡类型</CardCode>
        /// </Request>
        /// </param>
        /// <returns></returns>
        public string queryOrdersStatus(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                // Every filter node except CardCode is required; a missing one throws and the call
                // answers 1111.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string StartDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string EndDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string DateFlag = xmlDoc.SelectSingleNode("//Request//DateFlag").InnerText;
                string OrderCode = xmlDoc.SelectSingleNode("//Request//OrderCode").InnerText;
                string PatientName = xmlDoc.SelectSingleNode("//Request//PatientName").InnerText;
                string Phone = xmlDoc.SelectSingleNode("//Request//Phone").InnerText;
                string CardNo = xmlDoc.SelectSingleNode("//Request//CardNo").InnerText;
                string CardCode = "";
                // CardCode is optional but recognised only as a direct child of Request, because
                // GetXmlNode uses an absolute path.
                if (GetXmlNode(xmlDoc, "Request", "CardCode") != null)
                {
                     CardCode = xmlDoc.SelectSingleNode("//Request//CardCode").InnerText;
                }

                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl = new DepartmentBL(hisDataObj);
                ZYARSBLL.COMM.FaceOutWatchSchedule faceOutBll = new ZYARSBLL.COMM.FaceOutWatchSchedule(hisDataObj);
                DataSet allTimesDs = faceOutBll.GetAllTimes();

                //当前时间之前的已就诊时间去除
                string timePoint = Convert.ToDateTime(StartDate).ToString("HH:mm:ss");

                // timePoint is the time-of-day part of StartDate, so StartDate must parse and a
                // date-only value gives 00:00:00. The first period in table order whose CYCLE_END
                // sorts after it is passed to the query, or 0 when none does; FLAG_INVALID is not
                // checked here.
                DataTable dtTime = allTimesDs.Tables[0]; //时段
                List<decimal> cycleIds = (from q in dtTime.AsEnumerable()
                                       where q["CYCLE_END"].ToString().CompareTo(timePoint) > 0
                                       select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                decimal cycleId = 0;
                if (cycleIds.Count > 0)
                {
                    cycleId = cycleIds[0];
                }
                DataSet ds = dBl.GetOrdersStatus(HospitalMark, StartDate, EndDate, DateFlag, OrderCode, PatientName, Phone, CardNo, CardCode,cycleId);
                //预约状态超时配置时间
                double acTime = Convert.ToInt32(Common.ConfigMZYSZ.GetConfigValueForValue("AppointPatOutCall", "AppointPatWaitTime"));
                //若未配置 则转换报错 数据为空
                if (ds != null && ds.Tables.Count > 0)
                {
                    OutValue.Append("<ResultCode>0000</ResultCode>");
                    OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        OutValue.Append("<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        OutValue.Append("<OrderInfos>");
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // REGISTER_TIME2 is parsed under the current culture and drives both
                            // the StartDate element and the overdue test below.
                            DateTime preDate = DateTime.Parse(dr["REGISTER_TIME2"].ToString());
                            string state = dr["ORDER_STATE"].ToString();
                            OutValue.Append("<OrderInfo>");
                            OutValue.Append("<OrderCode>" + dr["REGISTER_ID"].ToString() + "</OrderCode>");
                            OutValue.Append("<StartDate>" + preDate.ToString("yyyy-MM-dd HH:mm:ss") + "</StartDate>");
                            OutValue.Append("<EndDate></EndDate>");
                            OutValue.Append("<SessionCode>" + dr["TIMEPERIOD"].ToString() + "</SessionCode>");
                            OutValue.Append("<StartTime>" + DateTime.Parse(dr["TIME_DIAN"].ToString()).ToString("HH:mm:ss") + "</StartTime>");
                            OutValue.Append("<EndTime></EndTime>");
                            OutValue.Append("<OrderDate>" + DateTime.Parse(dr["APPOINT_TIME"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") + "</OrderDate>");
                            OutValue.Append("<DepartmentCode>" + dr["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            OutValue.Append("<DepartmentName>" + dr["DEPT_NAME"].ToString() + "</DepartmentName>");
                            OutValue.Append("<DoctorCode>" + dr["USER_CODE"].ToString() + "</DoctorCode>");
                            OutValue.Append("<DoctorName>" + dr["DOC_NAME"].ToString() + "</DoctorName>");
                            OutValue.Append("<RegFee>" + dr["PRICE_SECOND"].ToString() + "</RegFee>");
                            OutValue.Append("<PatientName>" + dr["REGISTER_NAME"].ToString() + "</PatientName>");
                            OutValue.Append("<Phone>" + dr["MOBILE"].ToString() + "</Phone>");
                            OutValue.Append("<OrderStatus>" + state + "</OrderStatus>");
                            OutValue.Append("<RegisterClassId>" + dr["REGISTER_CLASS_ID"].ToString() + " </RegisterClassId>");
                            OutValue.Append("<RegisterClassName>" + dr["REGISTER_CLASS_NAME"].ToString() + " </RegisterClassName>");
                            // acTime is a number of minutes: a state "0" order is overdue once its
                            // time lies more than acTime minutes in the past, so with acTime 30
                            // and the current time 10:00, a 09:20 order is reported overdue and a
                            // 09:40 one as booked.
                            if (state == "0")
                            {
                                if (preDate < hisDataObj.DateTimeNow.AddMinutes(-acTime))
                                {
                                    OutValue.Append("<AppointStatus>超期</AppointStatus>");
                                }
                                else
                                {
                                    OutValue.Append("<AppointStatus>预约</AppointStatus>");
                                }
                            }
                            else if (state == "1")
                            {
                                OutValue.Append("<AppointStatus>已就诊</AppointStatus>");
                            }
                            else if (state == "2")
                            {
                                OutValue.Append("<AppointStatus>作废</AppointStatus>");
                            }
                            else
                            {
                                //未知异常状态
                            } 
                            // Any state other than "0", "1" or "2" leaves the order without an
                            // AppointStatus element.
                            OutValue.Append("</OrderInfo>");
                        }
                        OutValue.Append("</OrderInfos>");
                    }
                    else
                    {
                        // An empty result carries one empty OrderInfo inside OrderInfos, whereas
                        // the catch branch sends OrderInfos with no child.
                        OutValue.Append("<CycleNum>0</CycleNum>");
                        OutValue.Append("<OrderInfos>");
                        OutValue.Append("<OrderInfo>");
                        OutValue.Append("</OrderInfo>");
                        OutValue.Append("</OrderInfos>");
                    }
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<OrderInfos>");
                    OutValue.Append("<OrderInfo>");
                    OutValue.Append("</OrderInfo>");
                    OutValue.Append("</OrderInfos>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<OrderInfos>");
                OutValue.Append("</OrderInfos>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

        /// <summary>
        /// 查询停诊信息功能
        /// </summary>
        /// <param name="InValue">入参格式:
        /// <Request>
        ///       <HospitalMark>医院标识</HospitalMark>
        ///       <StartDate>开始时间</StartDate>
        ///       <EndDate>结束时间</EndDate>
        ///       <SessionCode>AM上午,PM下午</SessionCode>
        ///       <DepartmentCode>科室预约代码</DepartmentCode>
        ///       <DoctorCode>医生代码</DoctorCode>
        ///  </Request>
        /// </param>
        /// <returns></returns>
        public string queryStopSchedules(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                // The six nodes are required, since a missing one throws and the reply becomes
                // 1111; with all present the reply is always 0000 with a fixed message and an
                // empty Schedules list, and no database context is created.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string StartDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string EndDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string SessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string DepartmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string DoctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;

                OutValue.Append("<ResultCode>0000</ResultCode>");
                OutValue.Append("<ResultMsg>无停诊功能</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<Schedules>");
                    OutValue.Append("</Schedules>");
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<Schedules>");
                OutValue.Append("</Schedules>");

            }
            OutValue.Append("</Response>");

            return OutValue.ToString();
        }

        /// <summary>
        /// 获取医生信息
        /// </summary>
        /// <param name="InValue">入参格式:
        /// <Request>
        ///    <HospitalMark>医院标识</HospitalMark>   
        ///    <DepartmentCode></DepartmentCode>
        ///    <DoctorCode></DoctorCode>
        /// </Request>
        /// </param>
        /// <returns></returns>
        public string queryDoctors(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                // All three nodes are required; empty values are passed as they are to GetDoctors.
                string HospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string DepartmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string DoctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;
                hisDataObj = GetHisDataBoj(HospitalMark);
                Common.DEPT.DepartmentBL dBl = new DepartmentBL(hisDataObj);
                DataSet ds = dBl.GetDoctors(HospitalMark, DepartmentCode, DoctorCode);

                // Same split as the other queries: no DataSet or no tables gives 1111, an empty
                // first table gives 0000 with an empty Doctors list.
                if (ds != null && ds.Tables.Count > 0)
                {
                    OutValue.Append("<ResultCode>0000</ResultCode>");
                    OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        OutValue.Append("<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        OutValue.Append("<Doctors>");
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            OutValue.Append("<Doctor>");
                            OutValue.Append("<DoctorCode>" + dr["USER_CODE"].ToString() + "</DoctorCode>");
                            OutValue.Append("<DoctorName>" + dr["DOC_NAME"].ToString() + "</DoctorName>");
                            OutValue.Append("<DepartmentCode>" + dr["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            OutValue.Append("<DepartmentName>" + dr["DEPT_NAME"].ToString() + "</DepartmentName>");
                            OutValue.Append("<DoctorDesc>" + dr["DOC_DESCRIPTION"].ToString() + "</DoctorDesc>");
                            OutValue.Append("<DoctorTitle>" + dr["POST_TITLE_NAME"].ToString() + "</DoctorTitle>");
                            OutValue.Append("<DoctorSpec>" + dr["DOC_SUMMARY"].ToString() + "</DoctorSpec>");
                            // DoctorImg is always the fixed text 无, while DoctorGender carries
                            // SEX_ID unchanged.
                            OutValue.Append("<DoctorImg>无</DoctorImg>");
                            OutValue.Append("<DoctorGender>" + dr["SEX_ID"].ToString() + "</DoctorGender>");
                            OutValue.Append("<PhoneNum>" + dr["PHONE_NUM"].ToString() + "</PhoneNum>");
                            OutValue.Append("</Doctor>");
                        }
                        OutValue.Append("</Doctors>");
                    }
                    else
                    {
                        OutValue.Append("<CycleNum>0</CycleNum>");
                        OutValue.Append("<Doctors>");
                        OutValue.Append("</Doctors>");
                    }

                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                    OutValue.Append("<CycleNum>0</CycleNum>");
                    OutValue.Append("<Doctors>");
                    OutValue.Append("</Doctors>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                OutValue.Append("<CycleNum>0</CycleNum>");
                OutValue.Append("<Doctors>");
                OutValue.Append("</Doctors>");

            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

        /// <summary>
        /// 取消缴费，退费接口，将对应订单置为缴费失败标识
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string cancelClinicPay(string InValue)
        {
            StringBuilder OutValue = new StringBuilder();
            OutValue.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\" ?>");
            OutValue.Append("<Response>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(InValue);
                // Only HisRegisterID and PayState are read and no HospitalMark is resolved, so the
                // business object below is built on hisDataObj as it currently stands.
                string HisRegisterID = xmlDoc.SelectSingleNode("//Request//HisRegisterID").InnerText;

                string payState = xmlDoc.SelectSingleNode("//Request//PayState").InnerText;

                PatAppointmentInfoBll bll = new PatAppointmentInfoBll(hisDataObj);
                string orderId = bll.UpdateClinicPay(HisRegisterID, payState);
                // UpdateClinicPay returns an order id; an empty one gives 1111, otherwise the
                // appointment is cancelled with the SMS flag fixed at "1", and the already-voided
                // message again counts as success.
                if (!string.IsNullOrEmpty(orderId))
                {
                    string AppointCancelOperator = "1";
                    string errorMsg = "";
                    if (bll.UpdateAppoint("1", orderId, AppointCancelOperator, ref errorMsg) || errorMsg == "该预约记录已经作废！")
                    {
                        OutValue.Append("<ResultCode>0000</ResultCode>");
                        OutValue.Append("<ResultMsg>成功</ResultMsg>");
                    }
                    else
                    {
                        OutValue.Append("<ResultCode>1111</ResultCode>");
                        OutValue.Append("<ResultMsg>失败" + errorMsg + "</ResultMsg>");
                    } 
                }
                else
                {
                    OutValue.Append("<ResultCode>1111</ResultCode>");
                    OutValue.Append("<ResultMsg>失败</ResultMsg>");
                }
            }
            catch (Exception ex)
            {
                OutValue.Append("<ResultCode>1111</ResultCode>");
                OutValue.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
            }
            OutValue.Append("</Response>");
            return OutValue.ToString();
        }

       #region 辅助方法

       /// <summary>
       /// 获取xml节点的值
       /// </summary>
       /// <param name="xmlDoc"></param>
       /// <param name="rootName"></param>
       /// <param name="nodeName"></param>
       /// <returns></returns>
       private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
       {
           string nodeValue = "";
           // The path is absolute, so the node must be a direct child of the root; a missing node
           // makes InnerText throw.
           nodeValue = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName ).InnerText;
           return nodeValue;
       }

       /// <summary>
       /// 查询节点，若节点不存在返回null
       /// </summary>
       /// <param name="xmlDoc"></param>
       /// <param name="rootName"></param>
       /// <param name="nodeName"></param>
       /// <returns></returns>
       private XmlNode GetXmlNode(XmlDocument xmlDoc, string rootName, string nodeName)
       {
           XmlNode node = null;
           try
           {
               // SelectSingleNode already returns null when nothing matches; the catch
               // additionally turns an XPath error raised by an unusable name into null.
               node = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName);
           }
           catch
           {
               node = null;
           }
           return node;
       }
       #endregion
    }
}
