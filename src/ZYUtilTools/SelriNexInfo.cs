/*
 * Plain field classes that Json.NET fills from the platform's answers; the field names are the
 * JSON keys, which Json.NET matches case-insensitively by default.
 */
using System.Collections.Generic;

namespace ZYUtilTools
{
    /// <summary>
    /// 预约平台登录结果
    /// </summary>
    public class LoginResultInfo
    {
        public string license;
    }

    /// <summary>
    /// 预约平台的预约记录列表
    /// </summary>
    public class AppointmentInfos
    {
        public int count;
        /// <summary>
        /// Starts empty, so an answer without infoList still gives an empty list; count is read on
        /// its own and is not derived from the list.
        /// </summary>
        public List<AppointmentInfo> infoList = new List<AppointmentInfo>();
    }

    /// <summary>
    /// 预约平台的一条预约记录
    /// </summary>
    public class AppointmentInfo
    {
        public string appointmentId;
        public string certificateNo;
        public string appointerName;
        public string sex;
        public string phone;
        public string tel;
        public string docId;
        public string deptId;
        public string appointmentDate;
        public string startTime;
        public string endTime;
        public string appointmentSource;
    }

    /// <summary>
    /// 预约平台的医生及排班列表
    /// </summary>
    public class DocInfoAndSchedulingInfos
    {
        /// <summary>
        /// Starts empty, so callers can loop over it even when the answer omits the list.
        /// </summary>
        public List<DocInfoAndSchedulingInfo> infoList = new List<DocInfoAndSchedulingInfo>();
    }

    /// <summary>
    /// 预约平台的一个医生排班
    /// </summary>
    public class DocInfoAndSchedulingInfo
    {
        public string userSysId;
        public string deptId;
    }
}
