using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ExcelPlus.Tests
{
    /// <summary>
    /// 一个在回环端口监听的 TcpServer，记录它引发的事件.
    /// </summary>
    public class ServerFixture
    {
        internal TcpServer Server = new TcpServer();
        internal int Port = TestEnvironment.FreePort();
        internal ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
        internal ConcurrentQueue<Channel> Disconnected = new ConcurrentQueue<Channel>();
        internal string ReceivePath = Path.Combine(Path.GetTempPath(), "excelplus-receive") + Path.DirectorySeparatorChar;

        public ServerFixture()
        {
            TestEnvironment.FreshSettings();
            Ins.FMain = null;
            Directory.CreateDirectory(ReceivePath);
            Server.ReceivePath = ReceivePath;
            Server.ServerID = 1001;
            Server.ServerName = "服务器1001";
            Server.rb = new RichTextBox();
            Server.Clients.Add(1, new P2PClient { ID = 1, Name = "管理员", Password = "" });
            Server.ClientAccountAdd += c => Events.Enqueue("add " + c.ID + " " + c.Name);
            Server.UserLogin += (c, id) => Events.Enqueue("login " + id);
            Server.MessageReceived += (c, buffer, offset, count) => Events.Enqueue(c.MessageType + " " + count);
            Server.CopyFile += c => Events.Enqueue("copy");
            Server.RegSumResult += d => Events.Enqueue("sum " + d);
            Server.ClientConnected += ep => Events.Enqueue("connected " + ep.Address);
            Server.ClientDisconnected += c => Disconnected.Enqueue(c);
            Server.Initialize(Port, 100, new ListBox());
        }

        internal void Expect(string e)
        {
            TestEnvironment.WaitUntil(() => Events.Contains(e));
        }
    }

    public class TcpServerTests : IClassFixture<ServerFixture>
    {
        private ServerFixture f;
        private TcpServer server;

        public TcpServerTests(ServerFixture fixture)
        {
            f = fixture;
            server = fixture.Server;
        }

        private int Login(WireClient client, string name, string password)
        {
            client.SendSystem(SystemMessageType.ClientLogin, "服务器1001", name, password);
            BinaryReader reply = client.ReceiveSystem(SystemMessageType.ClientLoginResult);
            return reply.ReadInt32();
        }

        [Fact]
        public void ApplyAccountIsAllowedOnlyWhenOpenAndForThisServer()
        {
            using (WireClient client = new WireClient(f.Port))
            {
                server.ClientApplyAccountControl = 0;
                client.SendSystem(SystemMessageType.ClientApplyAccount, "服务器1001", "张三", "123", "备注");
                Assert.Equal(-1, client.ReceiveSystem(SystemMessageType.ClientApplyAccountResult).ReadInt32());

                server.ClientApplyAccountControl = 1;
                client.SendSystem(SystemMessageType.ClientApplyAccount, "别的服务器", "张三", "123", "备注");
                Assert.Equal(-1, client.ReceiveSystem(SystemMessageType.ClientApplyAccountResult).ReadInt32());

                client.SendSystem(SystemMessageType.ClientApplyAccount, "服务器1001", "张三", "123", "备注");
                BinaryReader reply = client.ReceiveSystem(SystemMessageType.ClientApplyAccountResult);
                Assert.Equal(1, reply.ReadInt32());
                Assert.Equal(1001, reply.ReadInt32());
                int id = reply.ReadInt32();
                Assert.Equal("服务器1001", reply.ReadString());
                Assert.Equal("张三", reply.ReadString());
                f.Expect("add " + id + " 张三");
                Assert.Equal("123", server.Clients[id].Password);
            }
        }

        [Fact]
        public void LoginAnswersEachState()
        {
            server.Clients[50] = new P2PClient { ID = 50, Name = "李四", Password = "pw" };
            using (WireClient first = new WireClient(f.Port))
            using (WireClient second = new WireClient(f.Port))
            {
                Assert.Equal(-3, Login(first, "无此人", "pw"));
                Assert.Equal(-1, Login(first, "李四", "wrong"));

                server.Expired = true;
                server.AccountSum = 0;
                Assert.Equal(-6, Login(first, "李四", "pw"));
                server.AccountSum = 300 * 10;
                Assert.Equal(1, Login(first, "李四", "pw"));
                server.Expired = false;
                f.Expect("login 50");
                Assert.True(server.Clients[50].IsOnline);

                Assert.Equal(-2, Login(second, "李四", "pw"));
            }
        }

        [Fact]
        public void ClosingARecycledChannelKeepsItsLastUserOnlineElsewhere()
        {
            server.Clients[55] = new P2PClient { ID = 55, Name = "周八", Password = "pw" };
            TestEnvironment.WaitUntil(() => server.Channels.WorkingChannels.Count == 0);
            WireClient first = new WireClient(f.Port);
            Assert.Equal(1, Login(first, "周八", "pw"));
            Channel recycled = server.Clients[55].Channel;
            using (WireClient second = new WireClient(f.Port))
            {
                Assert.Equal(-2, Login(second, "周八", "pw"));
                first.Dispose();
                TestEnvironment.WaitUntil(() => !server.Clients[55].IsOnline);
                WireClient third = new WireClient(f.Port);
                Assert.Equal(-3, Login(third, "无此人", "pw"));
                Assert.Equal(1, Login(second, "周八", "pw"));
                int closed = f.Disconnected.Count(c => c == recycled);
                third.Dispose();
                TestEnvironment.WaitUntil(() => f.Disconnected.Count(c => c == recycled) > closed);
                Assert.True(server.Clients[55].IsOnline);
            }
        }

        [Fact]
        public void LoginReplyCarriesTheAccountRights()
        {
            server.Clients[1].IsOnline = false;
            using (WireClient client = new WireClient(f.Port))
            {
                client.SendSystem(SystemMessageType.ClientLogin, "服务器1001", "管理员", "wrong");
                BinaryReader refused = client.ReceiveSystem(SystemMessageType.ClientLoginResult);
                Assert.Equal(-1, refused.ReadInt32());
                Assert.Equal(1001, refused.ReadInt32());
                Assert.Equal(1, refused.ReadInt32());
                Assert.Equal(0, refused.ReadInt32());

                client.SendSystem(SystemMessageType.ClientLogin, "服务器1001", "管理员", "");
                BinaryReader reply = client.ReceiveSystem(SystemMessageType.ClientLoginResult);
                Assert.Equal(1, reply.ReadInt32());
                Assert.Equal(1001, reply.ReadInt32());
                Assert.Equal(1, reply.ReadInt32());
                Assert.Equal(8, reply.ReadInt32());
                Assert.Equal(new byte[] { 0, 0, 0, 0, 0x3f, 0x04, 0, 0 }, reply.ReadBytes(8));
            }
        }

        [Fact]
        public void ChangePasswordNeedsTheOldPassword()
        {
            server.Clients[60] = new P2PClient { ID = 60, Name = "王五", Password = "old" };
            using (WireClient client = new WireClient(f.Port))
            {
                client.SendSystem(SystemMessageType.ClientChangePassword, 9999, "old", "new");
                Assert.Equal(0, client.ReceiveSystem(SystemMessageType.ClientChangePasswordResult).ReadInt32());
                client.SendSystem(SystemMessageType.ClientChangePassword, 60, "bad", "new");
                Assert.Equal(0, client.ReceiveSystem(SystemMessageType.ClientChangePasswordResult).ReadInt32());
                client.SendSystem(SystemMessageType.ClientChangePassword, 60, "old", "new");
                Assert.Equal(1, client.ReceiveSystem(SystemMessageType.ClientChangePasswordResult).ReadInt32());
                Assert.Equal("new", server.Clients[60].Password);
            }
        }

        private static byte[] FileMessage(string name, byte[] content)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(content.Length);
            writer.Write(content);
            writer.Write(name);
            return ms.ToArray();
        }

        [Fact]
        public void FileIsWrittenUnderReceivePathOnly()
        {
            string outside = Path.Combine(Path.GetTempPath(), "excelplus-outside.txt");
            File.Delete(outside);
            byte[] content = new byte[TcpServer.SocketBufferSize * 2];
            new Random(3).NextBytes(content);
            server.ReceivePath = f.ReceivePath.TrimEnd(Path.DirectorySeparatorChar);
            using (WireClient client = new WireClient(f.Port))
            {
                client.Send(TcpMessageType.File, FileMessage("../excelplus-outside.txt", new byte[] { 9 }));
                client.Send(TcpMessageType.File, FileMessage("报表.xls", content));
                client.Send(TcpMessageType.String, Encoding.UTF8.GetBytes("你好"));
                f.Expect("String 6");
            }
            f.Expect("File " + FileMessage("报表.xls", content).Length);
            server.ReceivePath = f.ReceivePath;
            Assert.Equal(content, File.ReadAllBytes(f.ReceivePath + "报表.xls"));
            Assert.False(File.Exists(f.ReceivePath.TrimEnd(Path.DirectorySeparatorChar) + "报表.xls"));
            Assert.False(File.Exists(outside));
        }

        [Fact]
        public void SpecifiedCopyFileAndShutDownWithCancel()
        {
            File.Delete(TestEnvironment.ShutdownLog);
            server.Clients[80] = new P2PClient { ID = 80, Name = "孙七", Password = "pw" };
            using (WireClient client = new WireClient(f.Port))
            {
                client.Send(TcpMessageType.Specified, new byte[] { (byte)TcpSpecified.CopyFile });
                f.Expect("copy");
                client.Send(TcpMessageType.Specified, new byte[] { (byte)TcpSpecified.ShutDown });
                Assert.Equal(-1, Login(client, "孙七", "bad"));
                Assert.False(File.Exists(TestEnvironment.ShutdownLog));
                Assert.Equal(1, Login(client, "孙七", "pw"));
                client.Send(TcpMessageType.Specified, new byte[] { (byte)TcpSpecified.ShutDown });
                Form box = null;
                TestEnvironment.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == Const.TEXT_TITLE)) != null);
                Assert.Equal(new[] { "-s -t 30" }, File.ReadAllLines(TestEnvironment.ShutdownLog));
                box.Invoke(new MethodInvoker(() => ((Button)box.CancelButton).PerformClick()));
                TestEnvironment.WaitUntil(() => File.ReadAllLines(TestEnvironment.ShutdownLog).Length == 2);
                Assert.Equal("-a", File.ReadAllLines(TestEnvironment.ShutdownLog)[1]);
            }
        }

        [Fact]
        public void RegResultsReachTheEventAndTheTextBox()
        {
            server.rb.CreateControl();
            using (WireClient client = new WireClient(f.Port))
            {
                MemoryStream ms = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write((byte)SystemMessageType.RegSumResult);
                writer.Write(1234.5);
                client.Send(TcpMessageType.Unspecified, ms.ToArray());
                f.Expect("sum 1234.5");

                client.SendSystem(SystemMessageType.RegCardResult, "卡号 A-1");
                TestEnvironment.WaitUntil(() => server.rb.Text == "卡号 A-1");
            }
        }

        [Fact]
        public void LongReplyArrivesWholeAndDisconnectFreesTheChannel()
        {
            server.Clients[70] = new P2PClient { ID = 70, Name = "赵六", Password = "pw" };
            Channel channel;
            int disconnects;
            using (WireClient client = new WireClient(f.Port))
            {
                Assert.Equal(1, Login(client, "赵六", "pw"));
                f.Expect("connected " + IPAddress.Loopback);
                byte[] big = new byte[TcpServer.SocketBufferSize * 3 + 123];
                new Random(2).NextBytes(big);
                server.Clients[70].Channel.PostMessage(TcpMessageType.Instruction, big);
                TcpMessageType type;
                Assert.Equal(big, client.Receive(out type));
                Assert.Equal(TcpMessageType.Instruction, type);
                channel = server.Clients[70].Channel;

                // 每轮8个线程同时向空闲的通道提交消息.
                byte[][] messages = Enumerable.Range(1, 8).Select(i => Enumerable.Repeat((byte)i, i * 2500).ToArray()).ToArray();
                Barrier round = new Barrier(messages.Length + 1);
                Thread[] posters = messages.Select(m => new Thread(() =>
                {
                    for (int n = 0; n < 50; n++)
                    {
                        round.SignalAndWait();
                        channel.PostMessage(TcpMessageType.String, m);
                    }
                }) { IsBackground = true }).ToArray();
                foreach (Thread poster in posters) poster.Start();
                for (int n = 0; n < 50; n++)
                {
                    round.SignalAndWait();
                    foreach (byte[] m in messages)
                    {
                        byte[] got = client.Receive(out type);
                        Assert.Equal(messages[got[0] - 1], got);
                    }
                }
                foreach (Thread poster in posters) poster.Join();
                disconnects = f.Disconnected.Count(c => c == channel);
            }
            TestEnvironment.WaitUntil(() => f.Disconnected.Count(c => c == channel) > disconnects);
            Assert.False(server.Clients[70].IsOnline);
            Assert.Contains(channel, server.Channels.FreeChannels);
        }

        [Fact]
        public void OversizeHeaderAndConnectionsBeyondThePoolAreClosed()
        {
            TcpMessageType type;
            using (TcpClient tcp = new TcpClient("127.0.0.1", f.Port))
            {
                tcp.ReceiveTimeout = 15000;
                tcp.GetStream().Write(new byte[] { 0xff, 0xff, 0xff, 0x7f, (byte)TcpMessageType.String }, 0, 5);
                Assert.Equal(0, tcp.GetStream().Read(new byte[1], 0, 1));
            }
            TestEnvironment.WaitUntil(() => server.Channels.FreeChannels.Count == server.MaxClientCount);

            WireClient[] all = Enumerable.Range(0, server.MaxClientCount).Select(i => new WireClient(f.Port)).ToArray();
            TestEnvironment.WaitUntil(() => server.Channels.FreeChannels.Count == 0);
            using (WireClient extra = new WireClient(f.Port))
            {
                Assert.Throws<EndOfStreamException>(() => extra.Receive(out type));
            }
            foreach (WireClient c in all) c.Dispose();
            TestEnvironment.WaitUntil(() => server.Channels.FreeChannels.Count == server.MaxClientCount);
            using (WireClient client = new WireClient(f.Port))
            {
                Assert.Equal(-3, Login(client, "无此人", "pw"));
            }
        }

        [Fact]
        public void MemoryManagerHandsOutEachBlockOnce()
        {
            global::TcpServer.MemoryManager memory = new global::TcpServer.MemoryManager(100, 4);
            Assert.Equal(0, memory.Alloc(30));
            Assert.Equal(30, memory.Alloc(30));
            Assert.Equal(60, memory.Alloc(40));
            Assert.Equal(-1, memory.Alloc(40));
        }
    }

    public class TcpServerStopTests
    {
        [Fact]
        public void StopClosesTheListenerAndTheConnections()
        {
            TcpServer server = new TcpServer();
            int port = TestEnvironment.FreePort();
            server.Initialize(port, 2, new ListBox());
            using (WireClient client = new WireClient(port))
            {
                TestEnvironment.WaitUntil(() => server.Channels.WorkingChannels.Count == 1);
                server.Stop();
                TcpMessageType type;
                Assert.Throws<EndOfStreamException>(() => client.Receive(out type));
            }
            Assert.Throws<SocketException>(() => new WireClient(port));
        }
    }
}
