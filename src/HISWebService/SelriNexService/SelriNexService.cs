/*
 * Exposes a per-call service that talks to an outside appointment platform through
 * WebServiceForSelriNex and copies the appointments it returns into local tables through
 * AppointmentBL. The constructor gives every instance a hisDataObj from the current database
 * settings. Methods that take account details first call GetLicense with them and pass the license
 * to the remote call that follows. Several methods share one import path: for each fetched
 * appointment, a time slot is looked up by department and time. When one is found, the patient is
 * written as a no-card patient, then a real-count record is written for the doctor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZYUtilTools;

namespace HISWebService.SelriNexService
{
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.PerCall)]
    public class SelriNexService : Common.AbstractBLL, ISelriNexService
    {
        /// <summary>
        /// Each call gets a new instance, so this ensures hisDataObj exists before any method runs;
        /// the null checks inside the methods repeat this guard.
        /// </summary>
        public SelriNexService()
        {
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(ARSWebService.LocDataBaseInfo.GetDataBaseNow());
            }
        }

        #region ISelriNexService 成员

        public void DoWork()
        {
            //方法是一个空实现，主要是为了内部判断调用过哪个方法
        }

        #endregion

        /// <summary>
        /// 获取登录的授权秘钥
        /// </summary>
        /// <returns></returns>
        public string Login()
        {
            if (hisDataObj == null)
            {
                hisDataObj = new HISDataObj(ARSWebService.LocDataBaseInfo.GetDataBaseNow());
            }
            // The remote helper is built with the service's hisDataObj here. The credential-taking
            // methods below pass null instead.
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(hisDataObj);
            LoginResultInfo loginResultInfo = wsForSelriNex.GetLicense();
            // A null result from GetLicense gives an empty string, so callers get "" rather than
            // an exception when no license is returned.
            if (loginResultInfo != null)
            {
                return loginResultInfo.license;
            }
            else { return ""; }
        }

        /// <summary>
        /// 获取HISWEBSERVICE可用方法
        /// </summary>
        /// <returns></returns>
        public string getHosinfo()
        {
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(hisDataObj);
            // The host information string from the helper is returned unchanged.
            return wsForSelriNex.getHosinfo();
        }

        /// <summary>
        /// 获取期间【预约状态】范围内的预约记录【预约挂号】
        /// yyyy-MM-dd HH:mm:ss
        /// 【预约挂号】中对原被要取病人信息的匹配：患者身份证
        /// 【预约挂号】中对预约记录【科室】或者【班次】的匹配：deptId科室代码 + 预约时间（0915） + 分割字符 + deptId科室代码 + 预约日期
        /// 【预约挂号】中对预约记录【医生】或者【排班】的匹配：匹配种类类型 + 分割字符 + 匹配代码 + 预约时间
        /// 获取期间【预约状态】范围内的预约记录【预约挂号】
        /// </summary>
        /// <param name="bespsdt">起始日期（查询条件）yyyy-MM-dd</param>
        /// <param name="bespedt">截止日期（查询条件）yyyy-MM-dd</param>
        /// <param name="stat">预约状态（0-已预约，1-已就诊，2-已取消，3-已爽约）</param>
        /// <returns></returns>
        public string getBespOrderHis(string bespsdt, string bespedt, string stat, string param)
        {
            // An empty string is returned on success; on failure the exception message is returned
            // instead.
            string returnInfo = "";
            if (transfer == null)
            {
                transfer = new Transfer();
            }
            try
            {
                if (hisDataObj == null)
                {
                    hisDataObj = new HISDataObj(ARSWebService.LocDataBaseInfo.GetDataBaseNow());
                }
                // Both helpers share one Transfer, so every write in the loop goes through it. A
                // single ExecuteAll after the loop finishes the writes, and RollbackTran in the
                // catch undoes them.
                ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(transfer, hisDataObj);
                ZYHISBLLComm.ARS.AppointmentBL appointmentBL = new ZYHISBLLComm.ARS.AppointmentBL(transfer, hisDataObj);
                //默认是获取1天以后到2天以后的预约挂号数据
                if (bespsdt == null)
                {
                    // Only null triggers a default, not an empty string. If DateTimeNow falls on
                    // day D, the default range runs from D+1 to D+2, each formatted as yyyy-MM-dd.
                    bespsdt = hisDataObj.DateTimeNow.AddDays(1).ToString("yyyy-MM-dd");
                }
                //默认是获取1天以后到2天以后的预约挂号数据
                if (bespedt == null)
                {
                    bespedt = hisDataObj.DateTimeNow.AddDays(2).ToString("yyyy-MM-dd");
                }
                //获取的是已经预约未就诊的数据
                if (stat == null)
                {
                    // Status "0" selects appointments that are booked but not yet seen.
                    stat = "0";
                }
                AppointmentInfos appointmentInfos = wsForSelriNex.getBespOrderHis(bespsdt, bespedt, stat, param);
                if (appointmentInfos == null)
                {
                    throw new Exception("获取数据失败！");
                }
                // An empty result is treated as a failure, so the caller receives "未获取到预约记录！"
                // rather than an empty success string.
                if (appointmentInfos.infoList.Count <= 0)
                {
                    throw new Exception("未获取到预约记录！");
                }
                foreach (AppointmentInfo info in appointmentInfos.infoList)
                {
                    string timeDianId = appointmentBL.GetTimeDianIdByDeptId(info.deptId, info.startTime, info.endTime, info.appointmentDate);
                    // Appointments with no matching local time slot are skipped without any error.
                    if (timeDianId != "")
                    {
                        if (appointmentBL.InsertPatInfoForUnHasCard(info.appointmentId, info.certificateNo, info.appointerName, info.sex, "", "", "", "", info.phone, info.tel))
                        {
                            //insert the appoint info for hisService.realcount
                            bool flag = appointmentBL.InsertRealCountForDoc(info.appointmentId, info.certificateNo, info.docId, info.appointmentDate,
                                                                            info.startTime, info.deptId, info.appointmentSource, timeDianId);
                            // A failed write throws, so one bad record rolls back every record
                            // written earlier in the same batch.
                            if (!flag)
                            {
                                throw new Exception("写入预约信息失败！");
                            }
                        }
                        else
                        {
                            throw new Exception("写入无法患者预约基本信息失败！");
                        }
                    }
                }
                transfer.ExecuteAll();
            }
            catch (Exception ex)
            {
                returnInfo = ex.Message;
                transfer.RollbackTran();
            }
            return returnInfo;
        }

        /// <summary>
        /// 提供第三方的接口，获取医生及排班信息【预约排班】
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="yydm">医院代码</param>
        /// <param name="zkdm">专科代码</param>
        /// <param name="ysxm">医生姓名</param>
        /// <param name="sfyy">是否预约0不可以，1可以</param>
        /// <param name="paramSched">预约参数：预约日期yyyy-MM-dd,预约时间段HH24:MI:SS</param>
        public void AddScheduling(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string zkdm, string ysxm, string sfyy, string paramSched)
        {
            // These remote calls get a helper built with null, and the local schedule writer below
            // uses the service's hisDataObj. The license is read straight from GetLicense's
            // result.
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            DocInfoAndSchedulingInfos schedulingInfos = wsForSelriNex.GetDocInfoAndSchedulingInfo(license, jgdm, yydm, zkdm, ysxm, sfyy, paramSched);
            // The dictionary maps each doctor's userSysId to a department id. Dictionary.Add
            // throws ArgumentException when a userSysId appears twice, which stops the method
            // before any schedule is written.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var info in schedulingInfos.infoList)
            {
                dic.Add(info.userSysId, info.deptId);
            }
            ZYARSBLL.COMM.FaceOutWatchSchedule dal = new ZYARSBLL.COMM.FaceOutWatchSchedule(hisDataObj);
            // The same paramSched sent to the remote query is passed to the local schedule writer.
            dal.AddScheduling(dic, paramSched);
        }

        /// <summary>
        /// 预约服务
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="pbid">排班id</param>
        /// <param name="paramSched">预约参数:<SchedDt>&<PatName>&<Pattel>&<Paticard>&<PatZjh></raw></param>
        /// <returns></returns>
        public bool Appointment(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string paramSched)
        {
            bool flag = false;
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            AppointmentInfos dst = wsForSelriNex.Appointment(license, jgdm, pbid, paramSched);
            // Success means the remote call returned an object with a count above zero; the
            // returned records are not stored locally.
            if (dst != null && dst.count > 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 预约服务
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="pbid">排班id</param>
        /// <param name="paramSched">预约参数:<SchedDt>&<PatName>&<Pattel>&
        /// <AcOwner>8&<Paticard>&患者健康卡
        /// <idcard>&1-身份证;2-医保卡;3-就诊卡;4-门诊病历本;5-医师资格证;6-记者证;7-社会保障卡;8-军官证；9-文职干部证；10-军官离休证；12-护士执业证;13-执业医师证;14-士兵证;15-军官退休证;16-警官证；17-残疾军人证（1-8级）；18-残疾人证；19-医护人员职业证书；20-院内卡；21-学生证；22-街道卡；23-户口本；24-港澳通行证；25-台湾通行证；26-港澳台来往通行证；27-港澳台身份证；28-台湾身份证；29-港澳居住证；30-台湾居住证；31-港澳台居住证；32-大陆居住证；99-其他
        /// </idcard>
        /// </AcOwner>
        /// </param>
        /// <returns></returns>
        public bool AppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string pbid, string xm, string xb, string csrq, string klx, string kh, string zjlx, string zjhm, string lxdh, string sjhm, string paramSched)
        {
            bool flag = false;
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            // The patient details are forwarded unchanged, in this order, after the license,
            // institution code and schedule id. The result is judged only by its count.
            AppointmentInfos dst = wsForSelriNex.AppointmentNotOwer(license, jgdm, pbid, xm, xb, csrq, klx, kh, zjlx, zjhm, lxdh, sjhm, paramSched);
            if (dst != null && dst.count > 0)
            {
                flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 查看预约服务非本人预约
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="yydm">医院代码</param>
        /// <param name="bespsdt">预约开始日期</param>
        /// <param name="bespedt">预约结束日期</param>
        /// <param name="stat">状态:0-已预约,1-已就诊,2-已取消,3-已爽约</param>
        /// <param name="paramSched">本人<jbh>要查询的预约号</jbh></param>
        /// <returns></returns>
        public bool GetAppointment(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            bool flag = false;
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            // This imports the returned appointments through the shared path, but AppointmentBL is
            // built without a Transfer and no ExecuteAll follows.
            AppointmentInfos dst = wsForSelriNex.GetAppointmentInfoOwer(license, jgdm, yydm, bespsdt, bespedt, stat, paramSched);
            ZYHISBLLComm.ARS.AppointmentBL aBL = new ZYHISBLLComm.ARS.AppointmentBL(hisDataObj);
            if (dst != null && dst.count > 0)
            {
                // flag is overwritten on each record that gets as far as the real-count write, so
                // the result reflects only the last such write. For three records whose last write
                // fails, false is returned even if the first two succeeded. It also stays false
                // when no record finds a time slot.
                foreach (AppointmentInfo appointinfo in dst.infoList)
                { 
                    string timeDianId = aBL.GetTimeDianIdByDeptId(appointinfo.deptId, appointinfo.startTime, appointinfo.endTime, appointinfo.appointmentDate);
                    if (timeDianId != "")
                    {
                        if (aBL.InsertPatInfoForUnHasCard(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.appointerName, appointinfo.sex, "", "", "", "", appointinfo.phone, appointinfo.tel))
                        {
                            flag = aBL.InsertRealCountForDoc(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.docId, appointinfo.appointmentDate,
                                                                            appointinfo.startTime, appointinfo.deptId, appointinfo.appointmentSource, timeDianId);
                        }
                    }
                }
            }
            return flag;
        }


        /// <summary>
        /// 查看预约非本人预约
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="yydm">医院代码</param>
        /// <param name="xm">姓名</param>
        /// <param name="sfz">身份证</param>
        /// <param name="klx">卡类型</param>
        /// <param name="kh">卡号</param>
        /// <param name="sbbh">社保编号</param>
        /// <param name="paramSched"><bh>要查询的预约号</bh></param>
        /// <returns></returns>
        public bool GetAppointmentOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string xm, string sfz, string klx, string kh, string sbbh, string paramSched)
        {
            bool flag = false;
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            // The patient's name, identity number, card type, card number and social insurance
            // number go to GetAppointmentInfoNotOwer. The results are then imported the same way
            // as in GetAppointment.
            AppointmentInfos dst = wsForSelriNex.GetAppointmentInfoNotOwer(license, jgdm, yydm, xm, sfz, klx, kh, sbbh, paramSched);
            ZYHISBLLComm.ARS.AppointmentBL aBL = new ZYHISBLLComm.ARS.AppointmentBL(hisDataObj);
            if (dst != null && dst.count > 0)
            {
                foreach (AppointmentInfo appointinfo in dst.infoList)
                {
                    string timeDianId = aBL.GetTimeDianIdByDeptId(appointinfo.deptId, appointinfo.startTime, appointinfo.endTime, appointinfo.appointmentDate);
                    if (timeDianId != "")
                    {
                        if (aBL.InsertPatInfoForUnHasCard(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.appointerName, appointinfo.sex, "", "", "", "", appointinfo.phone, appointinfo.tel))
                        {
                            // As in GetAppointment, only the last real-count write that ran
                            // decides the returned value.
                            flag = aBL.InsertRealCountForDoc(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.docId, appointinfo.appointmentDate,
                                                                            appointinfo.startTime, appointinfo.deptId, appointinfo.appointmentSource, timeDianId);
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// 查看预约非本人预约
        /// </summary>
        /// <param name="jgdm">机构代码</param>
        /// <param name="zhlx">账户类型</param>
        /// <param name="zhm">账户名</param>
        /// <param name="mm">密码</param>
        /// <param name="param">授权秘钥</param>
        /// <param name="yydm">医院代码</param>
        /// <param name="bespsdt">预约开始日期</param>
        /// <param name="bespedt">预约结束日期</param>
        /// <param name="stat">状态:0-已预约,1-已就诊,2-已取消,3-已爽约</param>
        /// <param name="paramSched">本人<jbh>要查询的预约号</jbh></param>
        /// <returns></returns>
        public bool GetAppointmentNotOwer(string jgdm, string zhlx, string zhm, string mm, string param, string yydm, string bespsdt, string bespedt, int stat, string paramSched)
        {
            bool flag = false;
            ZYHISBLLComm.WebServiceForSelriNex wsForSelriNex = new ZYHISBLLComm.WebServiceForSelriNex(null);
            string license = wsForSelriNex.GetLicense(jgdm, zhlx, zhm, mm, param).license;
            // The remote call and its arguments are the same as in GetAppointment, and so is the
            // import loop and how the result is decided.
            AppointmentInfos dst = wsForSelriNex.GetAppointmentInfoOwer(license, jgdm, yydm, bespsdt, bespedt, stat, paramSched);
            ZYHISBLLComm.ARS.AppointmentBL aBL = new ZYHISBLLComm.ARS.AppointmentBL(hisDataObj);
            if (dst != null && dst.count > 0)
            {
                foreach (AppointmentInfo appointinfo in dst.infoList)
                {
                    string timeDianId = aBL.GetTimeDianIdByDeptId(appointinfo.deptId, appointinfo.startTime, appointinfo.endTime, appointinfo.appointmentDate);
                    if (timeDianId != "")
                    {
                        if (aBL.InsertPatInfoForUnHasCard(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.appointerName, appointinfo.sex, "", "", "", "", appointinfo.phone, appointinfo.tel))
                        {
                            // The result is false when nothing was returned, when no record
                            // matched a time slot, or when the last real-count write that ran
                            // failed.
                            flag = aBL.InsertRealCountForDoc(appointinfo.appointmentId, appointinfo.certificateNo, appointinfo.docId, appointinfo.appointmentDate,
                                                                            appointinfo.startTime, appointinfo.deptId, appointinfo.appointmentSource, timeDianId);
                        }
                    }
                }
            }
            return flag;
        }
    }
}
