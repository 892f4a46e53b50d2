using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelPlus.Tests
{
    /// <summary>
    /// 测试环境：stubs 在 PATH 最前，云账户替身服务在本机运行，配置文件从首次运行开始.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string Root = FindRoot();
        public static readonly string ShutdownLog = Path.Combine(Path.GetTempPath(), "excelplus-shutdown.log");
        private static Process cloudService;

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("SHUTDOWN_LOG", ShutdownLog);
            int port = FreePort();
            cloudService = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "cloud_service.py") + "\" " + port) { UseShellExecute = false });
            AppDomain.CurrentDomain.ProcessExit += delegate { cloudService.Kill(); };
            HttpCloudServer.Url = "http://127.0.0.1:" + port + "/";
            WaitUntil(() => CanConnect(port));
        }

        /// <summary>
        /// 程序的配置文件（在程序启动目录）.
        /// </summary>
        public static string SettingsFile
        {
            get { return Path.Combine(Application.StartupPath, "server_settings.ini"); }
        }

        /// <summary>
        /// 删除配置文件后连接，即首次运行.
        /// </summary>
        public static void FreshSettings()
        {
            File.Delete(SettingsFile);
            Assert.True(Ins.ConnectDB());
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// 等待条件成立，期间处理窗口消息.
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        private static bool CanConnect(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(TestEnvironment).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "ExcelPlus.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }
    }

    /// <summary>
    /// 按线路格式（Int32长度、类型字节、内容）收发消息的客户端.
    /// </summary>
    internal class WireClient : IDisposable
    {
        private TcpClient tcp;
        private NetworkStream stream;

        public WireClient(int port)
        {
            tcp = new TcpClient("127.0.0.1", port);
            tcp.ReceiveTimeout = 15000;
            stream = tcp.GetStream();
        }

        public void Send(TcpMessageType type, byte[] payload)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(payload.Length);
            writer.Write((byte)type);
            writer.Write(payload);
            stream.Write(ms.ToArray(), 0, (int)ms.Length);
        }

        /// <summary>
        /// 发送系统消息：类型字节后接各值（string 或 int）.
        /// </summary>
        public void SendSystem(SystemMessageType type, params object[] values)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write((byte)type);
            foreach (object value in values)
            {
                if (value is string) writer.Write((string)value);
                else writer.Write((int)value);
            }
            Send(TcpMessageType.Unspecified, ms.ToArray());
        }

        public byte[] Receive(out TcpMessageType type)
        {
            byte[] head = ReadExactly(5);
            type = (TcpMessageType)head[4];
            return ReadExactly(BitConverter.ToInt32(head, 0));
        }

        /// <summary>
        /// 接收一条 Unspecified 回复，返回读取其内容（已读过类型字节）的 BinaryReader.
        /// </summary>
        public BinaryReader ReceiveSystem(SystemMessageType expected)
        {
            TcpMessageType type;
            BinaryReader reader = new BinaryReader(new MemoryStream(Receive(out type)));
            Assert.Equal(TcpMessageType.Unspecified, type);
            Assert.Equal(expected, (SystemMessageType)reader.ReadByte());
            return reader;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
