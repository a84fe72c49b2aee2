using System.ServiceModel;

namespace ARSWebService
{
    [ServiceContract]
    public interface IArsServices2
    {
        /// <summary>
        /// Operations 5 and 6 repeat those of IArsServices with the same return convention, "0" for
        /// failure and "1" for success.
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// （1）平台调用查询科室信息接口（QueryDept）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryDept(string inValue);

        /// <summary>
        /// （2）平台调用获取在线医生列表接口（QueryDoctor）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryDoctor(string inValue);

        /// <summary>
        /// （3）平台调用就诊日期及门诊流水号查询接口（QueryAppointmentRecord）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryAppointmentRecord(string inValue);

        /// <summary>
        /// （4）平台调用获取医院排班剩余号源信息及数量（QueryNumbers）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        [OperationContract]
        string QueryNumbers(string inValue);

        /// <summary>
        /// （5）平台调用新增预约及挂号接口（addAppointmentInfo）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns>0失败 1成功</returns>
        [OperationContract]
        string AddAppointmentInfo(string inValue);

        /// <summary>
        /// （6）平台调用取消预约及退号接口cancelOrder）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns>0失败 1成功</returns>
        [OperationContract]
        string CancelOrder(string inValue);
    }
}
