using System;
using Common;
using ZYUtilTools;

namespace ZYHISBLLComm
{
    /// <summary>
    /// 预约平台客户端（地址与账号见站点配置）
    /// </summary>
    public class WebServiceForSelriNex : AbstractBLL
    {
        public WebServiceForSelriNex(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        public WebServiceForSelriNex(Transfer transfer, HISDataObj hisDataObj) : base(transfer, hisDataObj)
        {
        }

        public LoginResultInfo GetLicense()
        {
            throw new NotImplementedException();
        }

        public LoginResultInfo GetLicense(string jgdm, string zhlx, string zhm, string mm, string param)
        {
            throw new NotImplementedException();
        }

        public string getHosinfo()
        {
            throw new NotImplementedException();
        }

        public AppointmentInfos getBespOrderHis(string bespsdt, string bespedt, string stat, string param)
        {
            throw new NotImplementedException();
        }

        public DocInfoAndSchedulingInfos GetDocInfoAndSchedulingInfo(string license, string jgdm, string yydm, string zkdm, string ysxm, string sfyy, string paramSched)
        {
            throw new NotImplementedException();
        }

        public AppointmentInfos Appointment(string license, string jgdm, string pbid, string paramSched)
        {
            throw new NotImplementedException();
        }

        public AppointmentInfos AppointmentNotOwer(string license, string jgdm, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched)
        {
            throw new NotImplementedException();
        }

        public AppointmentInfos GetAppointmentInfoOwer(string license, string jgdm, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            throw new NotImplementedException();
        }

        public AppointmentInfos GetAppointmentInfoNotOwer(string license, string jgdm, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched)
        {
            throw new NotImplementedException();
        }
    }
}
