namespace Model
{
    /// <summary>
    /// 工作人员系统账号
    /// </summary>
    public class SystemUser
    {
        /// <summary>
        /// 系统账号ID
        /// </summary>
        public string UserSysId { get; set; }

        /// <summary>
        /// 所属医院ID
        /// </summary>
        public string HospitalId { get; set; }

        /// <summary>
        /// 所属科室ID
        /// </summary>
        public string DeptId { get; set; }

        /// <summary>
        /// 是否作废
        /// </summary>
        public bool IsInvalid { get; set; }
    }
}
