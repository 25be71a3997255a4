/*
 * Tests WebCommonUtil's User-Agent check, its org ID mapping and its POST helpers. The POSTs go to
 * IccStub's echo path, whose reply shows the Content-Type and body that arrived. The phone check
 * builds an HttpContext over a minimal SimpleWorkerRequest inside a separate application domain.
 * It passes the agents in and the results out through SetData and GetData.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Xunit;
using ZalbeNo.Common;

namespace ZalbeNo.Common.Tests
{
    public class WebCommonUtilTests
    {
        /// <summary>
        /// 只回答 User-Agent 请求头的工作请求
        /// </summary>
        class AgentRequest : SimpleWorkerRequest
        {
            readonly string agent;

            /// <summary>
            /// The virtual root "/" is mapped to the temp folder, with page "page", an empty query
            /// and the response output discarded.
            /// </summary>
            public AgentRequest(string agent) : base("/", Path.GetTempPath(), "page", "", TextWriter.Null)
            {
                this.agent = agent;
            }

            /// <summary>
            /// HttpRequest reads known headers by index through this override. Every header except
            /// User-Agent is null, and a null agent means the request has no User-Agent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) => index == HeaderUserAgent ? agent : null;
        }

        /// <summary>
        /// 在另一个应用程序域里逐个判断 User-Agent
        /// </summary>
        static void CheckAgents()
        {
            string[] agents = (string[])AppDomain.CurrentDomain.GetData("agents");
            // The bool array follows the order of agents. Both arrays cross the domain boundary by
            // serialization.
            AppDomain.CurrentDomain.SetData("phones", agents.Select(a => WebCommonUtil.IsPhoneRequest(new HttpContext(new AgentRequest(a)))).ToArray());
        }

        /// <summary>
        /// 替身的回显路径：回答里的 data 带着收到的 Content-Type 与请求体
        /// </summary>
        static readonly string EchoUrl = ConfigurationManager.AppSettings["IccSyncUrlHead"] + "/echo";

        static JToken EchoData(string reply) => JObject.Parse(reply)["data"];

        [Fact]
        public void IsPhoneRequest_FindsTheMarkersAnywhereInTheUserAgent()
        {
            // Mono 建 HttpContext 时换用 Web 配置，之后读不到测试的 appSettings：放到另一个应用程序域里
            AppDomain domain = AppDomain.CreateDomain("Phone", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // By the expected results, Android or WindowsWechat counts as a phone wherever it
                // appears. A desktop Windows agent does not, and a null agent gives false.
                domain.SetData("agents", new[] { "Mozilla/5.0 (Linux;Android 10) Mobile", "Mozilla/5.0 WindowsWindowsWechat", "(Linux;Android 10)",
                    "WindowsWindowsWechat/3.9", "Mozilla/5.0 (Windows NT 10.0; Win64; x64)", null });
                domain.DoCallBack(CheckAgents);
                Assert.Equal(new[] { true, true, true, true, false, false }, (bool[])domain.GetData("phones"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void OrgIdMapsDownAndBackUp()
        {
            // Input is expected to be trimmed and matched without regard to case, giving a
            // lowercase ID. The reverse call returns the first ID in lowercase.
            Assert.Equal("a3a158f3ed6a463d92ef65aa58c67bfa", WebCommonUtil.GetOrgIdUpLevelToDownLevel(" 40A1E65991764D4DAC2D826BFBBFC849 "));
            Assert.Equal("40a1e65991764d4dac2d826bfbbfc849", WebCommonUtil.GetOrgIdDownLevelToUpLevel("a3a158f3ed6a463d92ef65aa58c67bfa"));
            // An ID with no mapping comes back unchanged, surrounding spaces included.
            Assert.Equal(" Unknown ", WebCommonUtil.GetOrgIdUpLevelToDownLevel(" Unknown "));
        }

        [Fact]
        public void PostWebRequest_SendsADictionaryAsOneJsonObjectOrAString()
        {
            // A dictionary is expected to go out as one JSON object with its Chinese text kept,
            // yet under a form Content-Type. A string is sent as is.
            var data = EchoData(WebCommonUtil.PostWebRequest(EchoUrl, new Dictionary<string, string> { { "name", "张三" }, { "no", "1" } }));
            Assert.Equal("{\"name\":\"张三\",\"no\":\"1\"}", (string)data["body"]);
            Assert.Equal("application/x-www-form-urlencoded", (string)data["contentType"]);

            Assert.Equal("a=1&b=2", (string)EchoData(WebCommonUtil.PostWebRequest(EchoUrl, "a=1&b=2"))["body"]);
        }

        [Fact]
        public void PostWebRequest_UnreachableServiceGivesTheFailureJson()
        {
            // Loopback port 1 normally refuses connections. No exception is expected, only a
            // failure JSON whose code is the number 500.
            var reply = JObject.Parse(WebCommonUtil.PostWebRequest("http://127.0.0.1:1/echo", "a=1"));
            Assert.Equal(500, (int)reply["code"]);
            Assert.False((bool)reply["success"]);
        }

        [Fact]
        public void PostYunmouApi_SendsAFormBody()
        {
            // Non-ASCII text must survive the trip, which becomes visible once IccStub decodes the
            // body as UTF-8.
            var data = EchoData(WebCommonUtil.PostYunmouApi(EchoUrl, "appId=1&sign=中"));
            Assert.Equal("appId=1&sign=中", (string)data["body"]);
            Assert.Equal("application/x-www-form-urlencoded", (string)data["contentType"]);
        }

        [Fact]
        public void GetPostUrl_PostsTheQueryStringWithNoBody()
        {
            // With no Content-Length, IccStub reads a zero-length body, so data.body is expected
            // to be empty. Unknown paths answer code 200.
            var reply = JObject.Parse(WebCommonUtil.GetPostUrl(EchoUrl + "?userId=1"));
            Assert.Equal("200", (string)reply["code"]);
            Assert.Equal("", (string)reply["data"]["body"]);
        }
    }
}
