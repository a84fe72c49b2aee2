/*
 * Reads and changes appointment rows in the register table: it looks up cards, cancels
 * appointments, finds an unvisited appointment, checks a time point against a doctor, and sets the
 * payment state. Queries run straight through the static Transfer helpers, while changes go
 * through Write. The state check and the cancel or pay update are therefore two separate
 * statements. Every cancel entry point ends in the four-argument UpdateAppoint, whose message
 * reaches the caller through the ref parameter.
 */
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

        /// <summary>
        /// 按卡号取有效的就诊卡（含 OUT_PAT_ID）
        /// </summary>
        public DataSet getInfoByCardId(string cardId)
        {
            // Returns a data set that may have no rows, or several rows when the same card number
            // was registered more than once; cards flagged invalid are left out.
            return Transfer.Query("SELECT CARD_ID, OUT_PAT_ID FROM MASSUN.REGISTER_CARD WHERE CARD_ID = @p0 AND NOT FLAG_INVALID", cardId);
        }

        /// <summary>
        /// 取消预约，flag 为取消操作员
        /// </summary>
        public bool UpdateAppoint(string registerId, string flag, ref string msg, string a, string b)
        {
            // Forwards with isSendMobileMsg "0", and flag becomes the cancel operator.
            return UpdateAppoint("0", registerId, flag, ref msg);
        }

        /// <summary>
        /// 取消预约：未就诊、未作废的预约置为作废，释放其时点
        /// </summary>
        public bool UpdateAppoint(string isSendMobileMsg, string orderCode, string cancelOperator, ref string errorMsg)
        {
            // The codes used here are 0 for unvisited, 1 for visited and 2 for void. Any other
            // value falls through to the cancel, and a missing row makes Scalar return null.
            object state = Transfer.Scalar("SELECT ORDER_STATE FROM MASSUN.REGISTER WHERE REGISTER_ID = @p0::INT", orderCode);
            if (state == null)
            {
                errorMsg = "未找到该预约记录！";
                return false;
            }
            if (state.ToString() == "2")
            {
                errorMsg = "该预约记录已经作废！";
                return false;
            }
            if (state.ToString() == "1")
            {
                errorMsg = "该预约记录已经就诊，不可取消！";
                return false;
            }
            // A null operator is stored as an empty string. The update does not test the state
            // itself, so only the checks above keep visited or void records unchanged.
            Write("UPDATE MASSUN.REGISTER SET ORDER_STATE = '2', CANCEL_TIME = LOCALTIMESTAMP, CANCEL_OPERATOR = @p1 WHERE REGISTER_ID = @p0::INT", orderCode, cancelOperator ?? "");
            return true;
        }

        /// <summary>
        /// 互联互通取消预约
        /// </summary>
        public bool UpdateAppointForHLHT(string isSendMobileMsg, string orderCode, string cancelReason, ref string msg)
        {
            // The cancel reason is passed in the operator position, so it ends up in
            // CANCEL_OPERATOR.
            return UpdateAppoint(isSendMobileMsg, orderCode, cancelReason, ref msg);
        }

        /// <summary>
        /// 同一病历号（及卡号）未就诊的预约ID，没有返回 ""
        /// </summary>
        public string GetRegisterByRecordId(string recordId, string cardCode)
        {
            // An empty cardCode turns the card filter off; otherwise both the record and the card
            // must match. With several unvisited matches the lowest REGISTER_ID wins, and the
            // ::TEXT cast makes the scalar a string.
            object registerId = Transfer.Scalar("SELECT REGISTER_ID::TEXT FROM MASSUN.REGISTER WHERE RECORD_ID = @p0 AND ORDER_STATE = '0' AND (@p1 = '' OR REGISTER_CARD_ID = @p1) ORDER BY REGISTER_ID LIMIT 1", recordId, cardCode);
            return registerId == null ? "" : registerId.ToString();
        }

        /// <summary>
        /// 时点是否存在、有效且属于该医生
        /// </summary>
        public bool CheckTodayIsTrue(string registerId, string docId, string registerTime2, string timeDianId, string cardCode, string idCard, string mobile, int source, string deptId, string timeDian, int appointTypeId)
        {
            // EXISTS always yields exactly one boolean row, so the cast never sees null. The
            // result is true only when the point exists, is not flagged invalid, and its schedule
            // belongs to docId.
            return (bool)Transfer.Scalar("SELECT EXISTS (SELECT 1 FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID WHERE T.AUTO_ID = @p0::INT AND NOT T.FLAG_INVALID AND W.USER_SYS_ID = @p1)", timeDianId, docId);
        }

        /// <summary>
        /// 置预约的缴费状态，返回预约ID，没有该预约返回 ""
        /// </summary>
        public string UpdateClinicPay(string hisRegisterId, string payState)
        {
            // The id is checked first so that an unknown id returns "" without writing. The
            // returned id is the database's own text form: for example, input "007" is cast to 7
            // and comes back as "7".
            object registerId = Transfer.Scalar("SELECT REGISTER_ID::TEXT FROM MASSUN.REGISTER WHERE REGISTER_ID = @p0::INT", hisRegisterId);
            if (registerId == null)
            {
                return "";
            }
            Write("UPDATE MASSUN.REGISTER SET PAY_STATE = @p1 WHERE REGISTER_ID = @p0::INT", hisRegisterId, payState);
            return registerId.ToString();
        }
    }
}
