/*
 * WCF service contract whose operations besides DoWork return strings; bookOrder, cancelOrder and
 * queryOrdersStatus take an action plus a message, while the others take a single input string.
 */
using System.ServiceModel;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// 服务器向医院端调用的接口
    /// </summary>
    [ServiceContract]
    public interface IInterconnectionForArs
    {

        [OperationContract]
        void DoWork();

        [OperationContract]
        string queryDeptInfos(string InValue);

        [OperationContract]
        string querySchedules(string InValue);

        [OperationContract]
        string queryAppointTimes(string InValue);

        [OperationContract]
        string bookOrder(string action, string message);

        [OperationContract]
        string cancelOrder(string action, string message);

        [OperationContract]
        string queryOrdersStatus(string action, string message);

        [OperationContract]
        string queryStopSchedules(string InValue);

        [OperationContract]
        string queryDoctors(string InValue);
    }
}
