// Stand-in for the ICC platform（ICC 平台替身）：不是真正的 ICC 平台，只在本机回答 ZalbeNo.Common 的同步请求，供测试与示例使用。
// 由 services.sh 用 mcs 编译、用 mono 启动：mono stubs/IccStub.exe 端口。
// 人员、人像库、门禁授权都只存在内存里，回答依据收到的请求；其它路径原样回显 Content-Type 与请求体。
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class IccStub
{
    static Dictionary<string, string> persons = new Dictionary<string, string>();
    static Dictionary<string, string> faces = new Dictionary<string, string>();
    static Dictionary<string, string> doors = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        // 用 TcpListener 自己读 HTTP：GetPostUrl 的 POST 不带 Content-Length，Mono 的 HttpListener 会拒收（411）
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                try
                {
                    Answer(client.GetStream());
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }
    }

    static void Answer(NetworkStream stream)
    {
        // 请求行与请求头
        string head = "";
        while (!head.EndsWith("\r\n\r\n"))
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                return;
            }
            head += (char)b;
        }
        string[] lines = head.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        string contentType = "";
        int length = 0;
        foreach (string line in lines)
        {
            int i = line.IndexOf(':');
            string name = i > 0 ? line.Substring(0, i).Trim().ToLower() : "";
            if (name == "content-type") contentType = line.Substring(i + 1).Trim();
            if (name == "content-length") length = int.Parse(line.Substring(i + 1).Trim());
        }
        byte[] buffer = new byte[length];
        for (int read = 0; read < length;)
        {
            int n = stream.Read(buffer, read, length - read);
            if (n <= 0) break;
            read += n;
        }
        string body = Encoding.UTF8.GetString(buffer);
        string target = lines[0].Split(' ')[1];
        string path = target.Split('?')[0];
        Dictionary<string, string> query = new Dictionary<string, string>();
        if (target.Contains("?"))
        {
            foreach (string pair in target.Substring(target.IndexOf('?') + 1).Split('&'))
            {
                string[] kv = pair.Split(new char[] { '=' }, 2);
                query[kv[0]] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
        }
        string userId = Get(query, "userId");
        string code = "200";
        string data = "{}";
        switch (path)
        {
            case "/person/add": code = Add(persons, userId, ""); break;
            case "/person/update": code = Upd(persons, userId, ""); break;
            case "/person/delete": code = Del(persons, userId); break;
            case "/face/add": code = Add(faces, userId, Get(query, "deptId")); break;
            case "/face/update": code = Upd(faces, userId, Get(query, "deptId")); break;
            case "/face/delete": code = Del(faces, userId); break;
            case "/door/sync":
                string deviceIds = Get(query, "deviceIds");
                if (deviceIds == "")
                {
                    doors.Remove(Get(query, "userIds"));
                }
                else
                {
                    doors[Get(query, "userIds")] = deviceIds;
                }
                data = "{\"deviceIds\":\"" + Esc(deviceIds) + "\"}";
                break;
            default:
                data = "{\"contentType\":\"" + Esc(contentType) + "\",\"body\":\"" + Esc(body) + "\"}";
                break;
        }
        string msg = code == "200" ? "ok" : code == "409" ? "already exists" : "not found";
        string json = "{\"code\":\"" + code + "\",\"success\":" + (code == "200" ? "true" : "false") + ",\"data\":" + data + ",\"msg\":\"" + msg + "\"}";
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        string reply = "HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
        byte[] replyHead = Encoding.ASCII.GetBytes(reply);
        stream.Write(replyHead, 0, replyHead.Length);
        stream.Write(bytes, 0, bytes.Length);
    }

    static string Get(Dictionary<string, string> query, string name)
    {
        string value;
        return query.TryGetValue(name, out value) ? value : "";
    }

    /// 新增：已有则 409
    static string Add(Dictionary<string, string> set, string id, string dept)
    {
        if (set.ContainsKey(id))
        {
            return "409";
        }
        set[id] = dept ?? "";
        return "200";
    }

    /// 修改：未知则 404
    static string Upd(Dictionary<string, string> set, string id, string dept)
    {
        if (!set.ContainsKey(id))
        {
            return "404";
        }
        set[id] = dept ?? "";
        return "200";
    }

    /// 删除：userId 可为逗号分隔的列表，删掉认识的；全部认识才 200
    static string Del(Dictionary<string, string> set, string ids)
    {
        bool all = true;
        foreach (string id in ids.Split(','))
        {
            all &= set.Remove(id);
        }
        return all ? "200" : "404";
    }

    static string Esc(string value)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in value ?? "")
        {
            if (c == '"' || c == '\\')
            {
                sb.Append('\\').Append(c);
            }
            else if (c < ' ')
            {
                sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }
}
