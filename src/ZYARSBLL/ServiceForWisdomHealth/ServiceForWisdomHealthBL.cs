using System;
using Common;
using ZYUtilTools;

namespace ZYARSBLL.ServiceForWisdomHealth
{
    /// <summary>
    /// 智慧健康接口：&lt;interface&gt;&lt;funcode&gt;…&lt;/funcode&gt;…&lt;/interface&gt;
    /// </summary>
    public class ServiceForWisdomHealthBL : AbstractBLL
    {
        public ServiceForWisdomHealthBL(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public string getDeptInfoWithscheduled(string inValue)
        {
            throw new NotImplementedException();
        }

        public string getDocInfoWithscheduledByDeptId(string inValue)
        {
            throw new NotImplementedException();
        }

        public string getDocInfoWithscheduledByDeptIdAndDocId(string inValue)
        {
            throw new NotImplementedException();
        }

        public string getDocTimeDianInfoCanUseDetails(string inValue)
        {
            throw new NotImplementedException();
        }

        public string appointment(string inValue)
        {
            throw new NotImplementedException();
        }

        public string cancelAppointment(string inValue)
        {
            throw new NotImplementedException();
        }

        public string GetMzQueue(string inValue)
        {
            throw new NotImplementedException();
        }

        public void AddErrorLog(string request, string response, string other, string funCode, string message)
        {
            throw new NotImplementedException();
        }
    }
}
