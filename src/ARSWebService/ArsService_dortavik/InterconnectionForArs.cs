/*
 * Serves a per-call service that answers an appointment interface by building XML response strings
 * by hand. The lookups for departments, schedules, appointable time points, doctors and stop
 * schedules read an XML request directly. bookOrder, cancelOrder and queryOrdersStatus receive
 * JSON, turn it into a Request element with Json2Xml and KeyValue2Xml, and then use the same XPath
 * reads. Every public endpoint opens a Response envelope, reports ResultCode 0000 or 1111, and
 * catches exceptions so that the exception message becomes ResultMsg. Some methods use the
 * inherited hisDataObj, others build a fresh HISDataObj stamped with the current time, and
 * bookOrder changes its own HISDataObj before it creates the objects that write the booking.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using ZYUtilTools;
using System.Xml;
using System.Threading;
using System.Web.Script.Serialization;
using Model.AppointmentRegister;

namespace ARSWebService.ArsService_dortavik
{
   /// <summary>
   /// PerCall gives every request its own instance, so the inherited hisDataObj and anything else
   /// stored on the instance is never shared between two calls.
   /// </summary>
   [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
   public class InterconnectionForArs : Common.AbstractBLL, IInterconnectionForArs
   {
       #region Interconnection For Ars

       public void DoWork()
       {
       }

       //得取系统账户信息
       public Model.SystemUser GetSysUserForHLHT(string systemUserId)
       {
           // Builds a SystemUserBL on a new HISDataObj stamped now and looks the account up by id.
           // bookOrder calls this with the doctor's system id, and treats a null result or an
           // account flagged invalid as an error.
           Common.SystemUserBL systemUserBL = new Common.SystemUserBL(new ZYUtilTools.HISDataObj(System.DateTime.Now));
           return systemUserBL.GetSystemUserById(systemUserId);
       }
        /// <summary>
        /// Returns departments for a hospital as a Response with Departments/Department entries.
        /// HospitalMark is required: if the node is missing, SelectSingleNode returns null,
        /// InnerText throws, and the catch answers 1111 with the exception text.
        /// </summary>
        public string queryDeptInfos(string InValue)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                // The InterfaceDeptAlias setting chooses the name source for each department. An
                // empty value is treated as "0", which always sends DEPT_NAME, and only "1" turns
                // alias lookup on.
                string isDeptInterfaceAlias = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentConfig", "InterfaceDeptAlias");
                isDeptInterfaceAlias = isDeptInterfaceAlias == "" ? "0" : isDeptInterfaceAlias;
              
                string deptName = "";
                // GetXmlNodeForHLHT checks the direct child path /Request/DeptName, but the value
                // is read with the descendant path //Request//DeptName. Without the node, deptName
                // stays empty and is passed as-is to the query.
                if (GetXmlNodeForHLHT(xmlDoc, "Request", "DeptName") != null)
                {
                    deptName = xmlDoc.SelectSingleNode("//Request//DeptName").InnerText;
                    
                }                
               

                // Uses the inherited hisDataObj, unlike the other lookups, which build their own
                // HISDataObj.
                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(this.hisDataObj);

                DataSet ds = departmentBL.GetDeptsNotInvalid(hospitalMark,deptName);
                // A DataSet with at least one table counts as success even when that table has no
                // rows; that case answers 0000 with CycleNum 0. Only a null DataSet or one with no
                // tables gives 1111 with 失败.
                if (ds != null && ds.Tables.Count > 0)
                {
                    Result.Append("<ResultCode>0000</ResultCode>");
                    Result.Append("<ResultMsg>成功</ResultMsg>");

                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // CycleNum carries the number of department rows, for example 12 rows
                        // gives <CycleNum>12</CycleNum>, followed by one Department element per
                        // row.
                        Result.Append(@"<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        Result.Append("<Departments>");

                        foreach (DataRow item in ds.Tables[0].Rows)
                        {
                            Result.Append("<Department>");

                            Result.Append("<DepartmentCode>" + item["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            // With aliases enabled, an empty DEPT_ALIAS (a DBNull also prints as
                            // empty) falls back to DEPT_NAME, so every department still has a
                            // name.
                            if (isDeptInterfaceAlias == "1")
                            {
                                if (string.IsNullOrEmpty(item["DEPT_ALIAS"].ToString()))
                                {
                                    Result.Append("<DepartmentName>" + item["DEPT_NAME"].ToString() + "</DepartmentName>");
                                }
                                else
                                {
                                    Result.Append("<DepartmentName>" + item["DEPT_ALIAS"].ToString() + "</DepartmentName>");
                                }
                            }
                            else
                            {
                                Result.Append("<DepartmentName>" + item["DEPT_NAME"].ToString() + "</DepartmentName>");
                            }

                            // Column values are appended as their ToString text without XML
                            // escaping, so the row content goes straight into the element text.
                            Result.Append("<DepartmentDesc>" + item["DEPT_DESCRIPTION"].ToString() + "</DepartmentDesc>");
                            Result.Append("<DepartmentClassId>" + item["DEPT_CLASS_ID"].ToString() + "</DepartmentClassId>");
                            Result.Append("<DepartmentClassName>" + item["DEPT_CLASS_NAME"].ToString() + "</DepartmentClassName>");
                            Result.Append("<ParentDeptId>" + item["PARENT_DEPT_ID"].ToString() + "</ParentDeptId>");
                            Result.Append("<ParentName>" + item["PARENT_NAME"].ToString() + "</ParentName>");

                            Result.Append("</Department>");
                        }

                        Result.Append("</Departments>");
                    }
                    else
                    {
                        Result.Append(@"<CycleNum>0</CycleNum>");
                        Result.Append("<Departments>");

                        Result.Append("</Departments>");
                    }
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>失败</ResultMsg>");
                    Result.Append(@"<CycleNum>0</CycleNum>");
                    Result.Append("<Departments>");

                    Result.Append("</Departments>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<Departments>");

                Result.Append("</Departments>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

        /// <summary>
        /// 查询排班列表
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string querySchedules(string InValue)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string startDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string endDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string departmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string sessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string doctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;

                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(new ZYUtilTools.HISDataObj(System.DateTime.Now));
                // IsOpenJavaMZJH comes from a separate configuration source, an empty value
                // becomes "0", and it is passed to GetDocsNotInvalid with the request values.
                String IsOpenJavaMZJH = Common.Config.ConfigContent.GetConfigValue("IsOpenJavaMZJH"); //第三方是否为java对接。0为否，1为是
                IsOpenJavaMZJH = IsOpenJavaMZJH != "" ? IsOpenJavaMZJH : "0";
                DataSet ds = departmentBL.GetDocsNotInvalid(hospitalMark, startDate, endDate, departmentCode, sessionCode, doctorCode, IsOpenJavaMZJH);                
                if (ds != null && ds.Tables.Count > 0)
                {
                    Result.Append("<ResultCode>0000</ResultCode>");
                    Result.Append("<ResultMsg>成功</ResultMsg>");

                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        Result.Append(@"<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        Result.Append("<Schedules>");

                        foreach (DataRow item in ds.Tables[0].Rows)
                        {
                            Result.Append("<Schedule>");                                                      
                            // WORK_DATE is parsed and reformatted to yyyy-MM-dd. A value that
                            // cannot be parsed throws, and the whole response becomes 1111 instead
                            // of a partial list.
                            Result.Append("<ServiceDate>" + System.Convert.ToDateTime(item["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "</ServiceDate>");
                            Result.Append("<SessionCode>" + item["TIMEPERIOD"].ToString() + "</SessionCode>");
                            Result.Append("<SessionCodeName>" + item["TIMEPERIOD_NAME"].ToString() + "</SessionCodeName>");
                            Result.Append("<DepartmentId>" + item["DEPT_ID"].ToString() + "</DepartmentId>");
                            Result.Append("<DepartmentCode>" + item["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            Result.Append("<DepartmentName>" + item["DEPT_NAME"].ToString() + "</DepartmentName>");
                            Result.Append("<DoctorId>" + item["USER_SYS_ID"].ToString() + "</DoctorId>");
                            Result.Append("<DoctorCode>" + item["USER_CODE"].ToString() + "</DoctorCode>");
                            // The doctor name comes from the column UESR_NAME; renaming it in the
                            // query would make this indexer throw for every row.
                            Result.Append("<DoctorName>" + item["UESR_NAME"].ToString() + "</DoctorName>");
                            Result.Append("<DoctorTitle>" + item["POST_TITLE_NAME"].ToString() + "</DoctorTitle>");
                            Result.Append("<DoctorSpec>" + item["USER_SPECIALTY"].ToString() + "</DoctorSpec>");
                            Result.Append("<QueueType>" + item["REGISTER_CLASS_ID"] + "</QueueType>");
                            Result.Append("<QueueTypeName>" + item["REGISTER_CLASS_Name"] + "</QueueTypeName>");
                            Result.Append("<AllNum>" + item["APPOINTMENT_LIMITS"].ToString() + "</AllNum>");
                            Result.Append("<AvailableNum>" + item["REGISTER_LEFT"].ToString() + "</AvailableNum>");
                            Result.Append("<DoctorDesc>" + item["DOC_DESCRIPTION"].ToString() + "</DoctorDesc>");
                            // Convert.ToBoolean turns the flag into "1" or "0". A DBNull in
                            // FLAG_ONLINE_TRIAGE_LIMIT throws InvalidCastException, and that turns
                            // the whole answer into 1111.
                            Result.Append("<IsOnlineTriageLimit>" + (Convert.ToBoolean(item["FLAG_ONLINE_TRIAGE_LIMIT"]) ? "1" : "0") + "</IsOnlineTriageLimit>");
                            Result.Append("<OnlineTriageEndTime>" + item["ONLINE_TRIAGE_END_TIME"].ToString() + "</OnlineTriageEndTime>");
                            // The PRICE_SECOND object is concatenated directly, so a DBNull prints
                            // as an empty Fee element.
                            Result.Append("<Fee>" + item["PRICE_SECOND"] + "</Fee>");
                            Result.Append("<ScheduleId>" + item["WATCH_SCHEDULE_ID"].ToString() + "</ScheduleId>");
                            Result.Append("<CycleStartTime>" + item["CYCLE_START"].ToString() + "</CycleStartTime>");
                            Result.Append("<CycleEndTime>" + item["CYCLE_END"].ToString() + "</CycleEndTime>");
                            Result.Append("<CycleId>" + item["CYCLE_ID"].ToString() + "</CycleId>");
                            Result.Append("<CycleName>" + item["CYCLE_NAME"].ToString() + "</CycleName>");
                           
                            Result.Append("</Schedule>");
                        }

                        Result.Append("</Schedules>");
                    }
                    else
                    {
                        Result.Append(@"<CycleNum>0</CycleNum>");
                        Result.Append("<Schedules>");

                        Result.Append("</Schedules>");
                    }
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>失败</ResultMsg>");
                    Result.Append(@"<CycleNum>0</CycleNum>");
                    Result.Append("<Schedules>");

                    Result.Append("</Schedules>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<Schedules>");

                Result.Append("</Schedules>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

        /// <summary>
        /// 查询医生可预约时间段
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string queryAppointTimes(string InValue)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string serviceDate = xmlDoc.SelectSingleNode("//Request//ServiceDate").InnerText;
                string departmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string sessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string doctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;
                // CycleId is optional, and an absent or empty node leaves cycleId empty. That
                // value later decides which DepartmentBL query runs.
                string cycleId = string.Empty;
                if (xmlDoc.SelectSingleNode("//Request//CycleId") != null
                    && xmlDoc.SelectSingleNode("//Request//CycleId").InnerText != "")
                    cycleId = xmlDoc.SelectSingleNode("//Request//CycleId").InnerText;

                //来源
                string sourceFlag = "1"; //默认0-门诊自助机,1-客户端,2-欢迎界面,3-电话预约,4-网络预约,5-其他
                // Source defaults to "1" and TimeDianType to "0" when the request leaves them out.
                string IsTimeDian = "0";//获取当前医生是否有时间点
                if (xmlDoc.SelectSingleNode("//Request//Source") != null)
                {
                    sourceFlag = xmlDoc.SelectSingleNode("//Request//Source").InnerText;
                }
                try
                {
                    // If TimeDianType is missing, SelectSingleNode returns null and ToString
                    // throws, which the empty catch swallows, so IsTimeDian stays "0". A present
                    // node's ToString is never empty, so InnerText is read whenever the node
                    // exists.
                    if (!string.IsNullOrEmpty(xmlDoc.SelectSingleNode("//Request//TimeDianType").ToString()))
                    {
                        IsTimeDian = xmlDoc.SelectSingleNode("//Request//TimeDianType").InnerText;
                    }
                }
                catch (Exception)
                {
                    
                  
                }
                
                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(new ZYUtilTools.HISDataObj(System.DateTime.Now));
                //是否可以预约今天的
                string isCanAppointmentToday = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "IsCanAppointToday");
                // An empty IsCanAppointToday setting becomes "0". Only "1" turns on the hour limit
                // below and the same-day time filter further down.
                isCanAppointmentToday = isCanAppointmentToday == "" ? "0" : isCanAppointmentToday;
              

                //取只有科室限制的科室id组合
                string onlyDeptTimes = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "OnlyDeptTimesDeptIdList");
                //所有时段
                string AppointmentLimitsByType = Common.ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "SetAppointmentLimitsByType");

                ZYARSBLL.COMM.FaceOutWatchSchedule faceOutWatchSchedule = new ZYARSBLL.COMM.FaceOutWatchSchedule(this.hisDataObj);
                // GetAllTimes returns the cycle definitions; the first table is used to choose the
                // starting cycle from the session code.
                DataSet dsTime = faceOutWatchSchedule.GetAllTimes();
                DataTable tableTime = dsTime.Tables[0];
                decimal startCycleId = 1;
              
                List<decimal> cycles = null;
                if (sessionCode == "AM") //判断上下午
                {
                    // For "AM", cycles are kept when FLAG_INVALID is "否" and the CYCLE_END text
                    // sorts before "12:00:00.0000000". The comparison is on text, so it relies on
                    // zero-padded times, for example "09:30:00.0000000" sorts before noon. Any
                    // other session code takes the valid cycles ending after noon, and a cycle
                    // ending exactly at that text falls in neither list.
                    cycles = (from q in tableTime.AsEnumerable() where q["CYCLE_END"].ToString().CompareTo("12:00:00.0000000") < 0 && q["FLAG_INVALID"].ToString() =="否" select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                }
                else
                {
                    cycles = (from q in tableTime.AsEnumerable() where q["CYCLE_END"].ToString().CompareTo("12:00:00.0000000") > 0 && q["FLAG_INVALID"].ToString() =="否" select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                }

                if (cycles.Count> 0)
                {
                    // The first matching cycle in table order becomes the start. When nothing
                    // matches, startCycleId keeps its default of 1.
                    startCycleId =cycles[0];
                }
                //当有CylceID传过来时，设置开始时间段为 CylceID;
                if (cycleId != "" && cycleId != "0")
                {
                    // A CycleId other than "" or "0" overrides the session choice. A non-numeric
                    // CycleId makes Convert.ToDecimal throw, which ends in 1111.
                    startCycleId = Convert.ToDecimal(cycleId);
                }

                string timeDianIdList = faceOutWatchSchedule.GetThisDocTimeDianId(doctorCode, departmentCode, startCycleId, serviceDate);

                StringBuilder sb1 = new StringBuilder();

                // Quotes each id for a SQL-style IN list. For example "3,5" becomes "'3','5',",
                // and the next step trims the trailing comma.
                foreach (string item in timeDianIdList.Split(','))
                {
                    sb1.Append("'" + item + "',");
                }


                // Split always yields at least one element, so the builder holds at least "'',"
                // before the last character is removed. An empty id list therefore becomes "''".
                string timeDianIdStr = sb1.Remove(sb1.Length - 1, 1).ToString();

                string appointTodayHourLimit = "0";
                if (isCanAppointmentToday == "1")
                {
                    // The same-day hour limit is read only when same-day booking is on; otherwise
                    // "0" goes to the query, and an empty setting also becomes "0".
                    appointTodayHourLimit = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "AppointTodayHourLimit");
                    appointTodayHourLimit = appointTodayHourLimit == "" ? "0" : appointTodayHourLimit;
                }
              

                DataSet ds;
                // Any non-empty CycleId, including "0", chooses the cycle-based query. Only a
                // missing or empty CycleId uses the session-based query with sessionCode.
                if (cycleId != "")
                {
                    ds = departmentBL.GetAppointTimesForCycleId(hospitalMark, serviceDate, departmentCode, cycleId, doctorCode, appointTodayHourLimit, sourceFlag, AppointmentLimitsByType, timeDianIdStr, onlyDeptTimes, IsTimeDian);
                }
                else
                {
                    ds = departmentBL.GetAppointTimes(hospitalMark, serviceDate, departmentCode, sessionCode, doctorCode, appointTodayHourLimit, sourceFlag, AppointmentLimitsByType, timeDianIdStr, onlyDeptTimes, IsTimeDian);
                }

                // MAX_DIAN comes from the first row of the second result table. This runs before
                // the null check below, so a null DataSet, a missing second table or an empty one
                // ends in the catch block with ResultCode 1111.
                int MAX_DIAN = Convert.ToInt32(ds.Tables[1].Rows[0]["MAX_DIAN"]);

                // This HISDataObj only supplies the current time for the same-day comparison.
                ZYUtilTools.HISDataObj hisData = new ZYUtilTools.HISDataObj(System.DateTime.Now);
                if (ds != null && ds.Tables.Count > 0)
                {
                    System.DateTime now = hisData.DateTimeNow;
                    string whereStr = " 1=1 ";

                    System.DateTime servieceT;

                    try
                    {
                        // A ServiceDate that cannot be parsed becomes yesterday, which can never
                        // match today's date, so the same-day filter is skipped.
                        servieceT = Convert.ToDateTime(serviceDate);
                    }
                    catch (Exception)
                    {
                        servieceT = now.AddDays(-1);
                    }
                    #region "判断是否需要判断当前时间和预约时间点的比对"
                    // Rows are filtered by time only when same-day booking is on, the service date
                    // is today and the limit type is "2". Then only rows with GET_TIME_DIAN at or
                    // after GET_TIME are kept; otherwise " 1=1 " keeps every row.
                    if (isCanAppointmentToday == "1" && now.ToString("yyyy-MM-dd") == servieceT.ToString("yyyy-MM-dd") && AppointmentLimitsByType == "2")
                    {
                        //判断到当前时间是否可以预约;
                        whereStr += " AND GET_TIME_DIAN >=GET_TIME ";
                    }
                    #endregion
                   
                    DataRow[] DrS = ds.Tables[0].Select(whereStr);
                    // Turns the department code into its DEPT_ID from the first row returned, so
                    // it can be matched against the only-department id list. Without a row, deptId
                    // stays empty.
                    DataSet dsdept = departmentBL.GetAllDeptByDeptCode(departmentCode);
                    string deptId = "";
                    if (dsdept != null && dsdept.Tables[0].Rows.Count > 0)
                    {
                        deptId = dsdept.Tables[0].Rows[0]["DEPT_ID"].ToString();
                    }
                    bool onlyDeptIdFlag = false;
                    // OnlyDeptTimesDeptIdList is a comma-separated list of department ids. The
                    // flag is set only on an exact match, so "12,15" matches deptId "15", but an
                    // entry written as " 15" with a space does not, because entries are not
                    // trimmed.
                    if (onlyDeptTimes != "")
                    {
                        string[] numbers = onlyDeptTimes.Split(',');
                        foreach (string number in numbers)
                        {
                            if (deptId == number)
                            {
                                onlyDeptIdFlag = true;
                                break;
                            }
                        }
                    }

                    if (DrS != null && DrS.Length > 0)
                    {
                        
                        StringBuilder timeInfoSB = new StringBuilder();
                        int AllTime = 0;
                        foreach (var item in DrS)
                        {
                            //只有科室限制要特殊处理
                            if (!onlyDeptIdFlag)
                            {
                                // For departments not on the list, a row whose TIME_DIAN_ID_STR is
                                // not empty is kept only if its AUTO_ID is one of those ids. Rows
                                // with an empty list are always kept, and departments on the list
                                // keep every row.
                                if (item["TIME_DIAN_ID_STR"].ToString() != "")
                                {
                                    // Both strings are wrapped in commas so that only whole ids
                                    // match. For example ",3,15," contains ",15," but not ",5,",
                                    // so AUTO_ID 5 is skipped while 15 is kept.
                                    string tempTimeDianIdStr = "," + item["TIME_DIAN_ID_STR"].ToString() + ",";
                                    string tempTimeDianId = "," + item["AUTO_ID"].ToString() + ",";
                                    if (tempTimeDianIdStr.IndexOf(tempTimeDianId) < 0)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // AllTime counts only the rows that are written out, so CycleNum can
                            // be smaller than the number of rows the Select returned.
                            AllTime++;
                            timeInfoSB.Append("<TimeInfo>");
                            // SourceID joins doctor code, the yyyy-MM-dd work date and AUTO_ID
                            // with underscores. Num below joins the same parts with no separator
                            // and the date as yyyyMMdd.
                            timeInfoSB.Append("<SourceID>" + doctorCode + "_" + Convert.ToDateTime(item["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "_" + item["AUTO_ID"].ToString() + "</SourceID>");
                            timeInfoSB.Append("<ServiceDate>" + Convert.ToDateTime(item["WORK_DATE"].ToString()).ToString("yyyy-MM-dd") + "</ServiceDate>");
                            timeInfoSB.Append("<DepartmentCode >" + departmentCode + "</DepartmentCode>");
                            timeInfoSB.Append("<DoctorCode>" + doctorCode + "</DoctorCode>");
                            // Only the time of day of TIME_DIAN is sent as StartTime; EndTime is
                            // always written empty.
                            timeInfoSB.Append("<StartTime>" + Convert.ToDateTime(item["TIME_DIAN"].ToString()).ToString("HH:mm:ss") + "</StartTime>");
                            timeInfoSB.Append("<EndTime></EndTime>");
                            
                            // TRIAGE_SHOW_NO is only output when the limit type setting is "2";
                            // every other type gets an empty TriageShowNo.
                            if (AppointmentLimitsByType == "2")
                            {
                                timeInfoSB.Append("<TriageShowNo>" + item["TRIAGE_SHOW_NO"].ToString() + "</TriageShowNo>");
                            }
                            else
                            {
                                timeInfoSB.Append("<TriageShowNo></TriageShowNo>");
                            }
                            timeInfoSB.Append("<Num>" + doctorCode + Convert.ToDateTime(item["WORK_DATE"].ToString()).ToString("yyyyMMdd") + item["AUTO_ID"].ToString() + "</Num>");
                            timeInfoSB.Append("</TimeInfo>");
                        }
                        Result.Append("<ResultCode>0000</ResultCode>");
                        Result.Append("<ResultMsg>成功</ResultMsg>");
                        Result.Append(@"<CycleNum>" + AllTime + "</CycleNum>");
                        // ReservedNum carries MAX_DIAN and appears only in this branch. The empty
                        // branch below answers 0000 without it.
                        Result.Append(@"<ReservedNum>" + MAX_DIAN + "</ReservedNum>");
                        Result.Append(@"<TimeInfos>");
                        Result.Append(timeInfoSB);
                        Result.Append("</TimeInfos>");
                    }
                    else
                    {
                        // When every row has been filtered away, the answer is still 0000 with
                        // CycleNum 0 and an empty TimeInfos, not a failure.
                        Result.Append("<ResultCode>0000</ResultCode>");
                        Result.Append("<ResultMsg>成功</ResultMsg>");
                        Result.Append(@"<CycleNum>0</CycleNum>");
                        Result.Append("<TimeInfos>");

                        Result.Append("</TimeInfos>");
                    }
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>失败</ResultMsg>");
                    Result.Append(@"<CycleNum>0</CycleNum>");
                    Result.Append("<TimeInfos>");

                    Result.Append("</TimeInfos>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<TimeInfos>");

                Result.Append("</TimeInfos>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }


       /// <summary>
       /// 预约挂号
       /// </summary>
       /// <param name="action"></param>
       /// <param name="message"></param>
       /// <returns></returns>
        public string bookOrder(string action, string message)
        {
            string result = "";
            string IsSendMobileSMS = "0";
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // The JSON keys become child elements of a generated Request element, so the XPath
                // reads below find top-level JSON properties such as HospitalMark.
                message=Json2Xml(message).InnerXml;
                xmlDoc.LoadXml(message);
                // HospitalMark, SourceID, ServiceDate, DepartmentCode, DoctorCode, StartTime,
                // EndTime, PatientName, Phone and CardNo are required; a missing one throws and
                // the caller gets 1111 with the exception text.
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string sourceID = xmlDoc.SelectSingleNode("//Request//SourceID").InnerText;
                string serviceDate = xmlDoc.SelectSingleNode("//Request//ServiceDate").InnerText;
                string departmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string doctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;
                string startTime = xmlDoc.SelectSingleNode("//Request//StartTime").InnerText;
                string endTime = xmlDoc.SelectSingleNode("//Request//EndTime").InnerText;
                string patientName = xmlDoc.SelectSingleNode("//Request//PatientName").InnerText;
                string phone = xmlDoc.SelectSingleNode("//Request//Phone").InnerText;
                string cardNo = xmlDoc.SelectSingleNode("//Request//CardNo").InnerText;
                string AppointmentSource = string.Empty;
                string recordId = string.Empty;
                string nCoV2019 = string.Empty;

                if (xmlDoc.SelectSingleNode("//Request//RecordId") != null
                   && xmlDoc.SelectSingleNode("//Request//RecordId").InnerText != "")
                    recordId = xmlDoc.SelectSingleNode("//Request//RecordId").InnerText;

                // IsSendMobileSMS keeps "0" and AppointmentSource stays empty when their nodes are
                // missing, because the null node's InnerText throws into the empty catch.
                try
                {
                    IsSendMobileSMS = xmlDoc.SelectSingleNode("//Request//IsSendMobileSMS").InnerText;
                }
                catch (Exception ex)
                {
                }
                try
                {
                    AppointmentSource = xmlDoc.SelectSingleNode("//Request//AppointmentSource").InnerText;
                }
                catch (Exception ex)
                {
                }
                 try
                {
                    if (xmlDoc.SelectSingleNode("//Request//nCoV2019") != null
                   && xmlDoc.SelectSingleNode("//Request//nCoV2019").InnerText != "")
                        nCoV2019 = xmlDoc.SelectSingleNode("//Request//nCoV2019").InnerText;
                }
                catch(Exception ex)
                {
                }
                // Sex defaults to "1" and CardCode to empty when absent. An empty CardCode later
                // picks the insert path for patients without a card.
                string sex = "1";
                if (xmlDoc.SelectSingleNode("//Request//Sex") != null)
                {
                    sex = xmlDoc.SelectSingleNode("//Request//Sex").InnerText;
                }
                string cardCode = "";
                if (xmlDoc.SelectSingleNode("//Request//CardCode") != null)
                {
                    cardCode = xmlDoc.SelectSingleNode("//Request//CardCode").InnerText;
                }


                ZYUtilTools.HISDataObj hisData = new ZYUtilTools.HISDataObj(System.DateTime.Now);
                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(hisData);
                // GetDeptNameByCode returns "id,name", split on the comma. A result without a
                // comma throws IndexOutOfRangeException and the request fails with 1111.
                string deptNameAndId = departmentBL.GetDeptNameByCode(departmentCode);
                string deptId = deptNameAndId.Split(',')[0];
                string deptName = deptNameAndId.Split(',')[1];
                //通过医生编码得医生ID和姓名
                string docIdAndDocName = departmentBL.GetDocIdByDocCode(doctorCode, deptId);
                // The doctor lookup likewise returns "id,name", searched within the department id
                // found above.
                string docSysId = docIdAndDocName.Split(',')[0];
                string docName = docIdAndDocName.Split(',')[1];
                // 通过科室 时段 起始时间 终止时间 获取时间点ID

                ZYHISBLLComm.ARS.AppointmentBL appointBll = new ZYHISBLLComm.ARS.AppointmentBL(hisData);
                // Looks up the time-point id for the doctor, department, start and end time and
                // date. An empty id skips the whole booking block, so result stays "" and the
                // caller gets 该时间段内无可用号源.
                string timeDianId = appointBll.GetTimeDianIdByDeptId(docSysId, deptId, startTime, endTime, serviceDate);

                // 通过时间点ID查询时间点
                string timeDian = "";
                // TIME_DIAN and ORDER_NO come from the first row for that id. If no row exists,
                // timeDian stays empty, and the later Substring(0, 5) needs at least five
                // characters.
                string showNo = "";
                if (timeDianId != "")
                {
                    ZYARSBLL.AppointmentDeptInfoBll apptimeBll = new ZYARSBLL.AppointmentDeptInfoBll(hisData);
                    DataSet timeSet = apptimeBll.SelectTimeInfo(timeDianId);
                    if (timeSet != null && timeSet.Tables.Count > 0)
                    {
                        if (timeSet.Tables[0] != null && timeSet.Tables[0].Rows.Count > 0)
                        {
                            timeDian = timeSet.Tables[0].Rows[0]["TIME_DIAN"].ToString();
                            showNo = timeSet.Tables[0].Rows[0]["ORDER_NO"].ToString();
                        }
                    }





                    //实体类传参 传参赋值
                    RegisterInfo info = new RegisterInfo();
                    info.IdCard = cardNo;       //身份证                  
                    info.DocId = docSysId;   //医生ID
                    info.RegisterTime = "51";  //类型为空,统一为预约进来的    
                    //预约时间
                    info.AppointTime = hisData.DateTimeNow;
                    info.AppointorMobile = phone;//预约人手机 
                    info.TimeDian = timeDian;
                    info.TimeDianId = timeDianId;
                    // The slot's full date and time is the service date text followed by a space
                    // and the time-point text, for example "yyyy-MM-dd" plus "08:30:00". That
                    // combined value is compared with the booking time and passed to the slot
                    // check.
                    info.RegisterTime2 = Convert.ToDateTime(serviceDate + " " + timeDian); //预约时间点
                    info.RelationShip = "0";

                    info.AppointTypeId = 0;
                    info.RegisterMobile = phone;
                    info.RegisterUnit = "";
                    info.RegisterPro = "";
                    info.RegisterBirth = "";
                        // A supplied AppointmentSource must be numeric, or int.Parse throws and
                        // the request fails. A missing one becomes 30.
                        if (AppointmentSource != "" && AppointmentSource != null)
                        {
                            info.AppointmentSource = int.Parse(AppointmentSource);
                        }
                        else
                        {
                            info.AppointmentSource = 30;
                        }

                    info.RegisterSex = sex;
                    info.RecordId = recordId;
                    // nCoV2019 defaults to "1" when the request leaves it out or sends it empty.
                    if (!string.IsNullOrEmpty(nCoV2019))
                    {
                        info.nCoV2019 = nCoV2019;
                    }
                    else
                    {
                        info.nCoV2019 = "1";
                    }

                    //对于有卡的时候检测卡是否存在
                    if (!string.IsNullOrEmpty(cardCode))
                    {
                        // Uses the inherited hisDataObj to look up the card. Exactly one row
                        // supplies OUT_PAT_ID; no row and more than one row each return an error
                        // response at once.
                        ZYARSBLL.PatAppointmentInfoBll card = new ZYARSBLL.PatAppointmentInfoBll(this.hisDataObj);
                        DataSet cardInfo = card.getInfoByCardId(cardCode);
                        if (cardInfo.Tables[0].Rows.Count == 1)
                        {
                           
                            info.OutPatId = cardInfo.Tables[0].Rows[0]["OUT_PAT_ID"].ToString();
                        }
                        else if(cardInfo.Tables[0].Rows.Count == 0)
                        {
                            Result.Append("<ResultCode>1111</ResultCode>");
                            Result.Append("<ResultMsg>没找到有效的就诊卡信息</ResultMsg>");
                            Result.Append("<OrderCode></OrderCode>");
                            Result.Append("<ServiceDate></ServiceDate>");
                            Result.Append("<RangeTime></RangeTime>");
                            Result.Append("<Fee></Fee>");
                            Result.Append("<Num></Num>");
                            Result.Append("<PatientName></PatientName>");
                            Result.Append("<CardNo></CardNo>");
                            Result.Append("<DepartmentName></DepartmentName>");
                            Result.Append("<DoctorName></DoctorName>");
                            // These early returns close the Response themselves and skip the
                            // shared closing tag at the end of the method.
                            Result.Append("</Response>");
                            return Result.ToString();
                        }else
                        {
                            Result.Append("<ResultCode>1111</ResultCode>");
                            Result.Append("<ResultMsg>存在同卡号的就诊卡</ResultMsg>");
                            Result.Append("<OrderCode></OrderCode>");
                            Result.Append("<ServiceDate></ServiceDate>");
                            Result.Append("<RangeTime></RangeTime>");
                            Result.Append("<Fee></Fee>");
                            Result.Append("<Num></Num>");
                            Result.Append("<PatientName></PatientName>");
                            Result.Append("<CardNo></CardNo>");
                            Result.Append("<DepartmentName></DepartmentName>");
                            Result.Append("<DoctorName></DoctorName>");
                            Result.Append("</Response>");
                            return Result.ToString();
                        }
                       
                    }
                    else
                    {
                        // Without a card, OutPatId is "-1", and the no-card insert path is used
                        // below.
                        info.OutPatId = "-1";
                    }

                    int AppointTypeId = -1;
                    info.RegisterName = patientName; 
                    //预约时间大于挂号时间,预约失败
                    if(info.AppointTime > info.RegisterTime2)
                    {
                        // Booking is refused when the current time is already later than the slot
                        // time, for example a booking at 10:05 for a 10:00 slot.
                        Result.Append("<ResultCode>1111</ResultCode>");
                        Result.Append("<ResultMsg>已过预约时间点，不可进行过点预约</ResultMsg>");
                        Result.Append("<OrderCode></OrderCode>");
                        Result.Append("<ServiceDate></ServiceDate>");
                        Result.Append("<RangeTime></RangeTime>");
                        Result.Append("<Fee></Fee>");
                        Result.Append("<Num></Num>");
                        Result.Append("<PatientName></PatientName>");
                        Result.Append("<CardNo></CardNo>");
                        Result.Append("<DepartmentName></DepartmentName>");
                        Result.Append("<DoctorName></DoctorName>");
                        Result.Append("<ShowNo></ShowNo>");
                        Result.Append("</Response>");
                        return Result.ToString();

                    }
                    if (hisData == null)
                    {
                        hisData = new HISDataObj(default(DateTime));
                    }
                    //切换医生的创建挂号员
                    Model.SystemUser currentSysUser = GetSysUserForHLHT(docSysId);
                    if (currentSysUser==null)
                    {
                        throw new Exception("获取工作人员系统账号信息模型失败！");
                    }
                    if (currentSysUser.IsInvalid)
                    {
                        throw new Exception("工作人员系统账号信息已经作废！");
                    }
                    // Changes the shared hisData to the doctor's hospital, department and user id
                    // before the booking objects below are built with it. departmentBL and
                    // appointBll already hold this same object.
                    hisData.HospitalId = currentSysUser.HospitalId;
                    hisData.DeptId = currentSysUser.DeptId;
                    hisData.UserSysId = docSysId;



                    //HLHT判断是否已经收集过号,如果有直接返回一样的之前的序列号
                    ZYARSBLL.PatAppointmentInfoBll patAppointBll = new ZYARSBLL.PatAppointmentInfoBll(hisData);
                    ZYARSBLL.ARS.FPatInfo pat = new ZYARSBLL.ARS.FPatInfo(hisData);

                    // When RecordId is given and a registration already exists for it and the card
                    // code, the stored order code is returned as success, and no second booking is
                    // inserted.
                    if (!string.IsNullOrEmpty(recordId))
                    {
                        string orderCode = patAppointBll.GetRegisterByRecordId(recordId, cardCode);
                        if (!string.IsNullOrEmpty(orderCode))
                        {
                            Result.Append("<ResultCode>0000</ResultCode>");
                            Result.Append("<ResultMsg>成功</ResultMsg>");
                            Result.Append("<OrderCode>" + orderCode + "</OrderCode>");
                            Result.Append("<ServiceDate>" + serviceDate + "</ServiceDate>");
                            Result.Append("<RangeTime>" + startTime + "-" + endTime + "</RangeTime>");
                            Result.Append("<Fee>0</Fee>");
                            Result.Append("<Num>诊号</Num>");
                            // Only PatientName and CardNo pass through SecurityElement.Escape
                            // here; the other values are appended as they are.
                            Result.Append("<PatientName>" + System.Security.SecurityElement.Escape(patientName) + "</PatientName>");
                            Result.Append("<CardNo>" + System.Security.SecurityElement.Escape(cardNo) + "</CardNo>");
                            Result.Append("<DepartmentName>" + deptName + "</DepartmentName>");
                            Result.Append("<DoctorName>" + docName + "</DoctorName>");
                            Result.Append("<ShowNo>" + showNo + "</ShowNo>");
                            Result.Append("</Response>");
                            return Result.ToString();
                        }
                    }
                    // Checks that the slot is genuinely bookable for this doctor, time point,
                    // card, id card and mobile. The last time argument is the first five
                    // characters of timeDian, for example "08:30" from "08:30:00".
                    bool checkIsTrue = patAppointBll.CheckTodayIsTrue("", info.DocId, info.RegisterTime2.ToString(), info.TimeDianId, cardCode, info.IdCard, info.RegisterMobile, 5, currentSysUser.DeptId, timeDian.Substring(0, 5), AppointTypeId);


                    
                    if (!checkIsTrue)//时段不真实则不预约
                    {
                        // A failed slot check leaves result empty, which produces the
                        // no-available-slot response below.
                        result = "";
                    }
                    else if (cardCode == "")
                    {
                        // An empty card code takes the no-card insert. Otherwise the card code is
                        // set on RegisterInfo first, and the card insert is used. Both get the SMS
                        // flag and the doctor's department.
                        result = pat.InsertPatInfoForUnHasCardForHLHT(info, IsSendMobileSMS, currentSysUser.DeptId);
                    }
                    else
                    {
                        info.RegisterCardId = cardCode;
                        result = pat.InsertPatInfoForHasCardForHLHT(info, IsSendMobileSMS, currentSysUser.DeptId);
                    }
                }



                if (result == "")
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>该时间段内无可用号源</ResultMsg>");
                    Result.Append("<OrderCode></OrderCode>");
                    Result.Append("<ServiceDate></ServiceDate>");
                    Result.Append("<RangeTime></RangeTime>");
                    Result.Append("<Fee></Fee>");
                    Result.Append("<Num></Num>");
                    Result.Append("<PatientName></PatientName>");
                    Result.Append("<CardNo></CardNo>");
                    Result.Append("<DepartmentName></DepartmentName>");
                    Result.Append("<DoctorName></DoctorName>");
                    Result.Append("<ShowNo></ShowNo>");
                }
                else
                {
                    // The insert result is pipe-separated. A first field of "1" means success and
                    // the second field is the order code, so "1|R100" gives OrderCode R100. Any
                    // other first field answers 失败.
                    if (result.Split('|')[0] == "1")
                    {
                        Result.Append("<ResultCode>0000</ResultCode>");
                        Result.Append("<ResultMsg>成功</ResultMsg>");
                        Result.Append("<OrderCode>" + result.Split('|')[1] + "</OrderCode>");
                        Result.Append("<ServiceDate>" + serviceDate + "</ServiceDate>");
                        Result.Append("<RangeTime>" + startTime + "-" + endTime + "</RangeTime>");
                        Result.Append("<RangeTime2>"+timeDian+"</RangeTime2>");
                        // Fee is always 0 and Num always the literal 诊号 in this response;
                        // RangeTime2 carries the time-point text.
                        Result.Append("<Fee>0</Fee>");
                        Result.Append("<Num>诊号</Num>");
                        Result.Append("<PatientName>" + System.Security.SecurityElement.Escape(patientName) + "</PatientName>");
                        Result.Append("<CardNo>" + System.Security.SecurityElement.Escape(cardNo) + "</CardNo>");
                        Result.Append("<DepartmentName>" + deptName + "</DepartmentName>");
                        Result.Append("<DoctorName>" + docName + "</DoctorName>");
                        Result.Append("<ShowNo>" + showNo + "</ShowNo>");
                    }
                    else
                    {
                        Result.Append("<ResultCode>1111</ResultCode>");
                        Result.Append("<ResultMsg>失败</ResultMsg>");
                        Result.Append("<OrderCode></OrderCode>");
                        Result.Append("<ServiceDate></ServiceDate>");
                        Result.Append("<RangeTime></RangeTime>");
                        Result.Append("<Fee></Fee>");
                        Result.Append("<Num></Num>");
                        Result.Append("<PatientName></PatientName>");
                        Result.Append("<CardNo></CardNo>");
                        Result.Append("<DepartmentName></DepartmentName>");
                        Result.Append("<DoctorName></DoctorName>");
                        Result.Append("<ShowNo></ShowNo>");
                    }
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append("<OrderCode></OrderCode>");
                Result.Append("<ServiceDate></ServiceDate>");
                Result.Append("<RangeTime></RangeTime>");
                Result.Append("<Fee></Fee>");
                Result.Append("<Num></Num>");
                Result.Append("<PatientName></PatientName>");
                Result.Append("<CardNo></CardNo>");
                Result.Append("<DepartmentName></DepartmentName>");
                Result.Append("<DoctorName></DoctorName>");
                Result.Append("<ShowNo></ShowNo>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

       /// <summary>
       /// 预约取消
       /// </summary>
       /// <param name="action"></param>
       /// <param name="message"></param>
       /// <returns></returns>
        public string cancelOrder(string action, string message)
        {
            string IsSendMobileSMS ="0";
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                message = Json2Xml(message).InnerXml;
                xmlDoc.LoadXml(message);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string orderCode = xmlDoc.SelectSingleNode("//Request//OrderCode").InnerText;
                try
                {
                    IsSendMobileSMS = xmlDoc.SelectSingleNode("//Request//IsSendMobileSMS").InnerText;
                }
                catch (Exception ex)
                {
                }
                // Every cancellation made here is recorded with reason "1".
                String cancelReason = "1";
                String errorMsg = "";
                ZYARSBLL.PatAppointmentInfoBll pat = new ZYARSBLL.PatAppointmentInfoBll(new ZYUtilTools.HISDataObj(System.DateTime.Now));
                
                // Success when the update returns true, or when it fails with exactly the message
                // 该预约记录已经作废！, so cancelling an already cancelled record again still answers 0000.
                // The || only inspects errorMsg after the update has filled it.
                if (pat.UpdateAppointForHLHT(IsSendMobileSMS, orderCode, cancelReason, ref errorMsg) || errorMsg == "该预约记录已经作废！")
                {
                     Result.Append("<ResultCode>0000</ResultCode>");
                    Result.Append("<ResultMsg>成功</ResultMsg>");
                    Result.Append("<OrderCode>" + orderCode + "</OrderCode>");
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    // The business layer's error text follows the word 失败 in ResultMsg, and
                    // OrderCode is left empty.
                    Result.Append("<ResultMsg>失败" + errorMsg + "</ResultMsg>");
                    Result.Append("<OrderCode></OrderCode>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append("<OrderCode></OrderCode>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

       /// <summary>
       /// 预约状态
       /// </summary>
       /// <param name="action"></param>
       /// <param name="message"></param>
       /// <returns></returns>
        public string queryOrdersStatus(string action, string message)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            // The inherited hisDataObj must be set here, because FaceOutWatchSchedule and the
            // overdue check below both use it.
            if (hisDataObj == null)
            {
                hisDataObj = new ZYUtilTools.HISDataObj(System.DateTime.Now);
            }
            try
            {
                message = Json2Xml(message).InnerXml;
                xmlDoc.LoadXml(message);
                // HospitalMark, StartDate, EndDate, DateFlag, OrderCode, PatientName, Phone and
                // CardNo must all be present, even if empty; CardCode is optional.
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string startDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string endDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string dateFlag = xmlDoc.SelectSingleNode("//Request//DateFlag").InnerText;
                string orderCode = xmlDoc.SelectSingleNode("//Request//OrderCode").InnerText;
                string patientName = xmlDoc.SelectSingleNode("//Request//PatientName").InnerText;
                string phone = xmlDoc.SelectSingleNode("//Request//Phone").InnerText;
                string cardNo = xmlDoc.SelectSingleNode("//Request//CardNo").InnerText;

                string cardCode = "";
                if (GetXmlNodeForHLHT(xmlDoc, "Request", "CardCode") != null)
                {
                    cardCode = xmlDoc.SelectSingleNode("//Request//CardCode").InnerText;
                }

                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(new ZYUtilTools.HISDataObj(System.DateTime.Now));

                #region "添加状态的查询"
                ZYARSBLL.COMM.FaceOutWatchSchedule faceOutWatchSchedule = new ZYARSBLL.COMM.FaceOutWatchSchedule(this.hisDataObj);
                DataSet dsTime = faceOutWatchSchedule.GetAllTimes();
                // Chooses the first cycle, in table order, whose CYCLE_END text sorts after
                // StartDate's time of day. For example StartDate at 10:15:00 picks the first cycle
                // ending after "10:15:00"; with no match cycleId stays 0. Unlike
                // queryAppointTimes, this does not filter on FLAG_INVALID.
                string serviceTime = Convert.ToDateTime(startDate).ToString("HH:mm:ss");
                DataTable tableTime = dsTime.Tables[0];
                List<decimal> cycles = (from q in tableTime.AsEnumerable() where q["CYCLE_END"].ToString().CompareTo(serviceTime) > 0 select Convert.ToDecimal(q["CYCLE_ID"])).ToList();
                decimal cycleId = 0;
                if (cycles.Count > 0)
                {
                    cycleId = cycles[0];
                } 
                #endregion


                DataSet ds = departmentBL.GetOrdersStatus(hospitalMark, startDate, endDate, dateFlag, orderCode, patientName, phone, cardNo, cardCode, cycleId);
                //取超时时间
                double AppointPatWaitTime = Convert.ToInt32(Common.ConfigMZYSZ.GetConfigValueForValue("AppointPatOutCall", "AppointPatWaitTime"));

                if (ds != null && ds.Tables.Count > 0)
                {
                    Result.Append("<ResultCode>0000</ResultCode>");
                    Result.Append("<ResultMsg>成功</ResultMsg>");

                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        Result.Append(@"<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        Result.Append("<OrderInfos>");

                        foreach (DataRow item in ds.Tables[0].Rows)
                        {
                            // REGISTER_TIME2 is the appointment slot time; it is shown as
                            // StartDate and used for the overdue test.
                            DateTime dt = DateTime.Parse(item["REGISTER_TIME2"].ToString());
                            string orderState = item["ORDER_STATE"].ToString();

                            Result.Append("<OrderInfo>");
                            Result.Append("<OrderCode>" + item["REGISTER_ID"].ToString() + "</OrderCode>");
                            Result.Append("<StartDate>" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "</StartDate>");
                            Result.Append("<EndDate></EndDate>");
                            Result.Append("<SessionCode>" + item["TIMEPERIOD"].ToString() + "</SessionCode>");
                            Result.Append("<StartTime>" + Convert.ToDateTime(item["TIME_DIAN"].ToString()).ToString("HH:mm:ss") + "</StartTime>");
                            Result.Append("<EndTime></EndTime>");
                            Result.Append("<OrderDate>" + Convert.ToDateTime(item["APPOINT_TIME"].ToString()).ToString("yyyy-MM-dd HH:mm:ss") + "</OrderDate>");
                            Result.Append("<DepartmentCode>" + item["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            Result.Append("<DepartmentName>" + item["DEPT_NAME"].ToString() + "</DepartmentName>");
                            Result.Append("<DoctorCode>" + item["USER_CODE"].ToString() + "</DoctorCode>");
                            Result.Append("<DoctorName>" + item["DOC_NAME"].ToString() + "</DoctorName>");
                            Result.Append("<RegFee>" + item["PRICE_SECOND"].ToString() + "</RegFee>");
                            Result.Append("<PatientName>" + item["REGISTER_NAME"].ToString() + "</PatientName>");
                            Result.Append("<Phone>" + item["MOBILE"].ToString() + "</Phone>");
                            Result.Append("<OrderStatus>" + orderState + "</OrderStatus>");
                            // These two values keep a space before their closing tags.
                            Result.Append("<RegisterClassId>" + item["REGISTER_CLASS_ID"].ToString() + " </RegisterClassId>");
                            Result.Append("<RegisterClassName>" + item["REGISTER_CLASS_NAME"].ToString() + " </RegisterClassName>");
               
                            // State "0" is overdue when the slot is older than now minus the wait.
                            // With a 30-minute wait at 10:00, a 09:20 slot gives 超期 and a 09:40
                            // slot gives 预约. State "1" gives 已就诊, "2" gives 作废, and any other
                            // state writes no AppointStatus element.
                            if (orderState == "0")
                            {
                                if (dt < hisDataObj.DateTimeNow.AddMinutes(-AppointPatWaitTime))
                                {
                                    Result.Append("<AppointStatus>超期</AppointStatus>");
                                }
                                else
                                {
                                    Result.Append("<AppointStatus>预约</AppointStatus>");
                                }
                            }
                            else if (orderState == "1")
                            {
                                Result.Append("<AppointStatus>已就诊</AppointStatus>");
                            }
                            else if (orderState == "2")
                            {
                                Result.Append("<AppointStatus>作废</AppointStatus>");
                            }
                            else
                            {

                            }
                        
                            Result.Append("</OrderInfo>");
                            
                        }
                        Result.Append("</OrderInfos>");
                    }
                    else
                    {
                        // An empty result still holds one empty OrderInfo inside OrderInfos, while
                        // the catch path writes OrderInfos with no child at all.
                        Result.Append(@"<CycleNum>0</CycleNum>");
                        Result.Append("<OrderInfos>");
                        Result.Append("<OrderInfo>");

                        Result.Append("</OrderInfo>");
                        Result.Append("</OrderInfos>");
                    }
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>失败</ResultMsg>");
                    Result.Append(@"<CycleNum>0</CycleNum>");
                    Result.Append("<OrderInfos>");
                    Result.Append("<OrderInfo>");

                    Result.Append("</OrderInfo>");
                    Result.Append("</OrderInfos>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<OrderInfos>");

                Result.Append("</OrderInfos>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

        /// <summary>
        /// 查询停诊队列
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string queryStopSchedules(string InValue)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string startDate = xmlDoc.SelectSingleNode("//Request//StartDate").InnerText;
                string endDate = xmlDoc.SelectSingleNode("//Request//EndDate").InnerText;
                string sessionCode = xmlDoc.SelectSingleNode("//Request//SessionCode").InnerText;
                string departmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string doctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;

                Result.Append("<ResultCode>0000</ResultCode>");
                Result.Append("<ResultMsg>无停诊功能</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<Schedules>");

                Result.Append("</Schedules>");
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<Schedules>");

                Result.Append("</Schedules>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

        /// <summary>
        /// 查询科室的医生
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string queryDoctors(string InValue)
        {
            StringBuilder Result = new StringBuilder();
            Result.Append(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes"" ?>");
            Result.Append("<Response>");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(InValue);
                string hospitalMark = xmlDoc.SelectSingleNode("//Request//HospitalMark").InnerText;
                string departmentCode = xmlDoc.SelectSingleNode("//Request//DepartmentCode").InnerText;
                string doctorCode = xmlDoc.SelectSingleNode("//Request//DoctorCode").InnerText;

                Common.DEPT.DepartmentBL departmentBL = new Common.DEPT.DepartmentBL(new ZYUtilTools.HISDataObj(System.DateTime.Now));
                
                DataSet ds = departmentBL.GetDoctors(hospitalMark, departmentCode, doctorCode);
                if (ds != null && ds.Tables.Count > 0)
                {
                    Result.Append("<ResultCode>0000</ResultCode>");
                    Result.Append("<ResultMsg>成功</ResultMsg>");

                    if (ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                    {
                        Result.Append(@"<CycleNum>" + ds.Tables[0].Rows.Count + "</CycleNum>");
                        Result.Append("<Doctors>");

                        foreach (DataRow item in ds.Tables[0].Rows)
                        {
                            Result.Append("<Doctor>");

                            Result.Append("<DoctorCode>" + item["USER_CODE"].ToString() + "</DoctorCode>");
                            Result.Append("<DoctorName>" + item["DOC_NAME"].ToString() + "</DoctorName>");
                            Result.Append("<DepartmentCode>" + item["DEPT_CODE"].ToString() + "</DepartmentCode>");
                            Result.Append("<DepartmentName>" + item["DEPT_NAME"].ToString() + "</DepartmentName>");
                            Result.Append("<DoctorDesc>" + item["DOC_DESCRIPTION"].ToString() + "</DoctorDesc>");
                            Result.Append("<DoctorTitle>" + item["POST_TITLE_NAME"].ToString() + "</DoctorTitle>");
                            // DoctorSpec here comes from DOC_SUMMARY, while querySchedules fills
                            // DoctorSpec from USER_SPECIALTY.
                            Result.Append("<DoctorSpec>" + item["DOC_SUMMARY"].ToString() + "</DoctorSpec>");
                            // DoctorImg is always the literal 无.
                            Result.Append("<DoctorImg>无</DoctorImg>");
                            Result.Append("<DoctorGender>" + item["SEX_ID"].ToString() + "</DoctorGender>");
                            Result.Append("<PhoneNum>" + item["PHONE_NUM"].ToString() + "</PhoneNum>");

                            Result.Append("</Doctor>");
                        }

                        Result.Append("</Doctors>");
                    }
                    else
                    {
                        Result.Append(@"<CycleNum>0</CycleNum>");
                        Result.Append("<Doctors>");

                        Result.Append("</Doctors>");
                    }
                }
                else
                {
                    Result.Append("<ResultCode>1111</ResultCode>");
                    Result.Append("<ResultMsg>失败</ResultMsg>");
                    Result.Append(@"<CycleNum>0</CycleNum>");
                    Result.Append("<Doctors>");

                    Result.Append("</Doctors>");
                }
            }
            catch (Exception ex)
            {
                Result.Append("<ResultCode>1111</ResultCode>");
                Result.Append("<ResultMsg>" + ex.Message + "</ResultMsg>");
                Result.Append(@"<CycleNum>0</CycleNum>");
                Result.Append("<Doctors>");

                Result.Append("</Doctors>");
            }
            Result.Append("</Response>");
            return Result.ToString();
        }

        #endregion
        #region "XML节点读取"
        /// <summary>
        /// Reads the text of a node at the absolute path /root/node, which only matches a direct
        /// child of the root element. A missing node makes InnerText throw a
        /// NullReferenceException.
        /// </summary>
        private string GetXmlNodeValue(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            string data = "";
            data = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName ?? "").InnerText;
            return data;
        }
        /// <summary>
        /// Returns the node at /root/node or null, and callers use it as an existence check. Any
        /// exception from SelectSingleNode, such as an invalid XPath built from the names, is also
        /// turned into null.
        /// </summary>
        private XmlNode GetXmlNodeForHLHT(XmlDocument xmlDoc, string rootName, string nodeName)
        {
            XmlNode data = null;
            try
            {
                data = xmlDoc.SelectSingleNode("/" + rootName + "/" + nodeName ?? "");
            }
            catch
            {
                data = null;
            }
            return data;
        }
        #endregion
        /// <summary>
        /// Builds a random string of length characters, each taken from the 36 digits and
        /// upper-case letters. For example length 6 gives six characters from 0-9 and A-Z; a length
        /// of zero or less gives an empty string.
        /// </summary>
        public static string str(int length, bool sleep)
        {
            if (sleep)
            {
                // The optional 3 ms pause moves the clock on before the seed is read below,
                // because the seed comes from the current time.
                Thread.Sleep(3);
            }
            char[] source = {

                        '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A',

                        'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L',

                        'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W',

                        'X', 'Y', 'Z'
                 };
            string result = "";
            int n = source.Length;
            // The unchecked cast keeps the low 32 bits of the tick count and ~ flips them. Two
            // calls that read the same tick get the same seed and therefore the same string.
            Random rd = new Random(~unchecked((int)DateTime.Now.Ticks));
            for (int i = 0; i < length; i++)
            {
                int rdGet = rd.Next(0, n);
                result += source[rdGet];
            }
            return result;
        }

        /// <summary>
        /// Same as str(length, false): no pause before seeding.
        /// </summary>
        public static string str(int length)
        {
            return str(length, false);
        }

        /// <summary>
        /// JSON字符串转XML文档
        /// </summary>
        /// <param name="sJson">JSON字符串</param>
        /// <returns>XML文档</returns>
        public XmlDocument Json2Xml(string sJson)
        {
            // DeserializeObject returns Dictionary<string, object> for a JSON object. A top-level
            // array or scalar makes this cast throw, and the calling endpoint answers 1111 with
            // the message.
            JavaScriptSerializer JSserializer = new JavaScriptSerializer();
            Dictionary<string, object> Result = (Dictionary<string, object>)JSserializer.DeserializeObject(sJson);

            XmlDocument xmlDoc = new XmlDocument();//创建XML文档
            // The declaration names gb2312 with standalone yes. Callers read InnerXml, which
            // includes the declaration, and load that string into a new document.
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "gb2312", "yes");//创建XML文档描述
            xmlDoc.InsertBefore(xmldecl, xmlDoc.DocumentElement); //在XML最前面插入描述
            XmlElement root = xmlDoc.CreateElement("Request");//根元素
            xmlDoc.AppendChild(root);//将元素添加到文档
            foreach (KeyValuePair<string, object> kv in Result)
            {
                // Each top-level key becomes an element under Request. For example
                // {"HospitalMark":"H1","Patient":{"Name":"A"}} yields
                // <Request><HospitalMark>H1</HospitalMark><Patient><Name>A</Name></Patient></Request>.
                // A key that is not a valid XML name makes CreateElement throw.
                XmlElement item = xmlDoc.CreateElement(kv.Key);//第2级节点
                KeyValue2Xml(item, kv);
                root.AppendChild(item);
            }
            return xmlDoc;
        }
        private static void KeyValue2Xml(XmlElement node, KeyValuePair<string, object> Source)
        {

            // A JSON null becomes an empty string and so produces an empty element.
            object value = Source.Value ?? "";
            // The exact type test matches the Dictionary<string, object> that JavaScriptSerializer
            // produces for nested objects; each entry becomes a child element, filled recursively.
            if (value.GetType() == typeof(Dictionary<string, object>))
            {
                foreach (KeyValuePair<string, object> kv in value as Dictionary<string, object>)
                {
                    XmlElement item = node.OwnerDocument.CreateElement(kv.Key);//第3级节点
                    KeyValue2Xml(item, kv);
                    node.AppendChild(item);
                }
            }
            else if (value.GetType() == typeof(object[]))
            {
                // Each array element becomes an Item child, filled by the same recursion, so [1,2]
                // under Ids gives <Ids><Item>1</Item><Item>2</Item></Ids>.
                object[] o = value as object[];
                for (int i = 0; i < o.Length; i++)
                {
                    XmlElement item = node.OwnerDocument.CreateElement("Item");
                    KeyValuePair<string, object> kv = new KeyValuePair<string, object>("Item", o[i]);
                    KeyValue2Xml(item, kv);
                    node.AppendChild(item);
                }
            }
            else
            {
                // Any other value is written as its ToString text, so JSON true becomes "True" and
                // a number becomes its .NET text form.
                XmlText text = node.OwnerDocument.CreateTextNode(value.ToString());
                node.AppendChild(text);
            }
        }
    }
}
