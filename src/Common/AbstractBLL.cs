/*
 * Base class for business classes. It holds the call context and an optional unit of work, and
 * sends every write through Write. A class built with a Transfer queues its statements, and one
 * built without a Transfer runs them at once. TimeDianFree is an SQL fragment that subclasses
 * paste into queries where the time slot is aliased T.
 */
using Common.DataBase;
using ZYUtilTools;

namespace Common
{
    /// <summary>
    /// 业务类的基类：调用上下文 hisDataObj 与工作单元 transfer。
    /// 以 Transfer 构造的业务类把写操作排入它的队列，否则立即执行。
    /// </summary>
    public abstract class AbstractBLL
    {
        protected HISDataObj hisDataObj;

        protected Transfer transfer;

        /// <summary>
        /// SQL条件：时点 T 未被预约（没有未作废的预约挂号记录）
        /// </summary>
        protected const string TimeDianFree = "NOT EXISTS (SELECT 1 FROM MASSUN.REGISTER R WHERE R.TIME_DIAN_ID = T.AUTO_ID AND R.ORDER_STATE <> '2')";

        protected AbstractBLL()
        {
        }

        /// <summary>
        /// hisDataObj 为空时取数据库当前时间
        /// </summary>
        protected AbstractBLL(Transfer transfer, HISDataObj hisDataObj)
        {
            this.transfer = transfer;
            // A null context is replaced by one stamped with the database time, so subclasses
            // never see a null hisDataObj.
            this.hisDataObj = hisDataObj ?? new HISDataObj(DataBaseInfo.GetDataBaseNow());
        }

        /// <summary>
        /// 写操作：有工作单元时排队，否则立即执行
        /// </summary>
        protected void Write(string sql, params object[] args)
        {
            if (transfer != null)
            {
                transfer.Add(sql, args);
            }
            else
            {
                Transfer.Execute(sql, args);
            }
        }
    }
}
