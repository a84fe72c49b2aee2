/*
 * Schedule helpers: list all cycles, gather a doctor's slot IDs for a day as text, and record
 * slots sent by a platform. The constructor passes no unit of work, so AddScheduling's writes run
 * at once, each in order. Its slot insert and its limit update each find the schedule again by
 * department, doctor, date and cycle, so they rely on the schedule insert having run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common;
using ZYUtilTools;

namespace ZYARSBLL.COMM
{
    /// <summary>
    /// 对外排班：时段与医生时点
    /// </summary>
    public class FaceOutWatchSchedule : AbstractBLL
    {
        public FaceOutWatchSchedule(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 全部挂号时段，按开始时间排序；时间为 HH:mm:ss 文本，FLAG_INVALID 为 是/否
        /// </summary>
        public DataSet GetAllTimes()
        {
            return Transfer.Query("SELECT CYCLE_ID, CYCLE_NAME, CYCLE_START::TEXT AS CYCLE_START, CYCLE_END::TEXT AS CYCLE_END, CASE WHEN FLAG_INVALID THEN '是' ELSE '否' END AS FLAG_INVALID FROM MASSUN.REGISTER_CYCLE ORDER BY CYCLE_START, CYCLE_ID");
        }

        /// <summary>
        /// 医生在科室当日、自开始诊次起各排班的有效时点ID，逗号分隔；没有时为 ""
        /// </summary>
        public string GetThisDocTimeDianId(string doctorCode, string departmentCode, decimal cycleId, string serviceDate)
        {
            // Only schedules whose cycle starts at or after the given cycle's start are included,
            // so an afternoon cycleId skips morning schedules. The output, such as "3,7,12", fits
            // GetFreeTimes' idList, which also accepts IDs without quotes. No slot gives NULL,
            // which Convert.ToString turns into "".
            return Convert.ToString(Transfer.Scalar(@"SELECT STRING_AGG(T.AUTO_ID::TEXT, ',' ORDER BY T.TIME_DIAN, T.AUTO_ID)
                FROM MASSUN.TIME_DIAN T
                JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = W.USER_SYS_ID
                JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID
                WHERE U.USER_CODE = @p0 AND D.DEPT_CODE = @p1 AND W.WORK_DATE = @p3::DATE AND NOT T.FLAG_INVALID
                    AND C.CYCLE_START >= (SELECT CYCLE_START FROM MASSUN.REGISTER_CYCLE WHERE CYCLE_ID = @p2)",
                doctorCode, departmentCode, cycleId, serviceDate));
        }

        /// <summary>
        /// 按平台排班记下本地排班与时点：paramSched 为 预约日期yyyy-MM-dd,预约时间HH:mm:ss；
        /// 每个医生（医生ID → 科室ID）在含该时间的诊次排班（已有则沿用），该时间无时点则加一个，排班限号为时点数
        /// </summary>
        public void AddScheduling(Dictionary<string, string> docDepts, string paramSched)
        {
            // A paramSched without a comma makes dateTime[1] throw IndexOutOfRangeException.
            string[] dateTime = paramSched.Split(',');
            // Picks the earliest valid cycle that contains the time, with its boundaries included.
            // If no cycle matches, nothing is written.
            object cycleId = Transfer.Scalar("SELECT CYCLE_ID FROM MASSUN.REGISTER_CYCLE WHERE @p0::TIME BETWEEN CYCLE_START AND CYCLE_END AND NOT FLAG_INVALID ORDER BY CYCLE_START LIMIT 1", dateTime[1]);
            if (cycleId == null)
            {
                return;
            }
            // MIN returns one schedule ID when duplicates exist and NULL when none exists.
            const string schedule = "(SELECT MIN(WATCH_SCHEDULE_ID) FROM MASSUN.WATCH_SCHEDULE WHERE DEPT_ID = @p0 AND USER_SYS_ID = @p1 AND WORK_DATE = @p2::DATE AND CYCLE_ID = @p3)";
            foreach (KeyValuePair<string, string> docDept in docDepts)
            {
                // Dictionary keys are doctor IDs and values are department IDs. The schedule is
                // inserted only when none exists, so repeated calls reuse it.
                Write("INSERT INTO MASSUN.WATCH_SCHEDULE (DEPT_ID, USER_SYS_ID, WORK_DATE, CYCLE_ID) SELECT @p0, @p1, @p2::DATE, @p3 WHERE " + schedule + " IS NULL",
                    docDept.Value, docDept.Key, dateTime[0], cycleId);
                // A HAVING clause with no GROUP BY yields one row only when the schedule has no
                // slot at this time, so a time is never added twice. ORDER_NO is the current slot
                // count plus one; for example, 4 slots give 5.
                Write("INSERT INTO MASSUN.TIME_DIAN (WATCH_SCHEDULE_ID, TIME_DIAN, ORDER_NO) SELECT " + schedule + ", @p4::TIME, COUNT(*) + 1 FROM MASSUN.TIME_DIAN "
                    + "WHERE WATCH_SCHEDULE_ID = " + schedule + " HAVING COUNT(*) FILTER (WHERE TIME_DIAN = @p4::TIME) = 0",
                    docDept.Value, docDept.Key, dateTime[0], cycleId, dateTime[1]);
                // The limit is reset to the schedule's total slot count, invalid slots included,
                // so 5 slots give APPOINTMENT_LIMITS 5.
                Write("UPDATE MASSUN.WATCH_SCHEDULE W SET APPOINTMENT_LIMITS = (SELECT COUNT(*) FROM MASSUN.TIME_DIAN T WHERE T.WATCH_SCHEDULE_ID = W.WATCH_SCHEDULE_ID) "
                    + "WHERE W.WATCH_SCHEDULE_ID = " + schedule, docDept.Value, docDept.Key, dateTime[0], cycleId);
            }
        }
    }
}
