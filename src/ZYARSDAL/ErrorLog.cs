/*
 * Writes one error record at once through Transfer.Execute on its own connection, outside any
 * queued unit of work; null arguments are stored as database nulls.
 */
using ZYUtilTools;

namespace ZYARSDAL
{
    /// <summary>
    /// 错误日志（ERROR_LOG）
    /// </summary>
    public static class ErrorLog
    {
        /// <summary>
        /// 记录一条错误日志
        /// </summary>
        public static void AddErrorLog(string funName, string message, string className)
        {
            Transfer.Execute("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME, MESSAGE, CLASS_NAME) VALUES (@p0, @p1, @p2)", funName, message, className);
        }
    }
}
