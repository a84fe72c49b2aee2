/*
 * Queries behind online booking. They cover schedules per department or per doctor, booking
 * records, the free slots of one schedule and slot details, plus pass-through config access. Each
 * method is a single read. An empty hosId, deptId or docId turns that filter off. Hospitals are
 * matched by ID here, not by mark.
 */
using System;
using System.Data;
using System.Xml;
using Common;
using Common.DataBase;
using ZYUtilTools;

namespace ZYARSBLL
{
    /// <summary>
    /// 可预约科室、医生、号源与预约记录
    /// </summary>
    public class AppointmentDeptInfoBll : AbstractBLL
    {
        public AppointmentDeptInfoBll(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 配置表中一个配置名的XML文档，不存在返回 null
        /// </summary>
        public XmlDocument GetConfig(string tableName, string configName)
        {
            // Follows the same table-name rule as DataBaseInfo.GetConfig: an unknown name throws
            // ArgumentException.
            return DataBaseInfo.GetConfig(tableName, configName);
        }

        /// <summary>
        /// 日期范围内未作废医生与科室的排班，每个科室、日期、诊次一行，COUNTS 为限号数之和
        /// </summary>
        public DataSet GetCanAppointmentDepts(string hosId, DateTime dateFrom, DateTime dateTo)
        {
            // Rows are grouped per department, day and cycle. Two doctors of one department in the
            // same cycle therefore give one row, and limits of 10 and 15 give COUNTS 25.
            // PostgreSQL allows selecting the other department and cycle columns only because
            // DEPT_ID and CYCLE_ID are primary keys.
            return Transfer.Query(@"SELECT D.DEPT_ID, D.DEPT_CODE, D.DEPT_NAME, D.DEPT_CLASS_ID, D.PARENT_DEPT_ID, TO_CHAR(W.WORK_DATE, 'YYYY-MM-DD') AS WORK_DATE,
                    C.CYCLE_START::TEXT AS CYCLE_START, C.CYCLE_END::TEXT AS CYCLE_END, SUM(W.APPOINTMENT_LIMITS) AS COUNTS
                FROM MASSUN.WATCH_SCHEDULE W
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = W.USER_SYS_ID
                JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID
                WHERE (@p0 = '' OR D.HOSPITAL_ID = @p0) AND NOT D.FLAG_INVALID AND NOT U.FLAG_INVALID AND W.WORK_DATE BETWEEN @p1::DATE AND @p2::DATE
                GROUP BY D.DEPT_ID, W.WORK_DATE, C.CYCLE_ID
                ORDER BY D.DEPT_CODE, W.WORK_DATE, C.CYCLE_START", hosId, dateFrom, dateTo);
        }

        /// <summary>
        /// 日期范围内未作废医生与科室的排班，每个排班一行，COUNTS 为限号数
        /// </summary>
        public DataSet GetCanAppointmentDocs(string hosId, DateTime dateFrom, DateTime dateTo)
        {
            // COUNTS is the raw limit, not the number left. WATCH_SCHEDULE_ID is the value
            // QueryNumbers takes.
            return Transfer.Query(@"SELECT U.USER_SYS_ID AS DOC_ID, U.USER_NAME AS DOC_NAME, U.USER_LEVEL_ID, U.USER_LEVEL, U.POST_TITLE_NAME, U.POST_TITLE_ID,
                    D.DEPT_ID, D.DEPT_NAME, TO_CHAR(W.WORK_DATE, 'YYYY-MM-DD') AS WORK_DATE, C.CYCLE_START::TEXT AS CYCLE_START, C.CYCLE_END::TEXT AS CYCLE_END,
                    W.APPOINTMENT_LIMITS AS COUNTS, W.WATCH_SCHEDULE_ID
                FROM MASSUN.WATCH_SCHEDULE W
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = W.USER_SYS_ID
                JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID
                WHERE (@p0 = '' OR D.HOSPITAL_ID = @p0) AND NOT D.FLAG_INVALID AND NOT U.FLAG_INVALID AND W.WORK_DATE BETWEEN @p1::DATE AND @p2::DATE
                ORDER BY W.WORK_DATE, C.CYCLE_START, D.DEPT_CODE, U.USER_CODE", hosId, dateFrom, dateTo);
        }

        /// <summary>
        /// 医院在时间范围内的预约记录，可按科室ID、医生ID过滤；withInvalid 为 false 时只含未作废医生与科室的未作废预约（与可预约排班同口径）
        /// </summary>
        public DataSet GetAppRecord(string hosId, string deptId, string docId, DateTime dateBegin, DateTime dateEnd, bool withInvalid)
        {
            // BETWEEN compares full timestamps and includes both ends, so a dateEnd at midnight
            // leaves out later bookings that day. AND binds tighter than OR. When withInvalid is
            // false, all three of these must hold: a state other than '2', a valid doctor and a
            // valid department.
            return Transfer.Query(@"SELECT R.REGISTER_ID, R.REGISTER_CARD_ID AS CARD_ID, R.REGISTER_NAME, TO_CHAR(R.REGISTER_TIME2, 'YYYY-MM-DD HH24:MI:SS') AS REGISTER_TIME,
                    R.DOC_ID, U.USER_NAME AS DOC_NAME, R.DEPT_ID, D.DEPT_NAME, R.ORDER_STATE AS INVALID_STATUS
                FROM MASSUN.REGISTER R
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = R.DOC_ID
                WHERE (@p0 = '' OR R.HOSPITAL_ID = @p0) AND (@p1 = '' OR R.DEPT_ID = @p1) AND (@p2 = '' OR R.DOC_ID = @p2)
                    AND R.REGISTER_TIME2 BETWEEN @p3 AND @p4 AND (@p5 OR R.ORDER_STATE <> '2' AND NOT U.FLAG_INVALID AND NOT D.FLAG_INVALID)
                ORDER BY R.REGISTER_TIME2, R.REGISTER_ID", hosId, deptId, docId, dateBegin, dateEnd, withInvalid);
        }

        /// <summary>
        /// 排班的空闲时点；排班不存在时返回 null
        /// </summary>
        public DataSet QueryNumbers(string sid)
        {
            int scheduleId;
            // A non-numeric sid or an unknown schedule gives null. An existing schedule with no
            // free slot gives an empty table instead.
            if (!int.TryParse(sid, out scheduleId) || Transfer.Scalar("SELECT 1 FROM MASSUN.WATCH_SCHEDULE WHERE WATCH_SCHEDULE_ID = @p0", scheduleId) == null)
            {
                return null;
            }
            return Transfer.Query(@"SELECT T.AUTO_ID, T.TIME_DIAN::TEXT AS TIME_DIAN FROM MASSUN.TIME_DIAN T
                WHERE T.WATCH_SCHEDULE_ID = @p0 AND NOT T.FLAG_INVALID
                    AND " + TimeDianFree + @"
                ORDER BY T.TIME_DIAN", scheduleId);
        }

        /// <summary>
        /// 时点的时间（HH:mm:ss 文本）与分诊序号
        /// </summary>
        public DataSet SelectTimeInfo(string timeDianId)
        {
            // timeDianId must be integer text, or the INT cast fails. An unknown ID gives an empty
            // table.
            return Transfer.Query("SELECT TIME_DIAN::TEXT AS TIME_DIAN, ORDER_NO FROM MASSUN.TIME_DIAN WHERE AUTO_ID = @p0::INT", timeDianId);
        }
    }
}
