/*
 * Loads one staff account row by its system account ID and maps four columns into a SystemUser,
 * returning null when no row matches.
 */
using System.Data;
using Model;
using ZYUtilTools;

namespace Common
{
    /// <summary>
    /// 工作人员系统账号
    /// </summary>
    public class SystemUserBL : AbstractBLL
    {
        public SystemUserBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 按系统账号ID取账号，不存在返回 null
        /// </summary>
        public SystemUser GetSystemUserById(string systemUserId)
        {
            DataTable dt = Transfer.Query("SELECT USER_SYS_ID, HOSPITAL_ID, DEPT_ID, FLAG_INVALID FROM MASSUN.SYS_USER WHERE USER_SYS_ID = @p0", systemUserId).Tables[0];
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow dr = dt.Rows[0];
            // Only the first row is read. FLAG_INVALID is cast straight to bool, so a NULL in that
            // column throws InvalidCastException.
            return new SystemUser
            {
                UserSysId = dr["USER_SYS_ID"].ToString(),
                HospitalId = dr["HOSPITAL_ID"].ToString(),
                DeptId = dr["DEPT_ID"].ToString(),
                IsInvalid = (bool)dr["FLAG_INVALID"]
            };
        }
    }
}
