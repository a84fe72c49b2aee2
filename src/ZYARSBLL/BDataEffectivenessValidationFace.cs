/*
 * Checks run before booking and before cancelling. Each runs one scalar query and reports its
 * reason through errMessage. The booking check returns true only when the message is empty, and
 * the cancel check returns UpdateAppoint's result. The dal and type parameters are not read.
 */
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

        /// <summary>
        /// 预约前校验时点：存在且有效、未被预约、未过时
        /// </summary>
        public bool checkDataEffectivenessValidation(FPatInfo dal, string type, RegisterInfo info, ref string errMessage)
        {
            // The CASE tests "booked" before "past", so a slot that is both is reported as booked.
            // "Past" means the work date plus the slot time is earlier than the database's local
            // time.
            object message = Transfer.Scalar("SELECT CASE WHEN NOT " + TimeDianFree + " THEN '该时间点已被预约！' "
                + "WHEN W.WORK_DATE + T.TIME_DIAN < LOCALTIMESTAMP THEN '已过预约时间点，不可进行过点预约' ELSE '' END "
                + "FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID WHERE T.AUTO_ID = @p0::INT AND NOT T.FLAG_INVALID", info.TimeDianId);
            // No row means the ID matches no valid slot.
            errMessage = message == null ? "预约时间点不存在！" : message.ToString();
            return errMessage == "";
        }

        /// <summary>
        /// 未过就诊时间的预约予以取消
        /// </summary>
        public bool checkCancelOrderDate(FPatInfo dal, string registerId, ref string errMessage)
        {
            // Equals(..., true) is false for a null result, so an unknown registerId is not
            // stopped here and goes on to UpdateAppoint.
            if (Equals(Transfer.Scalar("SELECT REGISTER_TIME2 < LOCALTIMESTAMP FROM MASSUN.REGISTER WHERE REGISTER_ID = @p0::INT", registerId), true))
            {
                errMessage = "已过就诊时间，不可取消预约！";
                return false;
            }
            return new PatAppointmentInfoBll(hisDataObj).UpdateAppoint("0", registerId, hisDataObj.UserSysId, ref errMessage);
        }
    }
}
