/*
 * Writes one appointment booking into REGISTER for a time slot. With a Transfer the write is
 * queued; otherwise it runs at once. The card and no-card paths differ only in the patient ID
 * passed to Insert. The HLHT variants forward unchanged, and isSendMobileMsg and deptId are never
 * read. Insert checks that the slot is free, draws the new ID from a sequence, and then inserts
 * the row.
 */
using System;
using System.Data;
using Common;
using Model.AppointmentRegister;
using Npgsql;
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

        /// <summary>
        /// 有卡预约（未给病人ID时取有效就诊卡的病人ID），成功返回 "1|预约ID"，时点不可用返回 ""
        /// </summary>
        public string InsertPatInfoForHasCard(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            string outPatId = info.OutPatId;
            if (string.IsNullOrEmpty(outPatId))
            {
                DataTable cards = new PatAppointmentInfoBll(hisDataObj).getInfoByCardId(info.RegisterCardId ?? "").Tables[0];
                // When several rows come back, the first row's OUT_PAT_ID is used. No row gives
                // "". A null card number is looked up as "".
                outPatId = cards.Rows.Count > 0 ? cards.Rows[0]["OUT_PAT_ID"].ToString() : "";
            }
            return Insert(info, outPatId);
        }

        /// <summary>
        /// 无卡预约，成功返回 "1|预约ID"，时点不可用返回 ""
        /// </summary>
        public string InsertPatInfoForUnHasCard(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            return Insert(info, "-1");
        }

        public string InsertPatInfoForHasCardForHLHT(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            return InsertPatInfoForHasCard(info, isSendMobileMsg, deptId);
        }

        public string InsertPatInfoForUnHasCardForHLHT(RegisterInfo info, string isSendMobileMsg, string deptId)
        {
            return InsertPatInfoForUnHasCard(info, isSendMobileMsg, deptId);
        }

        /// <summary>
        /// 预约时点 info.TimeDianId：写入一条预约挂号记录，医生、科室、医院取自时点的排班；姓名为空时取病人档案的姓名
        /// </summary>
        private string Insert(RegisterInfo info, string outPatId)
        {
            // A missing, invalid or already booked slot returns "" before any ID is drawn.
            if (Transfer.Scalar("SELECT 1 FROM MASSUN.TIME_DIAN T WHERE T.AUTO_ID = @p0::INT AND NOT T.FLAG_INVALID AND " + TimeDianFree, info.TimeDianId) == null)
            {
                return "";
            }
            // The ID is taken from the sequence first, so it can be stored in info and returned
            // even when the insert is only queued.
            info.RegisterId = Transfer.Scalar("SELECT NEXTVAL('MASSUN.REGISTER_REGISTER_ID_SEQ')").ToString();
            object[] args = { info.RegisterId, info.TimeDianId, outPatId, info.RegisterCardId, info.IdCard, info.RegisterName,
                info.RegisterSex, info.RegisterBirth, info.RegisterPro, info.RegisterAddress, info.RegisterUnit, info.RegisterMobile, info.RegisterHomePhone,
                info.AppointorMobile, info.RelationShip, info.RecordId, info.nCoV2019, info.AppointmentSource, info.AppointTypeId, info.RegisterTime, hisDataObj.UserSysId };
            try
            {
                // INSERT ... SELECT copies HOSPITAL_ID, DEPT_ID, DOC_ID and the visit time (work
                // date plus slot time) from the slot's schedule. An empty REGISTER_NAME falls back
                // to the patient archive name, and then to "". Null arguments become "" before
                // binding to @p0 through @p20 in array order.
                Write("INSERT INTO MASSUN.REGISTER (REGISTER_ID, HOSPITAL_ID, DEPT_ID, DOC_ID, TIME_DIAN_ID, REGISTER_TIME2, OUT_PAT_ID, REGISTER_CARD_ID, ID_CARD, REGISTER_NAME, "
                    + "REGISTER_SEX, REGISTER_BIRTH, REGISTER_PRO, REGISTER_ADDRESS, REGISTER_UNIT, REGISTER_MOBILE, REGISTER_HOME_PHONE, "
                    + "APPOINTOR_MOBILE, RELATION_SHIP, RECORD_ID, NCOV2019, APPOINTMENT_SOURCE, APPOINT_TYPE_ID, REGISTER_TIME, CREATE_USER) "
                    + "SELECT @p0::INT, D.HOSPITAL_ID, W.DEPT_ID, W.USER_SYS_ID, T.AUTO_ID, W.WORK_DATE + T.TIME_DIAN, @p2, @p3, @p4, "
                    + "COALESCE(NULLIF(@p5, ''), (SELECT P.PAT_NAME FROM MASSUN.OUT_PAT P WHERE P.OUT_PAT_ID = @p2), ''), "
                    + "@p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19, @p20 "
                    + "FROM MASSUN.TIME_DIAN T JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID "
                    + "JOIN MASSUN.DEPARTMENT D ON D.DEPT_ID = W.DEPT_ID WHERE T.AUTO_ID = @p1::INT",
                    Array.ConvertAll(args, a => a ?? ""));
            }
            catch (PostgresException ex) when (ex.SqlState == "23505")
            {
                // SQLSTATE 23505 is PostgreSQL's unique_violation. It is reported as "", the same
                // as an unavailable slot.
                return "";
            }
            return "1|" + info.RegisterId;
        }
    }
}
