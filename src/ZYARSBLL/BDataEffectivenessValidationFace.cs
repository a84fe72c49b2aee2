using System;
using Common;
using Model.AppointmentRegister;
using ZYARSBLL.ARS;
using ZYUtilTools;

namespace ZYARSBLL
{
    /// <summary>
    /// 预约与取消预约的数据有效性校验
    /// </summary>
    public class BDataEffectivenessValidationFace : AbstractBLL
    {
        public BDataEffectivenessValidationFace(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public BDataEffectivenessValidationFace(Transfer transfer, HISDataObj hisDataObj) : base(transfer, hisDataObj)
        {
        }

        public bool checkDataEffectivenessValidation(FPatInfo dal, string type, RegisterInfo info, ref string errMessage)
        {
            throw new NotImplementedException();
        }

        public bool checkCancelOrderDate(FPatInfo dal, string registerId, ref string errMessage)
        {
            throw new NotImplementedException();
        }
    }
}
