using System.Collections.Specialized;
using System.Configuration;
using System.Net;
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
        /// </summary>
        public static string[] Post()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    byte[] response = client.UploadValues(Url, fields);
                    return Encoding.UTF8.GetString(response).Split('|');
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
