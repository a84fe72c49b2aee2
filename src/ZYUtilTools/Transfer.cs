/*
 * Wraps PostgreSQL access through Npgsql. Query, Scalar and Execute each open a fresh connection
 * from the configured connection string, bind positional arguments, and close the connection when
 * done. An instance collects write statements with Add and replays them in order inside one
 * transaction on ExecuteAll, so everything queued commits together or not at all.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace ZYUtilTools
{
    /// <summary>
    /// 工作单元：以它构造的BLL把写操作排入队列，ExecuteAll 在一个事务中全部提交，RollbackTran 全部放弃。
    /// 静态方法是各BLL共用的数据库访问（参数按顺序命名为 @p0、@p1…）。
    /// </summary>
    public class Transfer
    {
        /// <summary>
        /// Pending statements with their arguments, in the order they were added; the list is
        /// cleared after a successful commit or by RollbackTran.
        /// </summary>
        private readonly List<KeyValuePair<string, object[]>> commands = new List<KeyValuePair<string, object[]>>();

        public Transfer()
        {
            LastOperationSuccess = true;
        }

        /// <summary>
        /// 最近一次操作是否成功
        /// </summary>
        public bool LastOperationSuccess { get; set; }

        /// <summary>
        /// 排入一条写语句
        /// </summary>
        public void Add(string sql, params object[] args)
        {
            commands.Add(new KeyValuePair<string, object[]>(sql, args));
        }

        /// <summary>
        /// 在一个事务中执行排队的全部语句
        /// </summary>
        public void ExecuteAll()
        {
            // If any statement throws, the transaction is disposed without Commit, and Npgsql
            // rolls it back. The clear and the flag reset below are then skipped, so the queue
            // still holds every statement.
            using (NpgsqlConnection conn = Open())
            using (NpgsqlTransaction tran = conn.BeginTransaction())
            {
                foreach (KeyValuePair<string, object[]> item in commands)
                {
                    Command(conn, item.Key, item.Value).ExecuteNonQuery();
                }
                tran.Commit();
            }
            commands.Clear();
            LastOperationSuccess = true;
        }

        /// <summary>
        /// 放弃排队的全部语句
        /// </summary>
        public void RollbackTran()
        {
            commands.Clear();
        }

        public static DataSet Query(string sql, params object[] args)
        {
            DataSet ds = new DataSet();
            using (NpgsqlConnection conn = Open())
            {
                new NpgsqlDataAdapter(Command(conn, sql, args)).Fill(ds);
            }
            foreach (DataTable table in ds.Tables)
            {
                foreach (DataColumn column in table.Columns)
                {
                    // PostgreSQL reports unquoted column names in lower case; upper-casing them
                    // lets callers index rows as item["DEPT_ID"].
                    column.ColumnName = column.ColumnName.ToUpperInvariant();
                }
            }
            return ds;
        }

        public static object Scalar(string sql, params object[] args)
        {
            using (NpgsqlConnection conn = Open())
            {
                object value = Command(conn, sql, args).ExecuteScalar();
                // ExecuteScalar gives null when there is no row, and SQL NULL is mapped to null as
                // well, so callers only need to test for null.
                return value == DBNull.Value ? null : value;
            }
        }

        public static int Execute(string sql, params object[] args)
        {
            using (NpgsqlConnection conn = Open())
            {
                return Command(conn, sql, args).ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["massun"].ConnectionString);
            conn.Open();
            return conn;
        }

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] args)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < args.Length; i++)
            {
                // Argument i binds to @pi, so the second value goes to @p1. A null argument is
                // bound as DBNull, which makes it SQL NULL.
                cmd.Parameters.AddWithValue("p" + i, args[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
