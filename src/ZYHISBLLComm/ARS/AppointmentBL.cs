/*
 * Turns appointments from the booking platform into local register rows. It resolves a hospital
 * from its mark, picks free time points, stores the platform patient's details, and then inserts
 * the register from the chosen point. The department-wide lookup records each point it hands out,
 * so repeated calls on one object get distinct points. For any one appointment,
 * InsertPatInfoForUnHasCard must run before InsertRealCountForDoc, because the register insert
 * reads the patient row by appointment id.
 */
using System;
using System.Collections.Generic;
using Common;
using ZYUtilTools;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约挂号：医院、时点与预约平台记录的写入
    /// </summary>
    public class AppointmentBL : AbstractBLL
    {
        /// <summary>
        /// 本对象已分出的时点：写入排队未提交时，它们在库中仍显示为空闲
        /// </summary>
        private readonly List<int> givenTimeDianIds = new List<int>();

        public AppointmentBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public AppointmentBL(Transfer transfer, HISDataObj hisDataObj) : base(transfer, hisDataObj)
        {
        }

        /// <summary>
        /// 按医院标识取医院ID，未知标识返回 ""
        /// </summary>
        public string GetHospitalIdByMark(string hospitalMark)
        {
            // Returns the id's text form; an unknown mark or a null id gives "".
            object hospitalId = Transfer.Scalar("SELECT HOSPITAL_ID FROM MASSUN.HOSPITAL WHERE HOSPITAL_MARK = @p0", hospitalMark);
            return hospitalId == null ? "" : hospitalId.ToString();
        }

        /// <summary>
        /// 医生在该科室该日 startTime 至 endTime（为空同 startTime）之间第一个未被预约的有效时点ID，没有返回 ""
        /// </summary>
        public string GetTimeDianIdByDeptId(string docSysId, string deptId, string startTime, string endTime, string serviceDate)
        {
            // Points are tried in time order, with ties broken by AUTO_ID, so the earliest free
            // one wins. With endTime "" the range collapses to startTime, so 08:00 to 08:00
            // matches only an 08:00 point. This overload neither reads nor adds to
            // givenTimeDianIds.
            object timeDianId = Transfer.Scalar("SELECT T.AUTO_ID::TEXT FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID "
                + "WHERE W.USER_SYS_ID = @p0 AND W.DEPT_ID = @p1 AND W.WORK_DATE = @p4::DATE AND NOT T.FLAG_INVALID AND T.TIME_DIAN BETWEEN @p2::TIME AND @p3::TIME "
                + "AND " + TimeDianFree + " ORDER BY T.TIME_DIAN, T.AUTO_ID LIMIT 1",
                docSysId, deptId, startTime, endTime == "" ? startTime : endTime, serviceDate);
            return timeDianId == null ? "" : timeDianId.ToString();
        }

        /// <summary>
        /// 科室任一医生该日 startTime 至 endTime 之间第一个未被预约、本对象也未分出的有效时点ID，没有返回 ""
        /// </summary>
        public string GetTimeDianIdByDeptId(string deptId, string startTime, string endTime, string appointmentDate)
        {
            // AUTO_ID is returned without a text cast so that the (int) cast below works. The
            // remembered ids are passed as an integer array; when the array is empty, ANY is
            // false, so no point is excluded.
            object timeDianId = Transfer.Scalar("SELECT T.AUTO_ID FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID "
                + "WHERE W.DEPT_ID = @p0 AND W.WORK_DATE = @p3::DATE AND NOT T.FLAG_INVALID AND T.TIME_DIAN BETWEEN @p1::TIME AND @p2::TIME AND NOT T.AUTO_ID = ANY(@p4) "
                + "AND " + TimeDianFree + " ORDER BY T.TIME_DIAN, T.AUTO_ID LIMIT 1",
                deptId, startTime, endTime, appointmentDate, givenTimeDianIds.ToArray());
            if (timeDianId == null)
            {
                return "";
            }
            // Recording the point here makes the next call on this object skip it. For example, if
            // points at 08:00 and 08:30 are both free, two calls for an 08:00–09:00 window get
            // 08:00 and then 08:30.
            givenTimeDianIds.Add((int)timeDianId);
            return timeDianId.ToString();
        }

        /// <summary>
        /// 记下预约平台无卡患者的基本信息（按平台预约ID，已有则不变）
        /// </summary>
        public bool InsertPatInfoForUnHasCard(string appointmentId, string certificateNo, string name, string sex, string birthday, string address, string cardType, string cardNo, string phone, string tel)
        {
            // When the row conflicts with an existing one, the insert is skipped without error and
            // the stored row stays as it was; the method returns true either way.
            Write("INSERT INTO MASSUN.APPOINT_PAT_INFO (APPOINTMENT_ID, CERTIFICATE_NO, PAT_NAME, SEX, PHONE, TEL) VALUES (@p0, @p1, @p2, @p3, @p4, @p5) ON CONFLICT DO NOTHING",
                appointmentId, certificateNo, name, sex, phone, tel);
            return true;
        }

        /// <summary>
        /// 把平台预约写成该时点的预约挂号记录；医生、科室、医院取自时点的排班，同一平台预约只写一次（已写过的交还分给它的时点）
        /// </summary>
        public bool InsertRealCountForDoc(string appointmentId, string certificateNo, string docId, string appointmentDate, string startTime, string deptId, string appointmentSource, string timeDianId)
        {
            // An appointment that is already present counts as success. The point handed out for
            // it is dropped from givenTimeDianIds, so a later lookup on this object can give it
            // out again. int.Parse throws on a non-numeric timeDianId.
            if (Transfer.Scalar("SELECT 1 FROM MASSUN.REGISTER WHERE PLATFORM_APPOINTMENT_ID = @p0", appointmentId) != null)
            {
                givenTimeDianIds.Remove(int.Parse(timeDianId));
                return true;
            }
            int source;
            // Hospital, department, doctor and visit time come from the point's schedule, with
            // REGISTER_TIME2 being the date plus TIME_DIAN; name, sex and phones come from the
            // stored patient row. If that row or the point is absent, the SELECT yields nothing
            // and no register is written. A source of "5" is stored as 5, while a non-numeric
            // source is stored as 0.
            Write("INSERT INTO MASSUN.REGISTER (HOSPITAL_ID, DEPT_ID, DOC_ID, TIME_DIAN_ID, REGISTER_TIME2, REGISTER_TIME, ID_CARD, REGISTER_NAME, REGISTER_SEX, "
                + "REGISTER_MOBILE, REGISTER_HOME_PHONE, APPOINTMENT_SOURCE, PLATFORM_APPOINTMENT_ID) "
                + "SELECT D.HOSPITAL_ID, W.DEPT_ID, W.USER_SYS_ID, T.AUTO_ID, @p2::DATE + T.TIME_DIAN, 'SelriNex', @p1, P.PAT_NAME, P.SEX, P.PHONE, P.TEL, @p3, @p0 "
                + "FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID "
                + "JOIN MASSUN.APPOINT_PAT_INFO P ON P.APPOINTMENT_ID = @p0 WHERE T.AUTO_ID = @p4::INT ON CONFLICT DO NOTHING",
                appointmentId, certificateNo, appointmentDate, int.TryParse(appointmentSource, out source) ? source : 0, timeDianId);
            return true;
        }
    }
}
