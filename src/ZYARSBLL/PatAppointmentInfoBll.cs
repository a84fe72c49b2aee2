using System;
using System.Data;
using Common;
using ZYUtilTools;

namespace ZYARSBLL
{
    /// <summary>
    /// 预约记录：就诊卡、取消预约、缴费状态
    /// </summary>
    public class PatAppointmentInfoBll : AbstractBLL
    {
        public PatAppointmentInfoBll(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public DataSet getInfoByCardId(string cardId)
        {
            throw new NotImplementedException();
        }

        public bool UpdateAppoint(string registerId, string flag, ref string msg, string a, string b)
        {
            throw new NotImplementedException();
        }

        public bool UpdateAppoint(string isSendMobileMsg, string orderCode, string cancelOperator, ref string errorMsg)
        {
            throw new NotImplementedException();
        }

        public bool UpdateAppointForHLHT(string isSendMobileMsg, string orderCode, string cancelReason, ref string msg)
        {
            throw new NotImplementedException();
        }

        public string GetRegisterByRecordId(string recordId, string cardCode)
        {
            throw new NotImplementedException();
        }

        public bool CheckTodayIsTrue(string registerId, string docId, string registerTime2, string timeDianId, string cardCode, string idCard, string mobile, int source, string deptId, string timeDian, int appointTypeId)
        {
            throw new NotImplementedException();
        }

        public string UpdateClinicPay(string hisRegisterId, string payState)
        {
            throw new NotImplementedException();
        }
    }
}
