/*
 * Read-only queries over departments, doctors, schedules, time slots and bookings. Each method
 * runs one parameterised statement through Transfer.Query or Transfer.Scalar, with the arguments
 * filling @p0, @p1 and so on in order. An empty string in most filter parameters turns that filter
 * off through the pattern (@pN = '' OR column = @pN). The session is derived rather than stored: a
 * cycle ending at or before 12:00 is AM, and any later cycle is PM. The two public slot lookups
 * share GetFreeTimes, which needs the caller's list of candidate slot IDs.
 */
using System;
using System.Data;
using ZYUtilTools;

namespace Common.DEPT
{
    /// <summary>
    /// 科室、医生、排班、时点与预约状态查询
    /// </summary>
    public class DepartmentBL : AbstractBLL
    {
        /// <summary>
        /// Passes no unit of work, which fits the class because every method only reads.
        /// </summary>
        public DepartmentBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 医院未作废的科室，按名称模糊查询，含上级科室名称
        /// </summary>
        public DataSet GetDeptsNotInvalid(string hospitalMark, string deptName)
        {
            // The name match is a substring LIKE, so an empty deptName matches every department.
            // PARENT_NAME is "" when the department has no parent row, through the LEFT JOIN and
            // COALESCE.
            return Transfer.Query(@"SELECT D.DEPT_CODE, D.DEPT_ALIAS, D.DEPT_NAME, D.DEPT_DESCRIPTION, D.DEPT_CLASS_ID, D.DEPT_CLASS_NAME, D.PARENT_DEPT_ID, COALESCE(P.DEPT_NAME, '') AS PARENT_NAME
                FROM MASSUN.DEPARTMENT D
                JOIN MASSUN.HOSPITAL H ON H.HOSPITAL_ID = D.HOSPITAL_ID
                LEFT JOIN MASSUN.DEPARTMENT P ON P.DEPT_ID = D.PARENT_DEPT_ID
                WHERE (@p0 = '' OR H.HOSPITAL_MARK = @p0) AND NOT D.FLAG_INVALID AND D.DEPT_NAME LIKE '%' || @p1 || '%'
                ORDER BY D.DEPT_CODE", hospitalMark, deptName);
        }

        /// <summary>
        /// 日期范围内未作废医生与科室的排班，每个排班一行，含剩余号数；modeFlag 不使用
        /// </summary>
        public DataSet GetDocsNotInvalid(string hospitalMark, string startDate, string endDate, string departmentCode, string sessionCode, string doctorCode, string modeFlag)
        {
            // REGISTER_LEFT is the limit minus the bookings in any state other than '2' on this
            // schedule's slots. For example, a limit of 20 with 3 such bookings gives 17.
            // sessionCode must be 'AM', 'PM' or empty to match the derived period. Both dates are
            // cast to DATE and both ends are included. The doctor name column is spelled
            // UESR_NAME.
            return Transfer.Query(@"SELECT TO_CHAR(W.WORK_DATE, 'YYYY-MM-DD') AS WORK_DATE,
                    CASE WHEN C.CYCLE_END <= '12:00' THEN 'AM' ELSE 'PM' END AS TIMEPERIOD,
                    CASE WHEN C.CYCLE_END <= '12:00' THEN '上午' ELSE '下午' END AS TIMEPERIOD_NAME,
                    D.DEPT_ID, D.DEPT_CODE, D.DEPT_NAME, U.USER_SYS_ID, U.USER_CODE, U.USER_NAME AS UESR_NAME, U.POST_TITLE_NAME, U.USER_SPECIALTY,
                    W.REGISTER_CLASS_ID, W.REGISTER_CLASS_NAME, W.APPOINTMENT_LIMITS,
                    W.APPOINTMENT_LIMITS - (SELECT COUNT(*) FROM MASSUN.REGISTER R JOIN MASSUN.TIME_DIAN T ON T.AUTO_ID = R.TIME_DIAN_ID
                        WHERE T.WATCH_SCHEDULE_ID = W.WATCH_SCHEDULE_ID AND R.ORDER_STATE <> '2') AS REGISTER_LEFT,
                    U.DOC_DESCRIPTION, W.FLAG_ONLINE_TRIAGE_LIMIT, W.ONLINE_TRIAGE_END_TIME, W.PRICE_SECOND, W.WATCH_SCHEDULE_ID,
                    C.CYCLE_START::TEXT AS CYCLE_START, C.CYCLE_END::TEXT AS CYCLE_END, C.CYCLE_ID, C.CYCLE_NAME, W.ROOM_ID, W.ROOM_NAME
                FROM MASSUN.WATCH_SCHEDULE W
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID
                JOIN MASSUN.HOSPITAL H ON H.HOSPITAL_ID = D.HOSPITAL_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = W.USER_SYS_ID
                JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID
                WHERE (@p0 = '' OR H.HOSPITAL_MARK = @p0) AND NOT D.FLAG_INVALID AND NOT U.FLAG_INVALID
                    AND W.WORK_DATE BETWEEN @p1::DATE AND @p2::DATE
                    AND (@p3 = '' OR D.DEPT_CODE = @p3)
                    AND (@p4 = '' OR CASE WHEN C.CYCLE_END <= '12:00' THEN 'AM' ELSE 'PM' END = @p4)
                    AND (@p5 = '' OR U.USER_CODE = @p5)
                ORDER BY W.WORK_DATE, C.CYCLE_START, D.DEPT_CODE, U.USER_CODE",
                hospitalMark, startDate, endDate, departmentCode, sessionCode, doctorCode);
        }

        /// <summary>
        /// 医生某日某时段（AM/PM）的空闲时点；后三个参数由调用方自行处理
        /// </summary>
        public DataSet GetAppointTimes(string hospitalMark, string serviceDate, string departmentCode, string sessionCode, string doctorCode, string appointTodayHourLimit, string source, string appointmentLimitsByType, string idList, string onlyDeptTimesDeptIdList, string timeDianType)
        {
            // Filters by session and leaves the cycle filter empty. doctorCode moves ahead of
            // sessionCode here to match GetFreeTimes. appointmentLimitsByType,
            // onlyDeptTimesDeptIdList and timeDianType are not passed on.
            return GetFreeTimes(hospitalMark, serviceDate, departmentCode, doctorCode, sessionCode, "", appointTodayHourLimit, source, idList);
        }

        /// <summary>
        /// 医生某日某诊次的空闲时点；后三个参数由调用方自行处理
        /// </summary>
        public DataSet GetAppointTimesForCycleId(string hospitalMark, string serviceDate, string departmentCode, string cycleId, string doctorCode, string appointTodayHourLimit, string source, string appointmentLimitsByType, string idList, string onlyDeptTimesDeptIdList, string timeDianType)
        {
            // The same lookup filtered by cycle instead of session. The cycle filter compares
            // W.CYCLE_ID as text, so cycleId must be the plain integer text of the ID.
            return GetFreeTimes(hospitalMark, serviceDate, departmentCode, doctorCode, "", cycleId, appointTodayHourLimit, source, idList);
        }

        /// <summary>
        /// Tables[0]：idList（'1','2' 形式）中未作废、未被预约的时点，含该来源的限号时点串；
        /// Tables[1]：MAX_DIAN 医生当日有效时点数
        /// </summary>
        private DataSet GetFreeTimes(string hospitalMark, string serviceDate, string departmentCode, string doctorCode, string sessionCode, string cycleId, string hourLimit, string source, string idList)
        {
            // An idList such as "'3','7','12'" loses its quotes and splits into {3, 7, 12}. Empty
            // entries are dropped, so an empty idList gives an empty array and Tables[0] has no
            // rows. Any entry that is not an integer makes int.Parse throw FormatException.
            int[] ids = Array.ConvertAll(idList.Replace("'", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
            // Both statements share this FROM and WHERE. As a result, MAX_DIAN counts the doctor's
            // valid slots that day in that department, without the session, cycle, ID-list or
            // free-slot filters.
            string from = @" FROM MASSUN.TIME_DIAN T
                JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID
                JOIN MASSUN.HOSPITAL H ON H.HOSPITAL_ID = D.HOSPITAL_ID
                JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = W.USER_SYS_ID
                JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID
                LEFT JOIN MASSUN.SOURCE_LIMIT S ON S.WATCH_SCHEDULE_ID = W.WATCH_SCHEDULE_ID AND S.SOURCE = @p7
                WHERE (@p0 = '' OR H.HOSPITAL_MARK = @p0) AND W.WORK_DATE = @p1::DATE AND D.DEPT_CODE = @p2 AND U.USER_CODE = @p3 AND NOT T.FLAG_INVALID";
            // The two statements, separated by a semicolon, come back as two tables. GET_TIME_DIAN
            // is the slot's date plus its time. GET_TIME is the current local time plus hourLimit
            // hours; for example, "2" at 09:00 gives 11:00. The SQL does not compare the two, so
            // that is left to the caller. hourLimit must be numeric text, because an empty string
            // fails the NUMERIC cast. TIME_DIAN_ID_STR is "" when no SOURCE_LIMIT row exists for
            // this schedule and source.
            return Transfer.Query(@"SELECT T.AUTO_ID, TO_CHAR(W.WORK_DATE, 'YYYY-MM-DD') AS WORK_DATE, T.TIME_DIAN::TEXT AS TIME_DIAN, T.ORDER_NO AS TRIAGE_SHOW_NO,
                    COALESCE(S.TIME_DIAN_ID_STR, '') AS TIME_DIAN_ID_STR, W.WORK_DATE + T.TIME_DIAN AS GET_TIME_DIAN, LOCALTIMESTAMP + @p6::NUMERIC * INTERVAL '1 hour' AS GET_TIME"
                + from + @"
                    AND (@p4 = '' OR CASE WHEN C.CYCLE_END <= '12:00' THEN 'AM' ELSE 'PM' END = @p4)
                    AND (@p5 = '' OR W.CYCLE_ID::TEXT = @p5)
                    AND T.AUTO_ID = ANY(@p8)
                    AND " + TimeDianFree + @"
                ORDER BY T.TIME_DIAN;
                SELECT COUNT(*) AS MAX_DIAN" + from,
                hospitalMark, serviceDate, departmentCode, doctorCode, sessionCode, cycleId, hourLimit, source, ids);
        }

        /// <summary>
        /// 按科室编码取科室（不分医院）
        /// </summary>
        public DataSet GetAllDeptByDeptCode(string departmentCode)
        {
            // The hospital is not filtered, so one code can return several rows, ordered by ID.
            return Transfer.Query("SELECT DEPT_ID, DEPT_CODE, DEPT_NAME FROM MASSUN.DEPARTMENT WHERE DEPT_CODE = @p0 ORDER BY DEPT_ID", departmentCode);
        }

        /// <summary>
        /// 按科室编码取 "科室ID,科室名称"（hisDataObj 有医院时只在该医院中取），没有返回 ","
        /// </summary>
        public string GetDeptNameByCode(string departmentCode)
        {
            // When the context has no hospital ID, "" turns off the hospital filter. Without an
            // ORDER BY, LIMIT 1 picks any one of several matches.
            object dept = Transfer.Scalar("SELECT DEPT_ID || ',' || DEPT_NAME FROM MASSUN.DEPARTMENT WHERE DEPT_CODE = @p0 AND (@p1 = '' OR HOSPITAL_ID = @p1) LIMIT 1", departmentCode, hisDataObj.HospitalId ?? "");
            // A missing department yields ",", so splitting on ',' still gives two parts, both
            // empty.
            return dept == null ? "," : dept.ToString();
        }

        /// <summary>
        /// 按医生编码取该科室医生的 "系统账号ID,姓名"，没有返回 ","
        /// </summary>
        public string GetDocIdByDocCode(string doctorCode, string deptId)
        {
            // Both the doctor code and the department ID must match. A missing row yields ",", the
            // same as GetDeptNameByCode.
            object doc = Transfer.Scalar("SELECT USER_SYS_ID || ',' || USER_NAME FROM MASSUN.SYS_USER WHERE USER_CODE = @p0 AND DEPT_ID = @p1 LIMIT 1", doctorCode, deptId);
            return doc == null ? "," : doc.ToString();
        }

        /// <summary>
        /// 医院的预约记录：dateFlag 为 "1" 按预约时间、否则按就诊时间查整日区间；
        /// cycleId 大于 0 时去掉开始日期当天在该时段之前的时段的预约
        /// </summary>
        public DataSet GetOrdersStatus(string hospitalMark, string startDate, string endDate, string dateFlag, string orderCode, string patientName, string phone, string cardNo, string cardCode, decimal cycleId)
        {
            // The range covers whole days, from startDate at 00:00 up to but not including the day
            // after endDate, so equal dates give one full day. Unlike the other queries,
            // hospitalMark is not optional here. A nonzero cycleId drops only those bookings whose
            // visit date (REGISTER_TIME2, even when dateFlag is "1") is startDate and whose cycle
            // starts before the given cycle. Bookings on other days are kept.
            return Transfer.Query("SELECT R.REGISTER_ID, TO_CHAR(R.REGISTER_TIME2, 'YYYY-MM-DD HH24:MI:SS') AS REGISTER_TIME2, TO_CHAR(R.APPOINT_TIME, 'YYYY-MM-DD HH24:MI:SS') AS APPOINT_TIME, "
                + "CASE WHEN C.CYCLE_END <= '12:00' THEN 'AM' ELSE 'PM' END AS TIMEPERIOD, T.TIME_DIAN::TEXT AS TIME_DIAN, D.DEPT_CODE, D.DEPT_NAME, U.USER_CODE, U.USER_NAME AS DOC_NAME, "
                + "W.PRICE_SECOND, R.REGISTER_NAME, R.REGISTER_MOBILE AS MOBILE, R.ORDER_STATE, W.REGISTER_CLASS_ID, W.REGISTER_CLASS_NAME "
                + "FROM MASSUN.REGISTER R JOIN MASSUN.HOSPITAL H ON H.HOSPITAL_ID = R.HOSPITAL_ID "
                + "JOIN MASSUN.TIME_DIAN T ON T.AUTO_ID = R.TIME_DIAN_ID JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID "
                + "JOIN MASSUN.REGISTER_CYCLE C ON C.CYCLE_ID = W.CYCLE_ID JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = R.DEPT_ID JOIN MASSUN.SYS_USER U ON U.USER_SYS_ID = R.DOC_ID "
                + "WHERE H.HOSPITAL_MARK = @p0 AND CASE WHEN @p3 = '1' THEN R.APPOINT_TIME ELSE R.REGISTER_TIME2 END >= @p1::DATE "
                + "AND CASE WHEN @p3 = '1' THEN R.APPOINT_TIME ELSE R.REGISTER_TIME2 END < @p2::DATE + 1 "
                + "AND (@p4 = '' OR R.REGISTER_ID::TEXT = @p4) AND (@p5 = '' OR R.REGISTER_NAME = @p5) AND (@p6 = '' OR R.REGISTER_MOBILE = @p6) "
                + "AND (@p7 = '' OR R.ID_CARD = @p7) AND (@p8 = '' OR R.REGISTER_CARD_ID = @p8) "
                + "AND (@p9 = 0 OR R.REGISTER_TIME2::DATE <> @p1::DATE OR C.CYCLE_START >= (SELECT CYCLE_START FROM MASSUN.REGISTER_CYCLE WHERE CYCLE_ID = @p9)) "
                + "ORDER BY R.REGISTER_TIME2",
                hospitalMark, startDate, endDate, dateFlag, orderCode, patientName, phone, cardNo, cardCode, cycleId);
        }

        /// <summary>
        /// 医院未作废科室中未作废的医生，可按科室编码、医生编码过滤
        /// </summary>
        public DataSet GetDoctors(string hospitalMark, string departmentCode, string doctorCode)
        {
            // Both the doctor and the department must be valid. The hospital is matched through
            // the doctor's HOSPITAL_ID, not the department's.
            return Transfer.Query(@"SELECT U.USER_CODE, U.USER_NAME AS DOC_NAME, D.DEPT_CODE, D.DEPT_NAME, U.DOC_DESCRIPTION, U.POST_TITLE_NAME, U.DOC_SUMMARY, U.SEX_ID, U.PHONE_NUM
                FROM MASSUN.SYS_USER U
                JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = U.DEPT_ID
                JOIN MASSUN.HOSPITAL H ON H.HOSPITAL_ID = U.HOSPITAL_ID
                WHERE (@p0 = '' OR H.HOSPITAL_MARK = @p0) AND NOT U.FLAG_INVALID AND NOT D.FLAG_INVALID
                    AND (@p1 = '' OR D.DEPT_CODE = @p1) AND (@p2 = '' OR U.USER_CODE = @p2)
                ORDER BY D.DEPT_CODE, U.USER_CODE", hospitalMark, departmentCode, doctorCode);
        }
    }
}
