using System;
using Common;
using Model.AppointmentRegister;
using ZYUtilTools;

namespace ZYARSBLL.ARS
{
    /// <summary>
    /// 预约挂号写入
    /// </summary>
    public class FPatInfo : AbstractBLL
    {
        public FPatInfo(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public FPatInfo(Transfer transfer, HISDataObj hisDataObj) : base(transfer, hisDataObj)
        {
        }

        public string InsertPatInfoForHasCard(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            throw new NotImplementedException();
        }

        public string InsertPatInfoForUnHasCard(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            throw new NotImplementedException();
        }

        public string InsertPatInfoForHasCardForHLHT(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            throw new NotImplementedException();
        }

        public string InsertPatInfoForUnHasCardForHLHT(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            throw new NotImplementedException();
        }
    }
}
