/*
 * Answers XML requests whose root element is interface. It serves department and doctor schedules
 * for the next seven days, a schedule's time points, card-less booking, cancellation and a
 * patient's queue positions. Each public method parses the request with Load, reads child values
 * with Field, queries the booking BLLs or the database, and wraps the rows built by Row in the
 * envelope from Answer. Refusals go out through Fail with code 1, but a missing field or a value
 * that will not convert throws instead of answering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using Common;
using Model.AppointmentRegister;
using ZYARSBLL.ARS;
using ZYUtilTools;

namespace ZYARSBLL.ServiceForWisdomHealth
{
    /// <summary>
    /// 智慧健康接口：&lt;interface&gt;&lt;funcode&gt;…&lt;/funcode&gt;…&lt;/interface&gt;
    /// </summary>
    public class ServiceForWisdomHealthBL : AbstractBLL
    {
        public ServiceForWisdomHealthBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 100101 七日内有排班的科室（hospitalid）：每个科室、日期、诊次一行，count 为剩余号数
        /// </summary>
        public string getDeptInfoWithscheduled(string inValue)
        {
            XmlDocument req = Load(inValue);
            string hosId = Field(req, "hospitalid");
            AppointmentDeptInfoBll bll = new AppointmentDeptInfoBll(hisDataObj);
            StringBuilder rows = new StringBuilder();
            // The window runs from the context's current time to seven days later, and each result
            // row is one department, date and session.
            foreach (DataRow item in bll.GetCanAppointmentDepts(hosId, hisDataObj.DateTimeNow, hisDataObj.DateTimeNow.AddDays(7)).Tables[0].Rows)
            {
                // Example of count: COUNTS 20 with 3 appointments found for that session's period
                // gives 17. Booked is called once per row, with an empty doctor id.
                rows.Append(Row("dept", "deptid", item["DEPT_ID"], "deptcode", item["DEPT_CODE"], "deptname", item["DEPT_NAME"], "parentdeptid", item["PARENT_DEPT_ID"],
                    "workdate", item["WORK_DATE"], "begintime", item["CYCLE_START"], "endtime", item["CYCLE_END"],
                    "count", Convert.ToDecimal(item["COUNTS"]) - Booked(bll, hosId, item, item["DEPT_ID"].ToString(), "").Rows.Count));
            }
            return Answer(rows.ToString());
        }

        /// <summary>
        /// 100102 科室（hospitalid、deptid）七日内有排班的医生：每个排班一行，count 为剩余号数
        /// </summary>
        public string getDocInfoWithscheduledByDeptId(string inValue)
        {
            XmlDocument req = Load(inValue);
            string hosId = Field(req, "hospitalid");
            string deptId = Field(req, "deptid");
            AppointmentDeptInfoBll bll = new AppointmentDeptInfoBll(hisDataObj);
            StringBuilder rows = new StringBuilder();
            // Doctors are fetched for the whole hospital and then narrowed to the requested
            // department here, by string comparison.
            foreach (DataRow item in bll.GetCanAppointmentDocs(hosId, hisDataObj.DateTimeNow, hisDataObj.DateTimeNow.AddDays(7)).Tables[0].Rows)
            {
                if (item["DEPT_ID"].ToString() != deptId)
                {
                    continue;
                }
                rows.Append(Row("doc", "docid", item["DOC_ID"], "docname", item["DOC_NAME"], "title", item["POST_TITLE_NAME"], "level", item["USER_LEVEL"],
                    "workdate", item["WORK_DATE"], "begintime", item["CYCLE_START"], "endtime", item["CYCLE_END"], "scheduleid", item["WATCH_SCHEDULE_ID"],
                    "count", Convert.ToDecimal(item["COUNTS"]) - Booked(bll, hosId, item, deptId, item["DOC_ID"].ToString()).Rows.Count));
            }
            return Answer(rows.ToString());
        }

        /// <summary>
        /// 100103 医生（hospitalid、deptid、docid）某日（workdate）各排班的全部时点，按时间排序；
        /// state 0 空闲，1 已预约（已预约的时点无 timedianid）
        /// </summary>
        public string getDocInfoWithscheduledByDeptIdAndDocId(string inValue)
        {
            XmlDocument req = Load(inValue);
            string hosId = Field(req, "hospitalid");
            string deptId = Field(req, "deptid");
            string docId = Field(req, "docid");
            DateTime workDate = Convert.ToDateTime(Field(req, "workdate"));
            AppointmentDeptInfoBll bll = new AppointmentDeptInfoBll(hisDataObj);
            List<string[]> points = new List<string[]>();
            // Start and end are the same day, so only schedules on workdate are considered; rows
            // for other departments or doctors are skipped.
            foreach (DataRow item in bll.GetCanAppointmentDocs(hosId, workDate, workDate).Tables[0].Rows)
            {
                if (item["DEPT_ID"].ToString() != deptId || item["DOC_ID"].ToString() != docId)
                {
                    continue;
                }
                string sid = item["WATCH_SCHEDULE_ID"].ToString();
                // Free points carry their AUTO_ID so the caller can book them, and they get state
                // 0.
                foreach (DataRow free in bll.QueryNumbers(sid).Tables[0].Rows)
                {
                    points.Add(new[] { Convert.ToDateTime(free["TIME_DIAN"]).ToString("HH:mm:ss"), sid, free["AUTO_ID"].ToString(), "0" });
                }
                // Taken points come from appointments rather than from TIME_DIAN, so they carry
                // the register time, no point id, and state 1.
                foreach (DataRow taken in Booked(bll, hosId, item, deptId, docId).Rows)
                {
                    points.Add(new[] { Convert.ToDateTime(taken["REGISTER_TIME"]).ToString("HH:mm:ss"), sid, "", "1" });
                }
            }
            // Times are fixed-width HH:mm:ss strings, so string order matches clock order; for
            // example, 08:30:00 sorts before 09:00:00. OrderBy is stable, so equal times keep
            // their insertion order.
            return Answer(string.Concat(points.OrderBy(p => p[0]).Select(p => Row("timedian", "scheduleid", p[1], "timedianid", p[2], "time", p[0], "state", p[3]))));
        }

        /// <summary>
        /// 100104 排班（scheduleid）的空闲时点
        /// </summary>
        public string getDocTimeDianInfoCanUseDetails(string inValue)
        {
            XmlDocument req = Load(inValue);
            // The scheduleid text is passed on as it is, and a null data set is reported as no
            // such schedule.
            DataSet free = new AppointmentDeptInfoBll(hisDataObj).QueryNumbers(Field(req, "scheduleid"));
            if (free == null)
            {
                return Fail("未获取到相应排班");
            }
            return Answer(string.Concat(free.Tables[0].Rows.Cast<DataRow>().Select(r => Row("timedian", "timedianid", r["AUTO_ID"], "time", Convert.ToDateTime(r["TIME_DIAN"]).ToString("HH:mm:ss")))));
        }

        /// <summary>
        /// 100105 无卡预约时点（docid、timedianid、workdate、patname、idcard、phone），返回 registerid
        /// </summary>
        public string appointment(string inValue)
        {
            XmlDocument req = Load(inValue);
            // Only the request fields and AppointTime are set before validation; RegisterTime2 is
            // filled in after validation passes.
            RegisterInfo info = new RegisterInfo();
            info.DocId = Field(req, "docid");
            info.TimeDianId = Field(req, "timedianid");
            info.RegisterName = Field(req, "patname");
            info.IdCard = Field(req, "idcard");
            info.RegisterMobile = Field(req, "phone");
            info.AppointTime = hisDataObj.DateTimeNow;
            string workDate = Field(req, "workdate");
            FPatInfo dal = new FPatInfo(hisDataObj);
            string err = "";
            // The validator receives the same data-access object that later does the insert, and
            // its error text is returned unchanged.
            if (!new BDataEffectivenessValidationFace(hisDataObj).checkDataEffectivenessValidation(dal, "2", info, ref err))
            {
                return Fail(err);
            }
            // Joins the request's workdate with the point's TIME_DIAN, so a workdate and 08:30:00
            // give that day at 08:30. An unknown timedianid leaves no rows, and Rows[0] then
            // throws.
            info.RegisterTime2 = Convert.ToDateTime(workDate + " " + new AppointmentDeptInfoBll(hisDataObj).SelectTimeInfo(info.TimeDianId).Tables[0].Rows[0]["TIME_DIAN"]);
            // An empty string from the insert means no register was written, and it is reported as
            // no free number.
            if (dal.InsertPatInfoForUnHasCard(info, "0", "") == "")
            {
                return Fail("该时间段内无可用号源");
            }
            // The registerid is read from info after the insert call.
            return Answer(Row("register", "registerid", info.RegisterId));
        }

        /// <summary>
        /// 100107 取消预约（registerid）
        /// </summary>
        public string cancelAppointment(string inValue)
        {
            XmlDocument req = Load(inValue);
            string err = "";
            // The cancel operator is recorded as "1". UpdateAppoint's message (not found, already
            // void or already visited) becomes the failure text.
            if (!new PatAppointmentInfoBll(hisDataObj).UpdateAppoint("0", Field(req, "registerid"), "1", ref err))
            {
                return Fail(err);
            }
            return Answer("");
        }

        /// <summary>
        /// 100109 患者（hospitalid、idcard）今日起未就诊的预约及排队位置：同一排班中排在其前面的未就诊预约数加一
        /// </summary>
        public string GetMzQueue(string inValue)
        {
            XmlDocument req = Load(inValue);
            // QUEUE counts the unvisited appointments on the same schedule whose point sorts
            // earlier, by TIME_DIAN and then AUTO_ID, and adds one. For example, unvisited
            // bookings at 08:00 and 08:30 on one schedule get 1 and 2; voiding the 08:00 booking
            // moves the 08:30 one to 1. Only unvisited appointments from midnight today onward are
            // listed, in order of visit time.
            DataSet ds = Transfer.Query(@"SELECT R.REGISTER_ID, R.REGISTER_NAME, D.DEPT_NAME, U.USER_NAME AS DOC_NAME, TO_CHAR(R.REGISTER_TIME2, 'YYYY-MM-DD HH24:MI:SS') AS REGISTER_TIME,
                    (SELECT COUNT(*) + 1 FROM MASSUN.REGISTER R2 JOIN MASSUN.TIME_DIAN T2 ON T2.AUTO_ID = R2.TIME_DIAN_ID
                        WHERE T2.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID AND R2.ORDER_STATE = '0' AND (T2.TIME_DIAN, T2.AUTO_ID) < (T.TIME_DIAN, T.AUTO_ID)) AS QUEUE
                FROM MASSUN.REGISTER R
                JOIN MASSUN.TIME_DIAN T ON T.AUTO_ID = R.TIME_DIAN_ID
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = R.DOC_ID
                WHERE R.HOSPITAL_ID = @p0 AND R.ID_CARD = @p1 AND R.ORDER_STATE = '0' AND R.REGISTER_TIME2 >= CURRENT_DATE
                ORDER BY R.REGISTER_TIME2", Field(req, "hospitalid"), Field(req, "idcard"));
            return Answer(string.Concat(ds.Tables[0].Rows.Cast<DataRow>().Select(r => Row("register", "registerid", r["REGISTER_ID"], "patname", r["REGISTER_NAME"],
                "deptname", r["DEPT_NAME"], "docname", r["DOC_NAME"], "registertime", r["REGISTER_TIME"], "queue", r["QUEUE"]))));
        }

        /// <summary>
        /// 记录一条接口错误日志
        /// </summary>
        public void AddErrorLog(string request, string response, string other, string funCode, string message)
        {
            // The arguments are bound in a different order from their names in the call: funCode,
            // message, request and response fill FUN_NAME, MESSAGE, REQUEST and RESPONSE, and
            // CLASS_NAME is fixed.
            Write("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME, CLASS_NAME, MESSAGE, REQUEST, RESPONSE) VALUES (@p0, 'ServiceForWisdomHealthBL', @p1, @p2, @p3)", funCode, message, request, response);
        }

        /// <summary>
        /// 排班行（WORK_DATE、CYCLE_START、CYCLE_END）时段内未作废的预约
        /// </summary>
        private static DataTable Booked(AppointmentDeptInfoBll bll, string hosId, DataRow item, string deptId, string docId)
        {
            // Example period: a row with CYCLE_START 08:00 and CYCLE_END 12:00 searches its
            // WORK_DATE from 08:00 to 12:00. Both ends are parsed from concatenated text, so a
            // value that does not parse throws.
            string date = item["WORK_DATE"] + " ";
            return bll.GetAppRecord(hosId, deptId, docId, Convert.ToDateTime(date + item["CYCLE_START"]), Convert.ToDateTime(date + item["CYCLE_END"]), false).Tables[0];
        }

        /// <summary>
        /// 请求节点 /interface/name 的值，缺少时抛出异常
        /// </summary>
        private static string Field(XmlDocument req, string name)
        {
            // A missing node makes SelectSingleNode return null and the InnerText access throw
            // NullReferenceException; an empty element yields "".
            return req.SelectSingleNode("/interface/" + name).InnerText;
        }

        private static XmlDocument Load(string inValue)
        {
            XmlDocument req = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities that the request
            // refers to.
            req.XmlResolver = null;
            req.LoadXml(inValue);
            return req;
        }

        /// <summary>
        /// 一行：&lt;name&gt;&lt;字段&gt;值&lt;/字段&gt;…&lt;/name&gt;，参数为字段名与值交替
        /// </summary>
        private static string Row(string name, params object[] fields)
        {
            // Element names are written as given, and only values are escaped; null becomes ""
            // through Convert.ToString. Arguments must come in pairs, because an odd count makes
            // fields[i + 1] throw. For example, Row("register", "registerid", 5) gives
            // <register><registerid>5</registerid></register>.
            StringBuilder row = new StringBuilder("<" + name + ">");
            for (int i = 0; i < fields.Length; i += 2)
            {
                row.Append("<" + fields[i] + ">" + SecurityElement.Escape(Convert.ToString(fields[i + 1])) + "</" + fields[i] + ">");
            }
            return row.Append("</" + name + ">").ToString();
        }

        /// <summary>
        /// 应答：code 0 成功带各行，code 1 带失败原因
        /// </summary>
        private static string Answer(string rows, string code = "0", string message = "成功")
        {
            // Rows are inserted as they are because Row has already escaped their values; only
            // message is escaped here.
            return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><interface><code>" + code + "</code><message>" + SecurityElement.Escape(message) + "</message>" + rows + "</interface>";
        }

        private static string Fail(string message)
        {
            // Failure answers carry a code and a message but no rows.
            return Answer("", "1", message);
        }
    }
}
