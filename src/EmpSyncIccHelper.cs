/*
 * Mirrors each person's records to a remote ICC service over HTTP and tracks every sync in two
 * MySQL tables: a state table keyed by person and INFO_TYPE (plus device code for door rows), and
 * a log table with one row per request. The single-person info and image methods first make sure a
 * state row exists with Upd_State '1'. They then log the request URL, post it, and store the reply
 * on that same log row. Finally they set Upd_State to '2' for reply code "200" or '3' otherwise,
 * except that the add methods hand any other code to the matching update method. The door methods
 * log the same way but reset their per-device rows to '1' whatever the reply, and every public
 * method catches its own exceptions and reports them through MyLogHelper instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Data;

namespace ZalbeNo.Common
{
    /// <summary>
    /// EMP_SYNC_ICC 表操作类
    /// </summary>
    public class EmpSyncIccHelper
    {
        /// <summary>
        /// icc人员新增
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpInfoAdd(string eid)
        {
            // Any exception from the queries, the request or the reply parsing ends the method in
            // the catch below, leaving the state row as last written; this includes reading code
            // from a null reply object.
            try
            {
                // The add, update and delete methods for person info all share this one row per
                // person under INFO_TYPE '1' and tell their calls apart by Operat_Type '0', '1' or
                // '2'.
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                if (dt.Rows.Count == 0)
                {
                    // A first sync creates the row with Upd_State '1' and Operat_Type '0', using a
                    // 32-digit hex GUID from format "N"; an existing row is left alone here and
                    // only overwritten by the final update.
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','1','0') ";
                    MySqlHelper.Execute(strinsert);
                }


                // The request carries only the person ID, so eid "E01" gives the URL
                // IccEmpInfoAddUrl followed by "?userId=E01".
                string postdata = "userId=" + eid;
                string logid = Guid.NewGuid().ToString("N");
                // The log row is written before the request so the URL is kept even when
                // GetPostUrl throws; logid ties this row to the UpdLog call that later adds the
                // reply.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "3", POST_URL = IccEmpInfoAddUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpInfoAddUrl + "?" + postdata);

                // Only the code property of the parsed reply decides the outcome; success, msg and
                // data stay only in the raw text stored in the log.
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                // Fills the reply text and code on the same log row; the reply time is set by the
                // database with now().
                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                // Upd_State is '2' when the reply code is "200"; any other code falls back to
                // EmpInfoUpd. The placeholder's '1' remains only if this point is never reached.
                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                    default:
                         // Any reply code other than "200" makes an add fall back to an update of
                         // the same person. That nested call writes its own log row and stores its
                         // own outcome with Operat_Type '1', which the row keeps: the add returns here.
                         EmpInfoUpd(eid);
                        return;
                }
                // Reached only for "200", so this writes Upd_State '2', Operat_Type '0' and "200"
                // into Info_Msg for the person's info row.
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='0',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                // ToString on the exception gives its type, message and stack trace; the entry
                // goes to the EmpSyncICC log path and nothing is rethrown.
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// icc人员修改
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpInfoUpd(string eid)
        {
            try
            {
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                // When called from EmpInfoAdd the row already exists and no insert happens; called
                // on its own for a person never synced, it creates the row with Operat_Type '1'.
                if (dt.Rows.Count == 0)
                {
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','1','1') ";
                    MySqlHelper.Execute(strinsert);
                }


                string postdata = "userId=" + eid;
                string logid = Guid.NewGuid().ToString("N");
                // Log type '4'; a call coming from EmpInfoAdd leaves two log rows, the add's with
                // its failing code and this one.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "4", POST_URL = IccEmpInfoUpdUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpInfoUpdUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                // Unlike the add, any code other than "200" ends here: reply code "500" gives
                // Upd_State '3' and Info_Msg '500', and a null code gives '3' with an empty
                // Info_Msg.
                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                }
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='1',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// icc人员删除
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpInfoDel(string eid)
        {
            try
            {
                // The single delete keeps the person's info row and only marks it with Operat_Type
                // '2' and the reply outcome.
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                if (dt.Rows.Count == 0)
                {
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','1','2') ";
                    MySqlHelper.Execute(strinsert);
                }


                string postdata = "userId=" + eid;
                string logid = Guid.NewGuid().ToString("N");
                // Logged as '5', the same log type the list delete writes.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "5", POST_URL = IccEmpInfoDelUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpInfoDelUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                }
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='2',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='1' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// icc人员批量删除
        /// </summary>
        /// <param name="empList">人员ID集合</param>
        public static void EmpInfoDelByEmpList(List<string> empList)
        {
            try
            {
                // Builds a quoted, escaped IN list: ["A1","B2"] gives 'A1','B2', and an empty list
                // gives '' so the SQL stays valid and matches nothing.
                string empIds = GetListConvertStr(empList);
                // Existing info rows for these IDs are removed first, so the insert below does not
                // add to older rows whatever Operat_Type they held.
                string strdelete = " DELETE FROM tbl_sys_emp_icc_sync_state WHERE EMP_ID in (" + empIds + ") and INFO_TYPE='1' ";
                MySqlHelper.Execute(strdelete);
                // Rows are recreated only for IDs found in tbl_sys_emp, with MySQL UUID() as ID
                // (hyphenated, unlike the GUIDs written elsewhere); an ID absent from that table
                // gets no state row for the final update to mark.
                string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type)  SELECT UUID(),ID,'','1','1','2' FROM tbl_sys_emp WHERE ID in (" + empIds + ") ";
                MySqlHelper.Execute(strinsert);

                // The whole batch goes in one request with the raw IDs joined by commas, e.g.
                // "userId=A1,B2".
                string postdata = "userId=" + string.Join(",", empList);

                string logid = Guid.NewGuid().ToString("N");
                // One log row covers the batch, so EMP_ID holds the number of IDs, e.g. "2" for
                // two people.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = empList.Count + "", INFO_TYPE = "5", POST_URL = IccEmpInfoDelUrl + "?" + postdata });
                var content = WebCommonUtil.GetPostUrl(IccEmpInfoDelUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                }
                // The single reply code sets the same Upd_State and Info_Msg on every row of the
                // batch.
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='2',Info_Msg='" + EscapeSql(rmo.code) + "' where  EMP_ID in (" + empIds + ") and INFO_TYPE='1' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 人像库新增
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpImgAdd(string eid)
        {
            try
            {
                // Image rows use INFO_TYPE '3' and are tracked apart from the same person's info
                // row.
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                if (dt.Rows.Count == 0)
                {
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','3','0') ";
                    MySqlHelper.Execute(strinsert);
                }

                // The person's ORG_ID is sent as deptId; for an unknown person the lookup leaves
                // ORG_ID null, which concatenates as an empty deptId.
                var mo = GetEmpSyncIccByEid(eid);

                string postdata = "userId=" + eid + "&deptId=" + mo.ORG_ID;
                string logid = Guid.NewGuid().ToString("N");
                // Log type '0'; a non-"200" reply makes EmpImgUpd add a second log row of type
                // '1'.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "0", POST_URL = IccEmpImgAddUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpImgAddUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                    default:
                        // A non-"200" reply here triggers an image update, the same way a failed
                        // person add does. The row keeps the state that EmpImgUpd stored.
                        EmpImgUpd(eid);
                        return;
                }
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='0',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 人像库修改
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpImgUpd(string eid)
        {
            try
            {
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                // When reached from EmpImgAdd the row already exists and keeps its ID; only the
                // final update below changes it, setting Operat_Type '1'.
                if (dt.Rows.Count == 0)
                {
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','3','1') ";
                    MySqlHelper.Execute(strinsert);
                }

                var mo = GetEmpSyncIccByEid(eid);

                string postdata = "userId=" + eid + "&deptId=" + mo.ORG_ID;
                string logid = Guid.NewGuid().ToString("N");

                // Log type '1', so image updates and failed image adds both appear under this
                // label.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "1", POST_URL = IccEmpImgUpdUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpImgUpdUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                }
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='1',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 人像库删除
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpImgDel(string eid)
        {
            try
            {
                string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                DataTable dt = MySqlHelper.QueryTable(sql);
                if (dt.Rows.Count == 0)
                {
                    // Like the info delete, the image row is kept and only marked with Operat_Type
                    // '2'.
                    string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                        + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','','1','3','2') ";
                    MySqlHelper.Execute(strinsert);
                }

                // The person row is read at delete time, so deptId carries the current org; a
                // missing person sends an empty deptId.
                var mo = GetEmpSyncIccByEid(eid);

                string postdata = "userId=" + eid + "&deptId=" + mo.ORG_ID;
                string logid = Guid.NewGuid().ToString("N");

                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "2", POST_URL = IccEmpImgDelUrl + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpImgDelUrl + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);

                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

                string strstate = "3";
                switch (rmo.code)
                {
                    case "200":
                        strstate = "2";
                        break;
                }
                string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='" + strstate + "',Upd_Time=now(),Operat_Type='2',Info_Msg='" + EscapeSql(rmo.code) + "' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='3' ";
                MySqlHelper.Execute(strupdate);
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        #region 门禁授权
        /// <summary>
        /// 人员人脸门禁权限授权
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpDoorSync(string eid)
        {
            try
            {
                // Devices is the comma-joined device list of the person's org, e.g. "D1,D2", and
                // is sent unchanged as deviceIds.
                var mo = GetEmpSyncIccByEid(eid);
                string postdata = "userIds=" + eid + "&deviceIds=" + mo.Devices;
                string logid = Guid.NewGuid().ToString("N");

                // Log type '6'; the reply is logged but its code is not checked before the device
                // rows are written.
                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "6", POST_URL = IccEmpDoorSync + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpDoorSync + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);
                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });

               
                    #region 修改门禁人员授权表状态                   
                    // Statements are collected and run only after the loop, so a lookup that
                    // throws partway leaves no door rows changed by this call.
                    List<string> sqlList = new List<string>();
                    // Null or empty Devices gives an empty array and no rows are written; "D1,,D2"
                    // gives D1 and D2 because empty entries are dropped.
                    string[] arr = (mo.Devices ?? "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    // One state row per person and device under INFO_TYPE '2': with Devices
                    // "D1,D2" and only D1 already stored, this queues an update for D1 and an
                    // insert for D2.
                    foreach (string dcode in arr)
                    {
                        string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='2' and Device_Code='" + EscapeSql(dcode) + "' ";
                        DataTable dt = MySqlHelper.QueryTable(sql);
                        if (dt.Rows.Count == 0)
                        {
                            string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                               + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','" + EscapeSql(dcode) + "','1','2','0') ";
                            sqlList.Add(strinsert);
                        }
                        else
                        {
                            // Puts an existing device row back to the Upd_State '1' that new rows
                            // start with and clears Info_Msg; this method never writes '2' or '3'
                            // for door rows.
                            string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='1',Upd_Time=now(),Operat_Type='0',Info_Msg='' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='2'and Device_Code='" + EscapeSql(dcode) + "'  ";
                            sqlList.Add(strupdate);
                        }
                    }
                    // All queued statements go to ExecuteSqlTran in a single call; with no devices
                    // the list is empty.
                    MySqlHelper.ExecuteSqlTran(sqlList);
                    #endregion

            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 人员人脸门禁权限删除
        /// </summary>
        /// <param name="eid">人员ID</param>
        public static void EmpDoorDel(string eid)
        {
            try
            {
                // Only Devices is used here, to choose which state rows to mark; the request
                // itself names no device.
                var mo = GetEmpSyncIccByEid(eid);
                // Posts the person with an empty deviceIds to the same door URL as EmpDoorSync;
                // log type '8' rather than '6' tells the two calls apart in the log.
                string postdata = "userIds=" + eid + "&deviceIds=";
                string logid = Guid.NewGuid().ToString("N");

                InsLog(new TblSysEmpIccSyncLogMo() { ID = logid, EMP_ID = eid, INFO_TYPE = "8", POST_URL = IccEmpDoorSync + "?" + postdata });
                string content = WebCommonUtil.GetPostUrl(IccEmpDoorSync + "?" + postdata);
                var rmo = JsonHelper.FromJSON<EmpSyncIccReturnMo>(content);
                UpdLog(new TblSysEmpIccSyncLogMo() { ID = logid, POST_RETURN_MSG = content, POST_RETURN_CODE = rmo.code });
                
                    #region 修改门禁人员授权表状态     
                    List<string> sqlList = new List<string>();
                    // Devices come from the person's current org, so only devices linked now get
                    // Operat_Type '2'; rows for other devices keep their old state.
                    string[] arr = (mo.Devices ?? "").Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string dcode in arr)
                    {
                        string sql = " SELECT * from tbl_sys_emp_icc_sync_state WHERE EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='2' and Device_Code='" + EscapeSql(dcode) + "' ";
                        DataTable dt = MySqlHelper.QueryTable(sql);
                        if (dt.Rows.Count == 0)
                        {
                            string strinsert = " insert into tbl_sys_emp_icc_sync_state (ID,EMP_ID,Device_Code,Upd_State,INFO_TYPE,Operat_Type) VALUES "
                               + "('" + Guid.NewGuid().ToString("N") + "','" + EscapeSql(eid) + "','" + EscapeSql(dcode) + "','1','2','2') ";
                            sqlList.Add(strinsert);
                        }
                        else
                        {
                            string strupdate = " update tbl_sys_emp_icc_sync_state set Upd_State='1',Upd_Time=now(),Operat_Type='2',Info_Msg='' where EMP_ID='" + EscapeSql(eid) + "' and INFO_TYPE='2'and Device_Code='" + EscapeSql(dcode) + "'  ";
                            sqlList.Add(strupdate);
                        }
                    }
                    MySqlHelper.ExecuteSqlTran(sqlList);
                    #endregion
                
            }
            catch (Exception ex)
            {
                string errormsg = "Web请求异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        #endregion

        #region Common Method

        /// <summary>
        /// This never returns null. When the person is missing or the query fails, it returns an
        /// object whose properties stay null. The door methods then split a null Devices as an
        /// empty list and mark no device rows.
        /// </summary>
        private static EmpSyncIccMo GetEmpSyncIccByEid(string eid)
        {
            EmpSyncIccMo rmo = new EmpSyncIccMo();
            try
            {
                // ID and ORG_ID come from tbl_sys_emp, and Devices from a correlated subquery that
                // GROUP_CONCATs EPUIP_ID over the person's org, counting only tbl_epuip_org rows
                // with EXTEND2 '0'.
                string strsql = "SELECT ID,ORG_ID,(SELECT GROUP_CONCAT(EPUIP_ID) from tbl_epuip_org eo WHERE e.ORG_ID=eo.ORG_ID and EXTEND2='0') Devices from tbl_sys_emp e WHERE ID='" + EscapeSql(eid) + "'";
                DataTable dt = MySqlHelper.QueryTable(strsql);
                // Only the first row is read; a NULL column comes back as DBNull, whose ToString
                // gives an empty string, so a found person's fields hold text rather than null.
                if (dt.Rows.Count > 0)
                {
                    rmo = new EmpSyncIccMo
                    {
                        ID = dt.Rows[0]["ID"]?.ToString() ?? "",
                        ORG_ID = dt.Rows[0]["ORG_ID"]?.ToString() ?? "",
                        Devices = dt.Rows[0]["Devices"]?.ToString() ?? ""

                    };
                }

            }
            catch (Exception ex)
            {
                string errormsg = "根据ID获取对象异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
            return rmo;
        }

        /// <summary>
        /// 插入日志：INFO_TYPE_STR 日志类型说明
        /// </summary>
        public static void InsLog(TblSysEmpIccSyncLogMo mo)
        {
            try
            {
                // A null model is skipped without writing anything.
                if (mo != null)
                {
                    // The label replaces any INFO_TYPE_STR the caller set, and the passed object
                    // is changed in place; an unlisted type keeps the caller's value, written as
                    // empty text if null.
                    switch (mo.INFO_TYPE)
                    {
                        case "0":
                            mo.INFO_TYPE_STR = "人像库新增";
                            break;
                        case "1":
                            mo.INFO_TYPE_STR = "人像库修改";
                            break;
                        case "2":
                            mo.INFO_TYPE_STR = "人像库删除";
                            break;
                        case "3":
                            mo.INFO_TYPE_STR = "icc人员新增";
                            break;
                        case "4":
                            mo.INFO_TYPE_STR = "icc人员修改";
                            break;
                        case "5":
                            mo.INFO_TYPE_STR = "icc人员删除";
                            break;
                        case "6":
                            mo.INFO_TYPE_STR = "门禁授权新增";
                            break;
                        case "7":
                            mo.INFO_TYPE_STR = "门禁授权修改";
                            break;
                        case "8":
                            mo.INFO_TYPE_STR = "门禁授权删除";
                            break;
                    }
                    // Only ID, EMP_ID, INFO_TYPE, INFO_TYPE_STR and POST_URL are written here; the
                    // reply columns wait for UpdLog with the same ID.
                    string strinsert = " insert into tbl_sys_emp_icc_sync_log (ID,EMP_ID,INFO_TYPE,INFO_TYPE_STR,POST_URL) VALUES "
                          + "('" + EscapeSql(mo.ID) + "','" + EscapeSql(mo.EMP_ID) + "','" + EscapeSql(mo.INFO_TYPE) + "','" + EscapeSql(mo.INFO_TYPE_STR) + "','" + EscapeSql(mo.POST_URL) + "') ";
                    MySqlHelper.Execute(strinsert);
                }

            }
            catch (Exception ex)
            {
                string errormsg = "插入日志信息异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 更新日志
        /// </summary>
        public static void UpdLog(TblSysEmpIccSyncLogMo mo)
        {
            try
            {
                if (mo != null)
                {
                    // Matches the log row by ID alone, so it changes nothing when the InsLog
                    // insert did not happen; the return time comes from the database clock.
                    string strupdate = " update tbl_sys_emp_icc_sync_log set POST_RETURN_CODE = '" + EscapeSql(mo.POST_RETURN_CODE) + "',POST_RETURN_MSG='" + EscapeSql(mo.POST_RETURN_MSG) + "',POST_RETURN_TIME=now() where id='" + EscapeSql(mo.ID) + "' ";
                    MySqlHelper.Execute(strupdate);
                }

            }
            catch (Exception ex)
            {
                string errormsg = "更新日志信息异常：" + ex?.ToString();
                MyLogHelper.WriteMsg(new LogInfoMo() { message = errormsg, msgType = EnumLogMsgTypeEnum.Error, path = "EmpSyncICC" });
            }
        }

        /// <summary>
        /// 根据集合获取拼接字符串
        /// </summary>
        /// <param name="list">集合</param>
        /// <returns></returns>
        static string GetListConvertStr(List<string> list)
        {
            // Each item is escaped and wrapped in single quotes, e.g. ["A1","B2"] gives 'A1','B2';
            // an empty list still yields a pair of quotes.
            string resultstr = "'" + string.Join("','", list.Select(s => EscapeSql(s))) + "'";

            if (string.IsNullOrWhiteSpace(resultstr))
            {
                resultstr = "''";
            }
            return resultstr;
        }

        /// <summary>
        /// 转义SQL字符串值
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null becomes an empty string; the global:: prefix binds the name to the MySql.Data
            // client type, not to another MySqlHelper in scope.
            return value == null ? "" : global::MySql.Data.MySqlClient.MySqlHelper.EscapeString(value);
        }

        #endregion

        #region Icc 配置url

        /// <summary>
        /// Each URL joins the shared IccSyncUrlHead to its own path key, read once during type
        /// initialization; a missing key adds nothing because a null string concatenates as empty.
        /// </summary>
        public static string IccEmpImgAddUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpImgAddUrl"];

        public static string IccEmpImgUpdUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpImgUpdUrl"];

        public static string IccEmpImgDelUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpImgDelUrl"];

        public static string IccEmpInfoAddUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpInfoAddUrl"];

        public static string IccEmpInfoUpdUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpInfoUpdUrl"];

        public static string IccEmpInfoDelUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpInfoDelUrl"];

        /// <summary>
        /// The door grant and the door removal both post to this one URL.
        /// </summary>
        public static string IccEmpDoorSync = ConfigurationManager.AppSettings["IccSyncUrlHead"] + ConfigurationManager.AppSettings["IccEmpDoorSync"];

        #endregion
    }

    /// <summary>
    /// tbl_sys_emp 人员表
    /// </summary>
    public class EmpSyncIccMo
    {
        public string ID { get; set; }

        public string ORG_ID { get; set; }

        /// <summary>
        /// Comma-joined device IDs from GROUP_CONCAT; an empty string when the org has none.
        /// </summary>
        public string Devices { get; set; }

    }

    /// <summary>
    /// 返回结果
    /// </summary>
    public class EmpSyncIccReturnMo
    {
        /// <summary>
        /// Compared as text with "200" by the person and image methods; null or any other value
        /// counts as a failed reply.
        /// </summary>
        public string code { get; set; }

        public string success { get; set; }

        /// <summary>
        /// Never read here; it reaches the log only inside the raw reply text.
        /// </summary>
        public object data { get; set; }

        public string msg { get; set; }
    }




    /// <summary>
    /// tbl_sys_emp_icc_sync_log
    /// </summary>
    public class TblSysEmpIccSyncLogMo
    {
        public string ID { get; set; }

        public string EMP_ID { get; set; }

        /// <summary>
        /// 0:人像新增 1:人像修改 2:人像删除 3:人员新增 4:人员修改 5:人员删除 6:门禁授权新增 7:门禁授权修改 8:门禁授权删除
        /// </summary>
        public string INFO_TYPE { get; set; }

        /// <summary>
        /// Neither InsLog nor UpdLog writes this property.
        /// </summary>
        public string createtime { get; set; }

        /// <summary>
        /// Not written to the log table; device codes live only in the state table's Device_Code
        /// column.
        /// </summary>
        public string Device_Code { get; set; }

        public string POST_URL { get; set; }

        public string POST_RETURN_MSG { get; set; }

        public string POST_RETURN_CODE { get; set; }

        /// <summary>
        /// UpdLog sets this column from now() and ignores the property.
        /// </summary>
        public string POST_RETURN_TIME { get; set; }

        /// <summary>
        /// Filled by InsLog from INFO_TYPE just before the insert.
        /// </summary>
        public string INFO_TYPE_STR { get; set; }
    }
}
