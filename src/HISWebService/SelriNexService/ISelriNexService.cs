using System.ServiceModel;

namespace HISWebService.SelriNexService
{
    /// <summary>
    /// 预约挂号接入接口
    /// </summary> 
    [ServiceContract]
    public interface ISelriNexService
    {

        /// <summary>
        /// Login and getHosinfo take no arguments, while every other operation needs the account
        /// and parameter strings.
        /// </summary>
        [OperationContract]
        void DoWork();


        /// <summary>
        /// 用户登录
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string Login();

        /// <summary>
        /// 医院基本信息
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        string getHosinfo();

        /// <summary>
        /// 查询预约记录
        /// </summary>
        /// <param name="bespsdt"></param>
        /// <param name="bespedt"></param>
        /// <param name="stat"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        [OperationContract]
        string getBespOrderHis(string bespsdt, string bespedt, string stat, string param);

        /// <summary>
        /// 添加号源信息
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="zkdm"></param>
        /// <param name="ysxm"></param>
        /// <param name="sfyy"></param>
        [OperationContract]
        void AddScheduling(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string zkdm, string ysxm, string sfyy, string paramSched);


        /// <summary>
        /// 预约平台
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="pbid"></param>
        [OperationContract]
        bool Appointment(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string paramSched);


        /// <summary>
        /// 预约平台非本人
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="pbid"></param>
        /// <param name="xb"></param>
        [OperationContract]
        bool AppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched);


        /// <summary>
        /// 预约退号
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="bespsdt"></param>
        /// <param name="bespedt"></param>
        /// <param name="stat"></param>
        [OperationContract]
        bool GetAppointment(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched);


        /// <summary>
        /// 本人预约
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="xm"></param>
        /// <param name="sfz"></param>
        /// <param name="klx"></param>
        /// <param name="kh"></param>
        /// <param name="sbbh"></param>
        [OperationContract]
        bool GetAppointmentOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched);


        /// <summary>
        /// 非本人预约退款
        /// </summary>
        /// <param name="zhlx"></param>
        /// <param name="zhm"></param>
        /// <param name="mm"></param>
        /// <param name="param"></param>
        /// <param name="yydm"></param>
        /// <param name="bespsdt"></param>
        /// <param name="bespedt"></param>
        /// <param name="stat"></param>
        [OperationContract]
        bool GetAppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched);

    }
}
