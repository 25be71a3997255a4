/*
 * Static helpers over MySql.Data in which every call builds its own connection from MySqlConnStr
 * and disposes it before returning, so no connection, command or transaction outlives a call.
 * Reads come back as a filled DataTable, single statements give the affected-row count, and a list
 * of statements runs inside one transaction. Callers pass values as MySqlParameter objects, except
 * in ExecuteSqlTran, which takes bare SQL text.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace ZalbeNo.Common
{
    /// <summary>
    /// MySql数据库操作类，异常由调用方捕获并写日志
    /// </summary>
    public class MySqlHelper
    {
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public static string MySqlConnStr = ConfigurationManager.AppSettings["MySqlConnStr"];

        /// <summary>
        /// 查询返回数据表
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="parms">参数</param>
        /// <returns></returns>
        public static DataTable QueryTable(string sql, params MySqlParameter[] parms)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(MySqlConnStr))
            using (MySqlDataAdapter da = new MySqlDataAdapter(sql, conn))
            {
                da.SelectCommand.Parameters.AddRange(parms);
                // Fill opens the closed connection itself and closes it again afterwards, so
                // unlike Execute no explicit Open is needed.
                da.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行语句，返回影响行数
        /// </summary>
        /// <param name="sql">执行语句</param>
        /// <param name="parms">参数</param>
        /// <returns></returns>
        public static int Execute(string sql, params MySqlParameter[] parms)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlConnStr))
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parms);
                // ExecuteNonQuery needs an open connection, and the using blocks close it even
                // when the statement throws.
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务里执行多条语句，有一条失败则全部回滚；空集合不执行任何语句
        /// </summary>
        /// <param name="sqlList">语句集合</param>
        public static void ExecuteSqlTran(List<string> sqlList)
        {
            using (MySqlConnection conn = new MySqlConnection(MySqlConnStr))
            {
                conn.Open();
                using (MySqlTransaction tran = conn.BeginTransaction())
                {
                    // Statements run in list order with no parameters, so any values must already
                    // be written into the SQL text.
                    foreach (string sql in sqlList)
                    {
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn, tran))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Commit is reached only after every statement succeeded. An exception skips
                    // it, and disposing the uncommitted transaction discards the earlier
                    // statements. With an empty list an empty transaction is committed.
                    tran.Commit();
                }
            }
        }
    }
}
