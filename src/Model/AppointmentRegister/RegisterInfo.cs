/*
 * Carries one booking between callers and FPatInfo, which sets RegisterId once the insert is
 * issued. FPatInfo writes most string fields into the matching REGISTER columns. It takes the
 * hospital, department, doctor and visit time from the slot's schedule rather than from these
 * properties.
 */
using System;

namespace Model.AppointmentRegister
{
    /// <summary>
    /// 预约挂号信息
    /// </summary>
    public class RegisterInfo
    {
        /// <summary>
        /// 预约挂号ID，写入成功后填入
        /// </summary>
        public string RegisterId { get; set; }
        /// <summary>
        /// FPatInfo's insert does not read this property; it takes the hospital from the slot's
        /// department.
        /// </summary>
        public string HospitalId { get; set; }
        /// <summary>
        /// 就诊卡号
        /// </summary>
        public string RegisterCardId { get; set; }
        /// <summary>
        /// 病人档案号，无卡为 -1
        /// </summary>
        public string OutPatId { get; set; }
        /// <summary>
        /// When FPatInfo writes this and the other string fields, a null is written as "" rather
        /// than as NULL.
        /// </summary>
        public string IdCard { get; set; }
        public string RegisterName { get; set; }
        public string RegisterSex { get; set; }
        public string RegisterBirth { get; set; }
        public string RegisterPro { get; set; }
        public string RegisterAddress { get; set; }
        public string RegisterUnit { get; set; }
        public string RegisterMobile { get; set; }
        public string RegisterHomePhone { get; set; }
        public string AppointorMobile { get; set; }
        public string RelationShip { get; set; }
        /// <summary>
        /// 病历号
        /// </summary>
        public string RecordId { get; set; }
        public string nCoV2019 { get; set; }
        /// <summary>
        /// 医生系统账号ID
        /// </summary>
        public string DocId { get; set; }
        public string DeptId { get; set; }
        /// <summary>
        /// 挂号方式标识
        /// </summary>
        public string RegisterTime { get; set; }
        /// <summary>
        /// 就诊时间（出诊日期+时点）
        /// </summary>
        public DateTime RegisterTime2 { get; set; }
        /// <summary>
        /// 预约操作时间
        /// </summary>
        public DateTime AppointTime { get; set; }
        public string TimeDian { get; set; }
        /// <summary>
        /// The slot's AUTO_ID as text. The SQL casts it to INT, so it must hold integer text.
        /// </summary>
        public string TimeDianId { get; set; }
        /// <summary>
        /// Bound to APPOINT_TYPE_ID as an integer, with no null case since the type is int.
        /// </summary>
        public int AppointTypeId { get; set; }
        public int AppointmentSource { get; set; }
    }
}
