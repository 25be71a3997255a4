/*
 * Runs the person add, face add and door access sync for each command-line ID in that order, then
 * prints that ID's rows from tbl_sys_emp_icc_sync_state. With no arguments nothing runs.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace ZalbeNo.Common.Example
{
    /// <summary>
    /// 示例：对每个人员ID做人员新增、人像库新增、门禁授权，再打印其同步状态行
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            foreach (string eid in args)
            {
                EmpSyncIccHelper.EmpInfoAdd(eid);
                EmpSyncIccHelper.EmpImgAdd(eid);
                EmpSyncIccHelper.EmpDoorSync(eid);

                // The sort on INFO_TYPE, then Device_Code, gives a stable order, with one row per
                // device for door access.
                DataTable dt = MySqlHelper.QueryTable("SELECT EMP_ID,INFO_TYPE,Device_Code,Upd_State,Operat_Type,Info_Msg FROM tbl_sys_emp_icc_sync_state WHERE EMP_ID=@e ORDER BY INFO_TYPE,Device_Code",
                    new MySqlParameter("@e", eid));
                foreach (DataRow row in dt.Rows)
                {
                    // Columns are tab-separated, and DBNull values print as empty text.
                    Console.WriteLine(string.Join("\t", row.ItemArray));
                }
            }
        }
    }
}
