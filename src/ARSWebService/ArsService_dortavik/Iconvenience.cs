using System.ServiceModel;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// 服务器向医院端调用的接口
    /// </summary>
    [ServiceContract]
    public interface Iconvenience
    {

        /// <summary>
        /// Every operation takes one XML string, InValue, and returns a string.
        /// </summary>
        [OperationContract]
        void DoWork();


        /// <summary>
        /// 3) 服务器向医院端调用的接口（1）查询门诊科室及医生信息 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string queryDeptInfos(string InValue);


        /// <summary>
        /// 3) 服务器向医院端调用的接口（4）预约转账支付结果 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string querySchedules(string InValue);

        /// <summary>
        /// 3) 服务器向医院端调用的接口（5）查询医院可预约时间段 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string queryAppointTimes(string InValue);

        /// <summary>
        /// 3) 服务器向医院端调用的接口（6）预约接口 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string bookOrder(string InValue);


        /// <summary>
        /// 3) 服务器向医院端调用的接口（7）退号接口 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string cancelOrder(string InValue);


        /// <summary>
        /// 3) 服务器向医院端调用的接口（8）查询患者预约记录及状态 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string queryOrdersStatus(string InValue);


        /// <summary>
        ///  3) 服务器向医院端调用的接口（9）查询医院停诊信息 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string queryStopSchedules(string InValue);


        /// <summary>
        /// 3) 服务器向医院端调用的接口（10）查询复诊患者信息 XML格式
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        [OperationContract]
        string queryDoctors(string InValue);


        /// <summary>
        /// This is the only operation here without a doc comment, and it follows the same
        /// single-string-in, string-out form as the others.
        /// </summary>
        [OperationContract]
        string cancelClinicPay(string InValue);
    }
}
