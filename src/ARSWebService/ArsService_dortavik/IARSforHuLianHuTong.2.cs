using System.ServiceModel;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// 服务器向医院端调用的接口
    /// </summary>
    [ServiceContract]
    public interface IARSforHuLianHuTong
    {

        /// <summary>
        /// DoWork is a placeholder operation kept on each contract.
        /// </summary>
        [OperationContract]
        void DoWork();

        /// <summary>
        ///   接口服务地址：http://xxxxxx:8080/ArsService_dortavik/IARSforHuLianHuTong.svc/HIPMessageServer
        /// </summary>
        /// <param name="action"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        [OperationContract]
        string HIPMessageServer(string action,string message);
    }
}
