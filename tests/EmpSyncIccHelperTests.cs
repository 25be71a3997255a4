/*
 * Drives EmpSyncIccHelper against the database and the IccStub HTTP service, then checks the state
 * rows and log rows it leaves behind. Because IccStub keeps users, faces and grants in memory, a
 * second add of the same ID is answered 409, which the tests use to trigger the fallback to
 * update. AddEmp and AddDevice seed tbl_sys_emp and tbl_epuip_org for the cases where the helper
 * looks up an employee's org or the org's devices. Nothing is cleaned up, so every assertion
 * filters on fresh IDs.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace ZalbeNo.Common.Tests
{
    /// <summary>
    /// 同步任务对 MariaDB 与 ICC 平台替身（stubs/IccStub.cs）跑，每个测试用新的人员ID
    /// </summary>
    public class EmpSyncIccHelperTests
    {
        /// <summary>
        /// 32 hex digits without dashes, unique per call, so each test owns its rows in the shared
        /// tables.
        /// </summary>
        static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// State rows for one employee and one INFO_TYPE; these tests use 1 for person, 3 for face
        /// and 2 for door access.
        /// </summary>
        static DataRow[] State(string eid, string infoType) =>
            MySqlHelper.QueryTable("SELECT * FROM tbl_sys_emp_icc_sync_state WHERE EMP_ID=@e AND INFO_TYPE=@t ORDER BY Device_Code",
                new MySqlParameter("@e", eid), new MySqlParameter("@t", infoType)).Select();

        /// <summary>
        /// Rows are ordered by INFO_TYPE, not by time, and tests that index logs[1] or call Last()
        /// rely on this. For example, a person add (3) sorts before a delete (5).
        /// </summary>
        static DataRow[] Logs(string eid) =>
            MySqlHelper.QueryTable("SELECT * FROM tbl_sys_emp_icc_sync_log WHERE EMP_ID=@e ORDER BY INFO_TYPE",
                new MySqlParameter("@e", eid)).Select();

        static void AddEmp(string eid, string orgId) =>
            MySqlHelper.Execute("INSERT INTO tbl_sys_emp (ID,ORG_ID) VALUES (@e,@o)", new MySqlParameter("@e", eid), new MySqlParameter("@o", orgId));

        static void AddDevice(string device, string orgId, string extend2) =>
            MySqlHelper.Execute("INSERT INTO tbl_epuip_org (EPUIP_ID,ORG_ID,EXTEND2) VALUES (@d,@o,@x)",
                new MySqlParameter("@d", device), new MySqlParameter("@o", orgId), new MySqlParameter("@x", extend2));

        /// <summary>
        /// Assert.Equal compares as object here, so each column must hold a string with exactly
        /// this text.
        /// </summary>
        static void AssertState(DataRow row, string updState, string operatType, string infoMsg)
        {
            Assert.Equal(updState, row["Upd_State"]);
            Assert.Equal(operatType, row["Operat_Type"]);
            Assert.Equal(infoMsg, row["Info_Msg"]);
        }

        static void AssertLog(DataRow log, string infoType, string infoTypeStr, string postUrl, string code)
        {
            Assert.Equal(infoType, log["INFO_TYPE"]);
            Assert.Equal(infoTypeStr, log["INFO_TYPE_STR"]);
            Assert.Equal(postUrl, log["POST_URL"]);
            Assert.Equal(code, log["POST_RETURN_CODE"]);
        }

        [Fact]
        public void EmpInfoAdd_NewPersonIsSynced()
        {
            string eid = NewId();
            EmpSyncIccHelper.EmpInfoAdd(eid);

            // Upd_State 2, Operat_Type 0 and Info_Msg 200 make up the expected record of a
            // successful add. The log stores the full URL with userId in its query.
            AssertState(State(eid, "1").Single(), "2", "0", "200");
            AssertLog(Logs(eid).Single(), "3", "icc人员新增", EmpSyncIccHelper.IccEmpInfoAddUrl + "?userId=" + eid, "200");
        }

        [Fact]
        public void EmpInfoAdd_KnownPersonFallsBackToUpdateAndKeepsItsOutcome()
        {
            string eid = NewId();
            EmpSyncIccHelper.EmpInfoAdd(eid);
            // The second add is answered 409, and the helper is expected to retry it as an update.
            // That gives two add logs and one update log, and the state row moves to Operat_Type
            // 1.
            EmpSyncIccHelper.EmpInfoAdd(eid);

            AssertState(State(eid, "1").Single(), "2", "1", "200");
            var logs = Logs(eid);
            Assert.Equal(new[] { "3", "3", "4" }, logs.Select(l => (string)l["INFO_TYPE"]));
            // Both add logs share INFO_TYPE 3, and the query does not fix their order, so the
            // return codes are sorted before they are compared.
            Assert.Equal(new[] { "200", "409" }, logs.Where(l => (string)l["INFO_TYPE"] == "3").Select(l => (string)l["POST_RETURN_CODE"]).OrderBy(c => c));
            AssertLog(logs[2], "4", "icc人员修改", EmpSyncIccHelper.IccEmpInfoUpdUrl + "?userId=" + eid, "200");
        }

        [Fact]
        public void EmpInfoUpd_UnknownPersonFails()
        {
            string eid = NewId();
            // The ID was never added, so IccStub answers 404. The expected state is Upd_State 3
            // with that code kept in Info_Msg.
            EmpSyncIccHelper.EmpInfoUpd(eid);

            AssertState(State(eid, "1").Single(), "3", "1", "404");
            Assert.Equal("404", Logs(eid).Single()["POST_RETURN_CODE"]);
        }

        [Fact]
        public void EmpInfoUpd_UnreachablePlatformIsRecordedAsFailed()
        {
            string eid = NewId();
            string url = EmpSyncIccHelper.IccEmpInfoUpdUrl;
            // Port 1 on loopback normally refuses connections. The static URL is restored in
            // finally so later tests reach IccStub again.
            EmpSyncIccHelper.IccEmpInfoUpdUrl = "http://127.0.0.1:1/person/update";
            try
            {
                EmpSyncIccHelper.EmpInfoUpd(eid);
            }
            finally
            {
                EmpSyncIccHelper.IccEmpInfoUpdUrl = url;
            }

            // With no reply at all, the expected code is 500, and the logged message is a JSON
            // with success false.
            AssertState(State(eid, "1").Single(), "3", "1", "500");
            Assert.Contains("\"success\":false", (string)Logs(eid).Single()["POST_RETURN_MSG"]);
        }

        [Fact]
        public void EmpInfoDel_DeletesPerson()
        {
            string eid = NewId();
            EmpSyncIccHelper.EmpInfoAdd(eid);
            EmpSyncIccHelper.EmpInfoDel(eid);

            AssertState(State(eid, "1").Single(), "2", "2", "200");
            // Index 1 is the delete log because its INFO_TYPE 5 sorts after the add's 3.
            AssertLog(Logs(eid)[1], "5", "icc人员删除", EmpSyncIccHelper.IccEmpInfoDelUrl + "?userId=" + eid, "200");
        }

        [Fact]
        public void EmpInfoDelByEmpList_DeletesAllInOneRequest()
        {
            // notInEmp is added on the platform but has no tbl_sys_emp row.
            string e1 = NewId(), e2 = NewId(), notInEmp = NewId();
            AddEmp(e1, "org");
            AddEmp(e2, "org");
            var list = new List<string> { e1, e2, notInEmp };
            list.ForEach(EmpSyncIccHelper.EmpInfoAdd);

            EmpSyncIccHelper.EmpInfoDelByEmpList(list);

            // Both employees listed in tbl_sys_emp end with their person state marked as deleted.
            AssertState(State(e1, "1").Single(), "2", "2", "200");
            AssertState(State(e2, "1").Single(), "2", "2", "200");
            Assert.Empty(State(notInEmp, "1"));
            // The single batch request is found by its exact URL: the delete URL followed by the
            // three IDs joined with commas in list order.
            var log = MySqlHelper.QueryTable("SELECT * FROM tbl_sys_emp_icc_sync_log WHERE POST_URL=@u",
                new MySqlParameter("@u", EmpSyncIccHelper.IccEmpInfoDelUrl + "?userId=" + string.Join(",", list))).Select().Single();
            Assert.Equal("3", log["EMP_ID"]);
            Assert.Equal("200", log["POST_RETURN_CODE"]);
        }

        [Fact]
        public void EmpImgAdd_TakesDeptIdFromEmpAndFallsBackToUpdate()
        {
            string eid = NewId(), org = NewId();
            AddEmp(eid, org);
            EmpSyncIccHelper.EmpImgAdd(eid);

            AssertState(State(eid, "3").Single(), "2", "0", "200");
            // deptId is expected to be the employee's ORG_ID from tbl_sys_emp.
            AssertLog(Logs(eid).Single(), "0", "人像库新增", EmpSyncIccHelper.IccEmpImgAddUrl + "?userId=" + eid + "&deptId=" + org, "200");

            // IccStub answers the second face add with 409, so the helper is expected to fall back
            // to update: logs 0, 0, 1 and Operat_Type 1.
            EmpSyncIccHelper.EmpImgAdd(eid);
            AssertState(State(eid, "3").Single(), "2", "1", "200");
            Assert.Equal(new[] { "0", "0", "1" }, Logs(eid).Select(l => (string)l["INFO_TYPE"]));
        }

        [Fact]
        public void EmpImgUpd_UpdatesFace()
        {
            string eid = NewId(), org = NewId();
            AddEmp(eid, org);
            EmpSyncIccHelper.EmpImgAdd(eid);
            EmpSyncIccHelper.EmpImgUpd(eid);

            AssertState(State(eid, "3").Single(), "2", "1", "200");
            // The face update log (1) sorts after the add log (0).
            AssertLog(Logs(eid)[1], "1", "人像库修改", EmpSyncIccHelper.IccEmpImgUpdUrl + "?userId=" + eid + "&deptId=" + org, "200");
        }

        [Fact]
        public void EmpImgDel_DeletesFace()
        {
            string eid = NewId(), org = NewId();
            AddEmp(eid, org);
            EmpSyncIccHelper.EmpImgAdd(eid);
            EmpSyncIccHelper.EmpImgDel(eid);

            AssertState(State(eid, "3").Single(), "2", "2", "200");
            // The face delete log (2) sorts after the add log (0).
            AssertLog(Logs(eid)[1], "2", "人像库删除", EmpSyncIccHelper.IccEmpImgDelUrl + "?userId=" + eid + "&deptId=" + org, "200");
        }

        [Fact]
        public void EmpDoorSync_GrantsOnTheOrgsDevicesWithExtend2Zero()
        {
            // d3 belongs to the same org but has EXTEND2 set to 1, so it must not be granted.
            string eid = NewId(), org = NewId(), d1 = NewId(), d2 = NewId(), d3 = NewId();
            AddEmp(eid, org);
            AddDevice(d1, org, "0");
            AddDevice(d2, org, "0");
            AddDevice(d3, org, "1");

            EmpSyncIccHelper.EmpDoorSync(eid);
            // Syncing twice must still leave one state row per device. IccStub overwrites a user's
            // grant instead of rejecting it, so the second log is expected to be 200.
            EmpSyncIccHelper.EmpDoorSync(eid);

            var rows = State(eid, "2");
            Assert.Equal(new[] { d1, d2 }.OrderBy(d => d, StringComparer.Ordinal), rows.Select(r => (string)r["Device_Code"]).OrderBy(d => d, StringComparer.Ordinal));
            foreach (var row in rows)
            {
                // Door state rows carry Upd_State 1 and an empty Info_Msg, unlike the person and
                // face rows.
                AssertState(row, "1", "0", "");
            }
            var logs = Logs(eid);
            Assert.Equal(2, logs.Length);
            string url = (string)logs[0]["POST_URL"];
            Assert.StartsWith(EmpSyncIccHelper.IccEmpDoorSync + "?userIds=" + eid + "&deviceIds=", url);
            // deviceIds is the last query parameter, and its order is not fixed, so the text after
            // the last '=' is split on commas and compared sorted.
            Assert.Equal(new[] { d1, d2 }.OrderBy(d => d), url.Split('=').Last().Split(',').OrderBy(d => d));
            Assert.Equal("门禁授权新增", logs[0]["INFO_TYPE_STR"]);
            Assert.Equal("200", logs[1]["POST_RETURN_CODE"]);
        }

        [Fact]
        public void EmpDoorDel_RemovesAccess()
        {
            string eid = NewId(), org = NewId(), d1 = NewId();
            AddEmp(eid, org);
            AddDevice(d1, org, "0");
            EmpSyncIccHelper.EmpDoorSync(eid);
            EmpSyncIccHelper.EmpDoorDel(eid);

            AssertState(State(eid, "2").Single(), "1", "2", "");
            // Removal is a door sync with an empty deviceIds, which IccStub treats as dropping the
            // user's grant. It is logged as INFO_TYPE 8, which sorts last.
            AssertLog(Logs(eid).Last(), "8", "门禁授权删除", EmpSyncIccHelper.IccEmpDoorSync + "?userIds=" + eid + "&deviceIds=", "200");
        }

        [Fact]
        public void InsLogAndUpdLog_WriteAndCompleteALogRow()
        {
            string id = NewId(), eid = NewId();
            // InsLog is expected to derive INFO_TYPE_STR from INFO_TYPE, with 7 giving 门禁授权修改, and
            // to leave POST_RETURN_TIME null.
            EmpSyncIccHelper.InsLog(new TblSysEmpIccSyncLogMo() { ID = id, EMP_ID = eid, INFO_TYPE = "7", POST_URL = "u" });
            var log = Logs(eid).Single();
            Assert.Equal("门禁授权修改", log["INFO_TYPE_STR"]);
            Assert.Equal(DBNull.Value, log["POST_RETURN_TIME"]);

            // UpdLog is given only the row ID and is expected to fill in the return code, message
            // and time.
            EmpSyncIccHelper.UpdLog(new TblSysEmpIccSyncLogMo() { ID = id, POST_RETURN_CODE = "200", POST_RETURN_MSG = "{'a':1}" });
            log = Logs(eid).Single();
            Assert.Equal("200", log["POST_RETURN_CODE"]);
            Assert.Equal("{'a':1}", log["POST_RETURN_MSG"]);
            Assert.NotEqual(DBNull.Value, log["POST_RETURN_TIME"]);
        }
    }
}
