/*
 * Posts form fields to the configured cloud address as an HTTP/1.0 request over a raw TCP socket,
 * then splits the reply body on '|'. The fields live in one shared static collection. Callers
 * reset it with Clear, add fields with Add, then call Post. Post does not clear the collection, so
 * the same fields are sent again until the next Clear.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ExcelPlus
{
    /// <summary>
    /// 云账户服务：以表单提交字段，应答为以“|”分隔的字段.
    /// </summary>
    internal static class HttpCloudServer
    {
        /// <summary>
        /// 服务地址，取自程序配置（App.config 的 CloudServer）.
        /// </summary>
        internal static string Url = ConfigurationManager.AppSettings["CloudServer"];

        private static NameValueCollection fields = new NameValueCollection();

        public static void Clear()
        {
            fields.Clear();
        }

        public static void Add(string key, string value)
        {
            fields.Add(key, value);
        }

        /// <summary>
        /// 提交字段，返回应答的各字段；服务无法访问时返回null.
        /// 用同步的 Socket 发 HTTP/1.0 请求：Mono 的 WebClient 在服务端里偶尔收不到应答，一直等到超时.
        /// </summary>
        public static string[] Post()
        {
            StringBuilder form = new StringBuilder();
            foreach (string key in fields.AllKeys)
            {
                // Keys and values are percent-encoded and joined with '&', so a=1 and b="x y" give
                // "a=1&b=x%20y". A key added twice yields its values joined by a comma through
                // NameValueCollection's indexer, and that comma is then encoded as %2C.
                form.Append(form.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(fields[key] ?? ""));
            }
            byte[] content = Encoding.UTF8.GetBytes(form.ToString());
            // Url must be an absolute address. This line runs outside the try, so a missing
            // CloudServer setting makes the Uri constructor throw rather than return null.
            Uri uri = new Uri(Url);
            try
            {
                using (TcpClient client = new TcpClient(uri.Host, uri.Port))
                {
                    // Only reads have a 30-second limit. An expired read surfaces as an
                    // IOException and gives null.
                    client.ReceiveTimeout = 30000;
                    NetworkStream stream = client.GetStream();
                    byte[] head = Encoding.ASCII.GetBytes("POST " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority
                        + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + content.Length + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                    // HTTP/1.0 without keep-alive means the server closes the connection after
                    // replying, and that close is what lets ReadToEnd finish.
                    string response = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                    int body = response.IndexOf("\r\n\r\n");
                    // Splitting the whole response on spaces leaves the status code in element 1;
                    // for example, "HTTP/1.0 200 OK" gives "200".
                    string[] status = response.Split(' ');
                    if (body < 0 || status.Length < 2 || status[1] != "200")
                    {
                        return null;
                    }
                    // The body after the first blank line is split as it is, so "1|abc" gives
                    // {"1", "abc"}.
                    return response.Substring(body + 4).Split('|');
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (SocketException)
            {
                return null;
            }
        }
    }
}
