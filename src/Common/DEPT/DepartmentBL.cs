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
        public DepartmentBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public DataSet GetDeptsNotInvalid(string hospitalMark, string deptName)
        {
            throw new NotImplementedException();
        }

        public DataSet GetDocsNotInvalid(string hospitalMark, string startDate, string endDate, string departmentCode, string sessionCode, string doctorCode, string modeFlag)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAppointTimes(string hospitalMark, string serviceDate, string departmentCode, string sessionCode, string doctorCode, string appointTodayHourLimit, string source, string appointmentLimitsByType, string idList, string onlyDeptTimesDeptIdList, string timeDianType)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAppointTimesForCycleId(string hospitalMark, string serviceDate, string departmentCode, string cycleId, string doctorCode, string appointTodayHourLimit, string source, string appointmentLimitsByType, string idList, string onlyDeptTimesDeptIdList, string timeDianType)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAllDeptByDeptCode(string departmentCode)
        {
            throw new NotImplementedException();
        }

        public string GetDeptNameByCode(string departmentCode)
        {
            throw new NotImplementedException();
        }

        public string GetDocIdByDocCode(string doctorCode, string deptId)
        {
            throw new NotImplementedException();
        }

        public DataSet GetOrdersStatus(string hospitalMark, string startDate, string endDate, string dateFlag, string orderCode, string patientName, string phone, string cardNo, string cardCode, decimal cycleId)
        {
            throw new NotImplementedException();
        }

        public DataSet GetDoctors(string hospitalMark, string departmentCode, string doctorCode)
        {
            throw new NotImplementedException();
        }
    }
}
