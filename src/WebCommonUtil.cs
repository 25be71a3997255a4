/*
 * Static helpers for web requests: they check the caller's user agent for phone markers, map
 * organization ids between two id schemes with fixed lookup tables, and send synchronous HTTP POST
 * requests whose UTF-8 response body comes back as a string. The three public POST paths
 * (PostWebRequest through PostWebRequestSend, PostYunmouApi and GetPostUrl) catch every exception,
 * log it through MyLogHelper.WriteMsg under path "WebUrlRequest", and return a fixed JSON string
 * with code 500 instead of throwing. Callers therefore always get a string and must inspect its
 * content to tell failure from success. No state is shared between calls.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ZalbeNo.Common
{
    /// <summary>
    /// Web工具类
    /// </summary>
    public class WebCommonUtil
    {
        /// <summary>
        /// 判断是否为手机登陆的
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsPhoneRequest(HttpContext context)
        {
            try
            {
                // A null context also throws inside the try and so yields false rather than an
                // exception.
                HttpRequest request = context.Request;
                var agent = request.ServerVariables["HTTP_USER_AGENT"];
                // IndexOf returns 0 when the marker opens the string, so ">= 0" counts that as
                // found. A missing header gives a null agent, which throws here and falls through
                // to false.
                if (agent.IndexOf("(Linux;Android") >= 0)
                {
                    // Either marker alone is enough; the checks are independent and the first
                    // match returns.
                    return true;
                }
                // The test is case-sensitive, the same as the Android check.
                if (agent.IndexOf("WindowsWindowsWechat") >= 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }
            // Reached when neither marker is present or when reading the header failed.
            return false;
        }

        /// <summary>
        /// 组织的上下级关系  mas_book用的是 以前的orgid mas_book_web 用的都是下所有的一级orgid
        /// </summary>
        /// <param name="orgId">orgId</param>
        /// <returns></returns>
        public static string GetOrgIdUpLevelToDownLevel(string orgId) {
            // Matching is done on a lowercased, trimmed copy, so "
            // D8DC637B8B984848A63F82A018AFAEB0 " matches the first case, but a null orgId throws
            // NullReferenceException before any case is tried.
            switch (orgId.ToLower().Trim())
            {
                case "d8dc637b8b984848a63f82a018afaeb0": //大学城
                    return "734389c7ae364584aea9918693bba3de";   //user表的orgId orgGroup 734389c7ae364584aea9918693bba3de 
                case "f4d9f25b27114172a66a9d04cc158b00":
                    return "0055c83cf8194051888061fb27971578";   //user表的orgId orgGroup 0055c83cf8194051888061fb27971578 
                case "40a1e65991764d4dac2d826bfbbfc849": //软件院
                    return "a3a158f3ed6a463d92ef65aa58c67bfa";   //user表的orgId orgGroup a3a158f3ed6a463d92ef65aa58c67bfa 
                case "5806465fa4e845998f31a10d023f332e": //信息工程学院
                    return "335ef5c069954872a50d012b4676393a";   //user表的orgId orgGroup 335ef5c069954872a50d012b4676393a 
                case "b5b00dfb27a34e0a8bd86270930e02d6": //旅游学院
                    return "1cc32e7245694343b1e5ff41014eee74";   //user表的orgId orgGroup 1cc32e7245694343b1e5ff41014eee74 
                case "82487f0ebb6848e7ac4abc3d7cbc8504": //服装学院
                    return "0cf00efb5e5f4f668b86e08aff0ea3c4";   //user表的orgId orgGroup 0cf00efb5e5f4f668b86e08aff0ea3c4 
                case "9a1324ec8b244a7f9d6cbca88cd614fd": //经贸系
                    return "2a0e0a66602145cfb456b98d92776977";   //user表的orgId orgGroup 2a0e0a66602145cfb456b98d92776977 
                case "833b28c12b42495a99a5e41068eb6805": //轨道交通学院
                    return "ba4e41e82ddd4d819703f0a57f088d4e";   //user表的orgId orgGroup ba4e41e82ddd4d819703f0a57f088d4e 
                default:  //其它兼容大学城的其它学院使用不同的orgid 不在这边列举，因为这几个使用相同的orgid 
                    // Unmatched ids come back exactly as passed in, without the lowercasing or
                    // trimming used for matching.
                    return orgId;
            }
        }


        /// <summary>
        /// 组织的上下级关系  mas_book用的是 以前的orgid mas_book_web 用的都是下所有的一级orgid
        /// </summary>
        /// <param name="orgId">orgId</param>
        /// <returns></returns>
        public static string GetOrgIdDownLevelToUpLevel(string orgId)
        {
            // Each case here is the reverse of a pair in GetOrgIdUpLevelToDownLevel, and the same
            // lowercase-and-trim matching and null behaviour apply.
            switch (orgId.ToLower().Trim())
            {
                case "734389c7ae364584aea9918693bba3de": //大学城
                    // This result is in uppercase, unlike the other results; since the reverse
                    // lookup lowercases its input, passing it back to GetOrgIdUpLevelToDownLevel
                    // still lands on the first case there.
                    return "D8DC637B8B984848A63F82A018AFAEB0";   //user表的orgId orgGroup 734389c7ae364584aea9918693bba3de 
                case "0055c83cf8194051888061fb27971578":
                    return "f4d9f25b27114172a66a9d04cc158b00";   //user表的orgId orgGroup 0055c83cf8194051888061fb27971578 
                case "a3a158f3ed6a463d92ef65aa58c67bfa": //软件院
                    return "40a1e65991764d4dac2d826bfbbfc849";   //user表的orgId orgGroup a3a158f3ed6a463d92ef65aa58c67bfa 
                case "335ef5c069954872a50d012b4676393a": //信息工程学院
                    return "5806465fa4e845998f31a10d023f332e";   //user表的orgId orgGroup 335ef5c069954872a50d012b4676393a 
                case "1cc32e7245694343b1e5ff41014eee74": //旅游学院
                    return "b5b00dfb27a34e0a8bd86270930e02d6";   //user表的orgId orgGroup 1cc32e7245694343b1e5ff41014eee74 
                case "0cf00efb5e5f4f668b86e08aff0ea3c4": //服装学院
                    return "82487f0ebb6848e7ac4abc3d7cbc8504";   //user表的orgId orgGroup 0cf00efb5e5f4f668b86e08aff0ea3c4 
                case "2a0e0a66602145cfb456b98d92776977": //经贸系
                    return "9a1324ec8b244a7f9d6cbca88cd614fd";   //user表的orgId orgGroup 2a0e0a66602145cfb456b98d92776977 
                case "ba4e41e82ddd4d819703f0a57f088d4e": //轨道交通学院
                    return "833b28c12b42495a99a5e41068eb6805";   //user表的orgId orgGroup ba4e41e82ddd4d819703f0a57f088d4e 
                default:  //其它兼容大学城的其它学院使用不同的orgid 不在这边列举，因为这几个使用相同的orgid 
                    // As in the reverse lookup, unknown ids pass through untouched.
                    return orgId;
            }
        }

        /// <summary>
        /// 调用webService的url请求
        /// </summary>
        /// <param name="postUrl">请求地址</param>
        /// <param name="paramData">请求参数</param>
        /// <returns></returns>
        private static string PostWebRequestSend(string postUrl, string paramData)
        {
            // Stays empty only if the request succeeds with an empty body; any failure replaces it
            // in the catch block.
            string retString = string.Empty;
            try
            {
                //转换输入参数的编码类型，获取bytep[]数组
                byte[] byteArray = Encoding.UTF8.GetBytes(paramData);
                //初始化新的webRequst
                //1.创建httpWebRequest对象
                HttpWebRequest webRequest = WebRequest.Create(new Uri(postUrl)) as HttpWebRequest;

                //2.初始化HttpWebRequest对象
                webRequest.Method = "POST";
                // The body is sent exactly as given with this header, whatever format the caller
                // used to build paramData.
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // The length is the UTF-8 byte count, not the character count: "a=中" is 3
                // characters but 5 bytes, and 5 is what the header must carry for the server to
                // read the whole body.
                webRequest.ContentLength = byteArray.Length;

                //3.附加要传递的post内容
                Stream newStream = webRequest.GetRequestStream();
                // The body must be fully written before GetResponse is called, because that call
                // completes the request and sends it.
                newStream.Write(byteArray, 0, byteArray.Length);//设置参数
                               
                //发送请求并获取相应回应数据
                HttpWebResponse response = webRequest.GetResponse() as HttpWebResponse;
                //直到request.GetResponse()程序才开始向目标网页发送post请求
                Stream sr = response.GetResponseStream();
                //返回的字符串
                StreamReader sReader = new StreamReader(sr, Encoding.UTF8);
                
                // The whole response is read into memory as UTF-8 regardless of any charset the
                // server declares.
                retString = sReader.ReadToEnd();
                newStream.Close();
                sReader.Close();
                response.Close();
                newStream.Close();
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, goes into the log message.
                string msgStr = "Web请求异常："+ ex;
                MyLogHelper.WriteMsg(new LogInfoMo { message= msgStr,msgType= EnumLogMsgTypeEnum.Error,path= "WebUrlRequest" });
                // Failures from URI parsing, connecting, HTTP error statuses and reading all end
                // up as this same string, so the caller cannot tell them apart by the return
                // value.
                retString = "{\"code\":500,\"success\":false,\"data\":{},\"msg\":\"调用同步接口异常\"}";
            }
            return retString;
        }

        /// <summary>
        /// 调用webService的Json url请求
        /// </summary>
        /// <param name="postUrl">请求地址</param>
        /// <param name="dicParamData">请求参数</param>
        /// <returns></returns>
        public static string PostWebRequest(string postUrl, Dictionary<string, string> dicParamData)
        {
            // The dictionary becomes a flat JSON object, e.g. {"id":"7","name":"a"} for two
            // entries, and that JSON text is posted as the request body.
            var paramStr = JsonConvert.SerializeObject(dicParamData);
            return PostWebRequestSend(postUrl, paramStr);
        }

        /// <summary>
        /// 调用webService的Json url请求
        /// </summary>
        /// <param name="postUrl">请求地址</param>
        /// <param name="paramStr">请求参数</param>
        /// <returns></returns>
        public static string PostWebRequest(string postUrl, string paramStr)
        {
            // The string is posted unchanged, so the caller is responsible for its format.
            return PostWebRequestSend(postUrl, paramStr);
        }

        /// <summary>
        /// 云魔方网址请求
        /// </summary>
        /// <param name="postUrl">请求地址</param>
        /// <param name="paramData">请求参数</param>
        /// <returns></returns>
        public static string PostYunmouApi(string postUrl, string paramData)
        {
            // Works like PostWebRequestSend, but through the base WebRequest type and with the
            // request stream closed before the response is requested.
            string retString = string.Empty;
            try
            {
                //转换输入参数的编码类型，获取bytep[]数组
                byte[] byteArray = Encoding.UTF8.GetBytes(paramData);

                //初始化新的webRequst
                //1.创建httpWebRequest对象
                WebRequest webRequest = WebRequest.Create(new Uri(postUrl));

                //2.初始化HttpWebRequest对象
                webRequest.Method = "POST";
                // Same header and body rules as PostWebRequestSend: the UTF-8 byte count of
                // paramData sets ContentLength.
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = byteArray.Length;
                //3.附加要传递的post内容
                // 获得Request.Stream对象                 
                Stream newStream = webRequest.GetRequestStream();
                newStream.Write(byteArray, 0, byteArray.Length);//设置参数
                // Closing the request stream here ends the body before GetResponse sends the
                // request.
                newStream.Close();

                //发送请求并获取相应回应数据
                WebResponse response = webRequest.GetResponse();
                //直到request.GetResponse()程序才开始向目标网页发送post请求
                Stream sr = response.GetResponseStream();
                //返回的字符串
                StreamReader sReader = new StreamReader(sr, Encoding.UTF8);

                // The response is decoded as UTF-8 and read completely into the result.
                retString = sReader.ReadToEnd();
                sReader.Close();
                response.Close();
                newStream.Close();
            }
            catch (Exception ex)
            {
                string msgStr = "Web请求异常：" + ex;
                MyLogHelper.WriteMsg(new LogInfoMo { message = msgStr, msgType = EnumLogMsgTypeEnum.Error, path = "WebUrlRequest" });
                // Same fixed error JSON as the other POST helpers, so callers can check all of
                // them for failure the same way.
                retString = "{\"code\":500,\"success\":false,\"data\":{},\"msg\":\"调用同步接口异常\"}";
            }
            return retString;
        }

        /// <summary>
        /// 获取Post请求
        /// </summary>
        /// <param name="contentUrl"></param>
        /// <returns></returns>
        public static string GetPostUrl(string contentUrl)
        {
            // Set to the response body on success or to the error JSON on failure, and never
            // returned empty unless the server sends an empty body.
            var returnValue = "";
            try
            {
                // The direct cast throws InvalidCastException for a non-HTTP URI, and that
                // exception is caught below like the others.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(contentUrl);
                // A POST with no body and no ContentLength set; any parameters have to travel in
                // the URL itself.
                webRequest.Method = "POST";
                //不自动处理重定向
                webRequest.AllowAutoRedirect = false;
                //ContentType
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // With redirects turned off, a 3xx reply is returned here and its body becomes the
                // result, while 4xx and 5xx statuses throw WebException and take the catch path.
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                // The StreamReader uses its default encoding, UTF-8 with byte-order-mark
                // detection, because none is passed.
                returnValue = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();

            }
            catch (Exception ex)
            {
                string msgStr = "Web请求异常：" + ex;
                MyLogHelper.WriteMsg(new LogInfoMo { message = msgStr, msgType = EnumLogMsgTypeEnum.Error, path = "WebUrlRequest" });
                // The error result matches the one returned by the other POST helpers.
                returnValue = "{\"code\":500,\"success\":false,\"data\":{},\"msg\":\"调用同步接口异常\"}";
            }
            return returnValue;
        }

  
    }
    
}
