using System;

namespace ZYUtilTools
{
    /// <summary>
    /// 一次业务调用的上下文：当前时间、操作员、医院、科室
    /// </summary>
    public class HISDataObj
    {
        public HISDataObj(DateTime dateTimeNow)
        {
            DateTimeNow = dateTimeNow;
        }

        /// <summary>
        /// 当前时间
        /// </summary>
        public DateTime DateTimeNow { get; private set; }

        /// <summary>
        /// 操作员系统账号ID
        /// </summary>
        public string UserSysId { get; set; }

        /// <summary>
        /// 医院ID
        /// </summary>
        public string HospitalId { get; set; }

        /// <summary>
        /// 科室ID
        /// </summary>
        public string DeptId { get; set; }
    }
}
