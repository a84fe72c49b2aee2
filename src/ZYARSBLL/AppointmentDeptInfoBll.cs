using System;
using System.Data;
using System.Xml;
using Common;
using Common.DataBase;
using ZYUtilTools;

namespace ZYARSBLL
{
    /// <summary>
    /// 可预约科室、医生、号源与预约记录
    /// </summary>
    public class AppointmentDeptInfoBll : AbstractBLL
    {
        public AppointmentDeptInfoBll(HISDataObj hisDataObj) : base(null, hisDataObj)
        {
        }

        /// <summary>
        /// 配置表中一个配置名的XML文档，不存在返回 null
        /// </summary>
        public XmlDocument GetConfig(string tableName, string configName)
        {
            return DataBaseInfo.GetConfig(tableName, configName);
        }

        public DataSet GetCanAppointmentDepts(string hosId, DateTime dateFrom, DateTime dateTo)
        {
            throw new NotImplementedException();
        }

        public DataSet GetCanAppointmentDocs(string hosId, DateTime dateFrom, DateTime dateTo)
        {
            throw new NotImplementedException();
        }

        public DataSet GetAppRecord(string hosId, string deptId, string docId, DateTime dateBegin, DateTime dateEnd, bool withInvalid)
        {
            throw new NotImplementedException();
        }

        public DataSet QueryNumbers(string sid)
        {
            throw new NotImplementedException();
        }

        public DataSet SelectTimeInfo(string timeDianId)
        {
            throw new NotImplementedException();
        }
    }
}
