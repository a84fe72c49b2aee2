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

        public DataSet GetAllTimes()
        {
            throw new NotImplementedException();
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
