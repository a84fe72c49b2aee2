using System;
using System.Collections.Generic;
using System.Data;
using Common;
using ZYUtilTools;

namespace ZYARSBLL.COMM
{
    /// <summary>
    /// 对外排班：时段与医生时点
    /// </summary>
    public class FaceOutWatchSchedule : AbstractBLL
    {
        public FaceOutWatchSchedule(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 全部挂号时段，按开始时间排序；时间为 HH:mm:ss 文本，FLAG_INVALID 为 是/否
        /// </summary>
        public DataSet GetAllTimes()
        {
            return Transfer.Query("SELECT CYCLE_ID, CYCLE_NAME, CYCLE_START::TEXT AS CYCLE_START, CYCLE_END::TEXT AS CYCLE_END, CASE WHEN FLAG_INVALID THEN '是' ELSE '否' END AS FLAG_INVALID FROM MASSUN.REGISTER_CYCLE ORDER BY CYCLE_START, CYCLE_ID");
        }

        public string GetThisDocTimeDianId(string doctorCode, string departmentCode, decimal cycleId, string serviceDate)
        {
            throw new NotImplementedException();
        }

        public void AddScheduling(Dictionary<string, string> docDepts, string paramSched)
        {
            throw new NotImplementedException();
        }
    }
}
