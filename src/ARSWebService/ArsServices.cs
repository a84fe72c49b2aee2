/*
 * Handles appointment registration and cancellation requests that arrive as XML strings, and
 * answers each one with an XML string holding FlagSuc, ReturnValue and ErrMsg. Each call gets its
 * own instance, so the inherited hisDataObj and transfer start fresh. AddAppointmentInfo fills
 * hisDataObj with the operator's account, hospital and department before it builds the business
 * objects. It then resolves the patient, validates the request, inserts through FPatInfo and runs
 * transfer, rolling it back on any exception. CancelOrder treats a true result from one validation
 * call as a successful cancellation and does not use transfer.
 */
using System;
using System.Data;
using System.ServiceModel;
using System.Web;
using System.Xml;
using ZYUtilTools;

namespace ARSWebService
{
    /// <summary>
    /// 门诊预约服务提供类
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ArsServices : Common.AbstractBLL, IArsServices
    {
        #region IArsServices 成员

        public void DoWork()
        {
            //方法是一个空实现，主要是为了内部判断调用过哪个方法
        }

        /// <summary>
        /// 预约挂号（Type：1-有卡，2-无卡）
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string AddAppointmentInfo(string InValue)
        {
            #region 测试返回值
            //返回值格式
            //      1.正确时成功标志为1时只有返回值 注：返回值的格式为"1|123" |前为病人索引号，后为预约挂号索引号
            //      2.正确时成功标志为1时是空串
            //      3.结果不正确时标志为0时有异常信息
            //      4.结果不正确时标志为0时是空串
            //返回值
            string type = "";
            string outPatCode = "";
            string ErrMessage = "";
            //成功标志：“0”-不成功，“1”-成功
            string strFlagSuc = "0";
            string resultValue = "";
            // The placeholders are filled by string.Format in this order: {0} is the success flag,
            // {1} is the value returned to the caller, {2} is the error text.
            string strResult = "<?xml version='1.0' encoding='utf-8' standalone='yes' ?><output><FlagSuc>{0}</FlagSuc><ReturnValue>{1}</ReturnValue><ErrMsg>{2}</ErrMsg></output>";
            #endregion
            Model.AppointmentRegister.RegisterInfo info = new Model.AppointmentRegister.RegisterInfo();
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                // The Transfer is created before the XML is parsed, so the catch block has one to
                // roll back even when LoadXml fails.
                transfer = new Transfer();
                xmldoc.LoadXml(InValue);
                // A missing node makes SelectSingleNode return null, and the
                // NullReferenceException lands in the outer catch, where its message becomes
                // ErrMsg with FlagSuc 0.
                type = xmldoc.SelectSingleNode("//data//Type").InnerText;
                outPatCode = xmldoc.SelectSingleNode("//data//OutPatCode").InnerText;
                // Type "1" treats OutPatCode as a card number and "2" as an identity number. Any
                // other value leaves both empty, so the patient is handled as having no card, and
                // the request fails later in validation or in the default case below.
                switch (type)
                {
                    case "1":
                        info.RegisterCardId = outPatCode;
                        break;
                    case "2":
                        info.IdCard = outPatCode;
                        break;
                }
                #region 给出预约的职工账户/操作员id，并获取对应的对象
                info.DocId = xmldoc.SelectSingleNode("//data//DocId").InnerText;
                // hisDataObj is created lazily, because GetSysUser and every business object below
                // need it.
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
                }
                // The operator's account id is stored first, and the hospital and department from
                // the looked-up account follow, so the objects built later with hisDataObj carry
                // the operator's context.
                hisDataObj.UserSysId = info.DocId;
                Model.SystemUser systemUser = GetSysUser(info.DocId);
                if (systemUser == null)
                {
                    throw new Exception("获取工作人员系统账号信息模型失败！");
                }
                if (systemUser.IsInvalid)
                {
                    throw new Exception("工作人员系统账号信息已经作废！");
                }
                hisDataObj.HospitalId = systemUser.HospitalId;
                hisDataObj.DeptId = systemUser.DeptId;
                #endregion
                info.DeptId = hisDataObj.DeptId;
                info.TimeDianId = xmldoc.SelectSingleNode("//data//AppointmentTimeId").InnerText;
                // The time is parsed with DateTime.Parse, so an unreadable value raises
                // FormatException and is reported through the outer catch.
                info.RegisterTime2 = DateTime.Parse(xmldoc.SelectSingleNode("//data//AppointmentTime").InnerText);
                // Only the time of day is kept as TimeDian; an AppointmentTime whose time part is
                // 09:15 gives "09:15:00".
                info.TimeDian = info.RegisterTime2.TimeOfDay.ToString();

                // Booking time comes from hisDataObj.DateTimeNow, not from the request. It is
                // stored both as a DateTime and as text formatted yyyy-MM-dd HH:mm:ss.
                info.AppointTime = hisDataObj.DateTimeNow;
                info.RegisterTime = hisDataObj.DateTimeNow.ToString("yyyy-MM-dd HH:mm:ss");
                // AppointmentSource must be an integer. Other text makes Convert.ToInt32 throw,
                // and the failure is returned as ErrMsg.
                info.AppointmentSource = Convert.ToInt32(xmldoc.SelectSingleNode("//data//AppointmentSource").InnerText);
                //判断用户是有就诊卡还是无就诊卡
                if (!string.IsNullOrEmpty(info.RegisterCardId))
                {
                    ZYARSBLL.PatAppointmentInfoBll outBll = new ZYARSBLL.PatAppointmentInfoBll(hisDataObj);
                    // The card must match exactly one row, which supplies OUT_PAT_ID. Zero or
                    // several rows return early from inside the try, so neither ExecuteAll nor
                    // RollbackTran runs for those requests.
                    DataSet dataset = outBll.getInfoByCardId(info.RegisterCardId);
                    //判断是否存在该卡
                    if (dataset.Tables[0].Rows.Count == 1)
                    {
                        info.OutPatId = dataset.Tables[0].Rows[0]["OUT_PAT_ID"].ToString();
                    }
                    else if (dataset.Tables[0].Rows.Count == 0)
                    {
                        return string.Format(strResult, "0", "", "没找到有效的就诊卡信息");
                    }
                    else
                    {//数据异常!存在同卡号有效的卡
                        return string.Format(strResult, "0", "", "存在同卡号的就诊卡");
                    }
                }
                else
                {
                    // "-1" stands in as the patient id when no card number was given.
                    info.OutPatId = "-1";
                }
                ZYARSBLL.ARS.FPatInfo dal = new ZYARSBLL.ARS.FPatInfo(transfer, hisDataObj);
                // When validation returns false, ErrMessage holds its reason. No insert runs,
                // FlagSuc stays "0", and transfer.ExecuteAll below is still called.
                ZYARSBLL.BDataEffectivenessValidationFace check = new ZYARSBLL.BDataEffectivenessValidationFace(transfer, hisDataObj);
                //校验前台的传入数据是否合法有效
                bool checkflag = check.checkDataEffectivenessValidation(dal, xmldoc.SelectSingleNode("//data//Type").InnerText, info, ref ErrMessage);
                if (checkflag)
                {
                    switch (xmldoc.SelectSingleNode("//data//Type").InnerText)
                    {
                        case "1":
                            resultValue = dal.InsertPatInfoForHasCard(info, "0", "");
                            //成功标志：“0”-不成功，“1”-成功
                            strFlagSuc = "1";
                            break;
                        case "2":
                            resultValue = dal.InsertPatInfoForUnHasCard(info, "0", "");
                            strFlagSuc = "1";
                            break;
                        default:
                            strFlagSuc = "0";
                            ErrMessage = "传入参数错误(无法区分是有卡还是无卡患者)";
                            break;
                    }
                }
                try
                {
                    // If ExecuteAll fails, resultValue is cleared and the exception rethrown, so
                    // the outer catch rolls back and the reply carries no id.
                    transfer.ExecuteAll();
                }
                catch(Exception ex)
                {
                    resultValue = "";
                    throw;
                }
            }
            catch (Exception ex)
            {
                ErrMessage = ex.Message;
                strFlagSuc = "0";
                // The transfer is marked failed before RollbackTran is called.
                transfer.LastOperationSuccess = false;
                transfer.RollbackTran();
            }
            // Only the part after the first '|' is returned: a resultValue of "1|123" gives
            // ReturnValue "123", and an empty resultValue stays empty.
            return string.Format(strResult, strFlagSuc, resultValue != "" ? resultValue.Split('|')[1] : resultValue, ErrMessage);
        }

        /// <summary>
        /// 2 取消预约挂号
        /// </summary>
        /// <param name="InValue"></param>
        /// <returns></returns>
        public string CancelOrder(string InValue)
        {
            //返回值
            string resultValue = "0";
            string ErrMessage = "";
            //成功标志：“0”-不成功，“1”-成功
            string strFlagSuc = "0";
            string strResult = "<?xml version='1.0' encoding='utf-8' standalone='yes'?><output><FlagSuc>{0}</FlagSuc><ReturnValue>{1}</ReturnValue><ErrMsg>{2}</ErrMsg></output>";
            XmlDocument xmldoc = new XmlDocument();

            // This lazy creation sits outside the try, so a failure here is not turned into an XML
            // error reply.
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(LocDataBaseInfo.GetDataBaseNow());
            }
            try
            {
                xmldoc.LoadXml(InValue);
                // RegisterId is the only input read. The check object and FPatInfo are built
                // without a Transfer, so no ExecuteAll or rollback happens in this method.
                string registerId = xmldoc.SelectSingleNode("//data//RegisterId").InnerText;
                ZYARSBLL.BDataEffectivenessValidationFace check = new ZYARSBLL.BDataEffectivenessValidationFace(hisDataObj);
                //校验传入的参数是否合法
                if (check.checkCancelOrderDate(new ZYARSBLL.ARS.FPatInfo(hisDataObj), registerId, ref ErrMessage))
                {
                    //预约取消成功
                    strFlagSuc = "1";
                }
            }
            catch (Exception er)
            {
                ErrMessage = er.Message;
                strFlagSuc = "0";
            }
            // ReturnValue is always empty for a cancellation; success is reported only through
            // FlagSuc.
            return string.Format(strResult, strFlagSuc, "", ErrMessage);

        }
        #endregion
        /// <summary>
        /// 根据编码查询对应的实体
        /// </summary>
        /// <param name="systemUserId"></param>
        /// <returns></returns>
        public Model.SystemUser GetSysUser(string systemUserId)
        {
            // hisDataObj must already exist, because the SystemUserBL is built from it;
            // AddAppointmentInfo creates it before calling here.
            Common.SystemUserBL systemUserBL = new Common.SystemUserBL(hisDataObj);
            return systemUserBL.GetSystemUserById(systemUserId);
        }

      
    }
}
