/*
 * Receives an action name and an XML message over WCF, looks up the staff account named by the
 * message's userSysId, and fills hisDataObj with that account's hospital and department. It then
 * passes the message to the ServiceforHuLianHuTongBLARS method that matches the action and returns
 * that object's success-or-failure text. Problems found along the way are returned as a data
 * element with IsFlag 0 and an error text.
 */
using System;
using System.ServiceModel;
using Common;
using ZYARSDAL;
using System.Xml;
using ZYUtilTools;
using ZYARSBLL;

namespace ARSWebService.ArsService_dortavik
{
    /// <summary>
    /// 服务器向医院端调用的接口
    /// </summary>
    [ServiceContract]
    public interface IARSforHuLianHuTong
    {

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


    /// <summary>
    /// PerCall creates a new service instance for each request.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ARSforHuLianHuTong : AbstractBLL, IARSforHuLianHuTong
    {
        public void DoWork()
        {
        }

        public string HIPMessageServer(string action, string message)
        {
            // Only the exact empty string is caught here, and message is checked before action.
            if (message == string.Empty)
            {
                return "<data><error>message参数为空</error><IsFlag>0</IsFlag><source></source></data>";
            }
            if (action == string.Empty)
            {
                return "<data><error>action参数为空</error><IsFlag>0</IsFlag><source></source></data>";
            }

            System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
            XmlDoc.XmlResolver = null;
            // Parsing and the userSysId lookup run outside the try, so malformed XML or a missing
            // userSysId node surfaces as a service exception rather than a data error reply.
            XmlDoc.LoadXml(message);
            // The "//data//userSysId" path finds a userSysId element at any depth below any data
            // element.
            string strSystemUserId = XmlDoc.SelectSingleNode("//data//userSysId").InnerText;
            // A new HISDataObj is built, from the database's current time, only when none exists
            // yet.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            hisDataObj.UserSysId = strSystemUserId;
            SystemUserBL clsSystemUserBL = new SystemUserBL(hisDataObj);
            //工作人员模型
            Model.SystemUser theSystemUserModel = clsSystemUserBL.GetSystemUserById(strSystemUserId);
            if (theSystemUserModel == null)
            {
                return "<data><error>获取工作人员系统账号信息模型失败！</error><IsFlag>0</IsFlag><source></source></data>";
            }
            if (theSystemUserModel.IsInvalid)
            {
                return "<data><error>工作人员系统账号信息已经作废！</error><IsFlag>0</IsFlag><source></source></data>";
            }
            // Copying the account's hospital and department means the business calls below run in
            // that user's context.
            hisDataObj.HospitalId = theSystemUserModel.HospitalId;
            hisDataObj.DeptId = theSystemUserModel.DeptId;

            // The action is given both to the constructor and to the switch below. An action that
            // matches no case calls no method, but GetSuccessOrFailure is still returned.
            var clsServiceforHuLianHuTongBLARS = new ServiceforHuLianHuTongBLARS(hisDataObj, action);

            try
            {
                switch (action)
                { 
                    //就诊人注册
                    case "PatientRegistryFindCandidatesQuery":
                        clsServiceforHuLianHuTongBLARS.PatientRegistryFindCandidatesQuery(message);
                        
						break;

                    //专家查询
					case "ProviderDetailsQuery":
                        clsServiceforHuLianHuTongBLARS.ProviderDetailsQuery(message);
						break;

                    //机构科室查询
					case "OrganizationDetailQuery":
                        clsServiceforHuLianHuTongBLARS.OrganizationDetailQuery(message);
						break;
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() already contains the message, so the text appears twice before
                // escaping.
                return "<data><error>" + System.Security.SecurityElement.Escape(ex.Message + ex.ToString()) + "</error><IsFlag>0</IsFlag><source></source></data>";
            }
            // The switch throws away the business methods' return values; the reply depends only
            // on the state they leave in this object.
            return clsServiceforHuLianHuTongBLARS.GetSuccessOrFailure();
        }
	}
}
