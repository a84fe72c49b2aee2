using System.ServiceModel;

namespace ARSWebService
{
    [ServiceContract]
    public interface IArsServices
    {
      
        /// <summary>
        /// Per the comments below, AddAppointmentInfo and CancelOrder return "0" on failure and "1"
        /// on success.
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        /// （1）平台调用新增预约及挂号接口（addAppointmentInfo）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns>0失败 1成功</returns>
        [OperationContract]
        string AddAppointmentInfo(string InValue);

        /// <summary>
        /// （2）平台调用取消预约及退号接口cancelOrder）
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns>0失败 1成功</returns>
        [OperationContract]
        string CancelOrder(string InValue);
    }
}
