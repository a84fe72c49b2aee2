using System;
using Common;
using ZYUtilTools;

namespace ZYHISBLLComm.ARS
{
    /// <summary>
    /// 预约挂号：医院、时点与预约平台记录的写入
    /// </summary>
    public class AppointmentBL : AbstractBLL
    {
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
            object hospitalId = Transfer.Scalar("SELECT HOSPITAL_ID FROM MASSUN.HOSPITAL WHERE HOSPITAL_MARK = @p0", hospitalMark);
            return hospitalId == null ? "" : hospitalId.ToString();
        }

        public string GetTimeDianIdByDeptId(string docSysId, string deptId, string startTime, string endTime, string serviceDate)
        {
            throw new NotImplementedException();
        }

        public string GetTimeDianIdByDeptId(string deptId, string startTime, string endTime, string appointmentDate)
        {
            throw new NotImplementedException();
        }

        public bool InsertPatInfoForUnHasCard(string appointmentId, string certificateNo, string name, string sex, string birthday, string address, string cardType, string cardNo, string phone, string tel)
        {
            throw new NotImplementedException();
        }

        public bool InsertRealCountForDoc(string appointmentId, string certificateNo, string docId, string appointmentDate, string startTime, string deptId, string appointmentSource, string timeDianId)
        {
            throw new NotImplementedException();
        }
    }
}
