/*
 * Runs a TCP server that accepts clients, rebuilds framed messages from the byte stream and acts
 * on each one by its type byte. Initialize must be called first: it sizes the shared static buffer
 * pools, fills the channel pool with one Channel per allowed connection and starts listening.
 * Accepted sockets take a free Channel; ProcessReceive joins received chunks into complete
 * messages and hands each to OnReceiveMessage. OnReceiveMessage raises the public events, saves
 * incoming files and handles account, login and password requests against the clients dictionary,
 * replying through PostMessage. CloseClientSocket marks the bound user offline, resets the channel
 * and returns it to the pool.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using FlexCell;

namespace ExcelPlus
{
    /// <summary>
    /// TCP 服务端。
    /// </summary>
    public class TcpServer
    {
        #region 常量
        // 关闭TcpClient时，等待连接超时5秒.
        private const int waitTime = 5000;

        #endregion

        #region 部分工作
        /// <summary>
        /// 对一个参数调用委托.
        /// </summary>
        /// <typeparam name="T">参数.</typeparam>
        /// <param name="obj">参数.</param>
        public delegate void CbDelegate<T>(T obj);

        /// <summary>
        /// 对两个参数调用委托.
        /// </summary>
        /// <typeparam name="T1">参数.</typeparam>
        /// <typeparam name="T2">参数.</typeparam>
        /// <param name="obj1">参数.</param>
        /// <param name="obj2">参数.</param>
        public delegate void CbDelegate<T1, T2>(T1 obj1, T2 obj2);

        /// <summary>
        /// 对三个参数调用委托.
        /// </summary>
        /// <typeparam name="T1">参数.</typeparam>
        /// <typeparam name="T2">参数.</typeparam>
        /// <typeparam name="T3">参数.</typeparam>
        /// <param name="ob1">参数.</param>
        /// <param name="obj2">参数.</param>
        /// <param name="obj3">参数.</param>
        public delegate void CbDelegate<T1, T2, T3>(T1 ob1, T2 obj2, T3 obj3);

        /// <summary>
        /// 对四个参数调用委托.
        /// </summary>
        /// <typeparam name="T1">参数.</typeparam>
        /// <typeparam name="T2">参数.</typeparam>
        /// <typeparam name="T3">参数.</typeparam>
        /// <typeparam name="T4">参数.</typeparam>
        /// <param name="ob1">参数.</param>
        /// <param name="obj2">参数.</param>
        /// <param name="obj3">参数.</param>
        /// <param name="obj4">参数.</param>
        public delegate void CbDelegate<T1, T2, T3, T4>(T1 ob1, T2 obj2, T3 obj3, T4 obj4);

        /// <summary>
        /// Target of the RegCardResult message, whose text is written through rb.Invoke; it must be
        /// assigned before such a message arrives.
        /// </summary>
        public System.Windows.Forms.RichTextBox rb;

        /// <summary>
        /// When true, the ClientLogin handler can refuse a login with status -6, depending on the
        /// AccountSum check made there.
        /// </summary>
        public bool Expired = false;

        /// <summary>
        /// Receives numbered progress lines from Initialize and Start; it is set in Initialize, so
        /// Start must not run before it.
        /// </summary>
        private System.Windows.Forms.ListBox listBox1;

        /// <summary>
        /// Signalled after a ServerApplyAccountResult or ServerRegisterResult payload has been
        /// stored in waitObject. An AutoResetEvent frees one waiting thread and then resets itself.
        /// </summary>
        private AutoResetEvent waitManResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// 等待消息返回的数据。
        /// </summary>
        private volatile byte[] waitObject;

        // 接收缓冲区块管理器。
        protected internal static BlockManager receiveBufferBlock;

        // 发送缓冲区块管理器。
        protected internal static BlockManager sendBufferBlock;

        // 接收消息长度缓冲区块管理器。
        protected internal static BlockManager receiveMessageLengthBlock;

        // 接收消息缓冲区块管理器。
        protected internal static BlockManager receiveMessageBlock1;
        /// <summary>
        /// Pools for message bodies of 256 KB and 1 MB; their sizes are set from messageSize2 and
        /// messageSize3 in Initialize.
        /// </summary>
        protected internal static BlockManager receiveMessageBlock2;
        protected internal static BlockManager receiveMessageBlock3;

        // 本机IP地址.
        private string localIP;

        // 服务端监听Socket.
        private System.Net.Sockets.Socket listenSocket;

        // 管理会话类.
        private Channels channels;

        // 最大客户数.
        private int maxClientCount;

        // 消息处理计数，用于定期回收内存.
        private int collect;

        // 消息接收并处理回调函数
        public event CbDelegate<Channel, byte[], int, int> MessageReceived;
        /// <summary>
        /// Raised for a Specified message whose subcommand byte is CopyFile, and only if it has
        /// subscribers.
        /// </summary>
        public event CbDelegate<Channel> CopyFile;
        /// <summary>
        /// Raised after every ClientLogin reply, whether or not the login succeeded, with the
        /// client ID that was looked up (-1 if the name is unknown).
        /// </summary>
        public event CbDelegate<Channel, int> UserLogin;

        // 客户端上线处理回调函数.
        public event CbDelegate<System.Net.IPEndPoint> ClientConnected;

        // 客户端下线处理回调函数.
        public event CbDelegate<Channel> ClientDisconnected;

        // 客户端申请账户成功回调函数.
        public event CbDelegate<P2PClient> ClientAccountAdd;

        /// <summary>
        /// Raised with the double carried by a RegSumResult message.
        /// </summary>
        public event CbDelegate<double> RegSumResult;

        /// <summary>
        /// Used by the ClientLogin handler to compute the size figure that it compares with the
        /// number of working channels.
        /// </summary>
        public double AccountSum { set; get; }

        // 初始化.
        /// <summary>
        /// 初始化TcpServer.
        /// </summary>
        /// <param name="listenPort">监听端口.</param>
        /// <param name="maxConnectionNum">最大连接数.</param>
        public void Initialize(int listenPort, int maxConnectionNum, ListBox lb)
        {
            // Stored first because Start writes to the list box. Initialize also calls Start, so
            // one call builds the pools and begins listening.
            listBox1 = lb;
            // 设置必要的参数.
            ListenPort = listenPort;

            // maxClientCount sizes the body pools below and sets the listen backlog in Start.
            maxClientCount = maxConnectionNum;

            // 初始化会话池.
            channels = new Channels(this);

            // Each connection gets one send slice and one receive slice of socketBufferSize bytes.
            // For example, 100 connections with the default 8192 bytes give two pools of 819200
            // bytes, 100 slices each.
            receiveBufferBlock = new BlockManager(maxConnectionNum * socketBufferSize, socketBufferSize);
            sendBufferBlock = new BlockManager(maxConnectionNum * socketBufferSize, socketBufferSize);


            // The block count in each pool is maxClientCount divided by messageCount, using
            // integer division. With 100 clients: 100/8 = 12 blocks of 64 KB, 100/32 = 3 blocks of
            // 256 KB, and 100/512 = 0, so the third pool is given zero bytes.
            receiveMessageBlock1 = new BlockManager((maxClientCount / messageCount1) * messageSize1, messageSize1);
            receiveMessageBlock2 = new BlockManager((maxClientCount / messageCount2) * messageSize2, messageSize2);
            receiveMessageBlock3 = new BlockManager((maxClientCount / messageCount3) * messageSize3, messageSize3);

            // Every connection gets its own 5-byte header slice, so a header split across reads
            // can be put together in place.
            receiveMessageLengthBlock = new BlockManager(maxConnectionNum * messageHeadSize, messageHeadSize);

            // The channel pool is given the same static managers, so Channel code and
            // ProcessReceive work in the same byte arrays.
            channels.ReceiveBufferManager = receiveBufferBlock;
            channels.SendBufferManager = sendBufferBlock;
            channels.MsgLengthBuffer = receiveMessageLengthBlock;
            // 初始化会话集合.
            channels.WorkingChannels = new Dictionary<int, Channel>(maxConnectionNum);

            // Free channels are kept on a stack, so the channel released most recently is reused
            // first.
            channels.FreeChannels = new Stack<Channel>(maxConnectionNum);

            for (int i = 0; i < maxConnectionNum; i++)
            {
                // The channel ID is its index in this loop, from 0 to maxConnectionNum - 1.
                Channel channel = new Channel(this);

                channel.ID = i;
                // Each channel is pushed before its buffers are assigned; this is harmless because
                // nothing accepts connections until Start runs below.
                channels.FreeChannels.Push(channel);

                // 给发送缓冲区分配内存.
                sendBufferBlock.GetBlock(ref channel.sendBufferOffset);

                // 给接收缓冲区分配内存.
                receiveBufferBlock.GetBlock(ref channel.receiveBufferOffset);

                // 给接收数据长度缓冲区分配内存.
                receiveMessageLengthBlock.GetBlock(ref channel.msgLengthOffset);

                // These handlers are attached once per channel. Its SocketAsyncEventArgs objects
                // are reused for the whole life of the server, across every connection the channel
                // serves.
                channel.SendChannel.Completed += SendChannel_Completed;
                channel.ReceiveChannel.Completed += ReceiveChannel_Completed;

                // Each SocketAsyncEventArgs points at the channel's own slice of the shared pool
                // array, so a receive fills exactly that slice and no other.
                channel.SendChannel.SetBuffer(sendBufferBlock.BufferBlock, channel.sendBufferOffset, socketBufferSize);
                channel.ReceiveChannel.SetBuffer(receiveBufferBlock.BufferBlock, channel.receiveBufferOffset, socketBufferSize);
            }

            // Each list line is prefixed with the current item count, so the first line added is
            // numbered 0.
            this.listBox1.Items.Add(this.listBox1.Items.Count + ".初始化完成");
            // Kept for RegisterAccount, which sends it as the LAN address.
            localIP = GetLocalIP();

            // Listening starts only after all channels and buffers exist, so the first accept can
            // get a prepared channel.
            Start();
        }

        public void RefreshUI() {

        }

        /// <summary>
        /// 获取本地IPV4地址.
        /// </summary>
        /// <returns>本地IPV4地址.</returns>
        public string GetLocalIP()
        {
            // Stays empty if the host has no IPv4 address.
            string ipAddress = string.Empty;
            // Resolving the machine's own host name gives every address bound to it.
            IPAddress[] AddressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            foreach (IPAddress item in AddressList)
            {
                // The name "InterNetwork" is the IPv4 address family; IPv6 and other families are
                // skipped.
                if (item.AddressFamily.ToString() == "InterNetwork")
                {
                    ipAddress = item.ToString();

                }
            }

            // The loop does not stop at the first match, so with several IPv4 addresses the last
            // one listed is returned.
            return ipAddress;
        }

        // 启动服务.
        /// <summary>
        /// 启动监听.
        /// </summary>
        private void Start()
        {
            // 初始化监听SOCKET.
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, ListenPort);
            // Binding to IPAddress.Any listens on every local interface on ListenPort.
            listenSocket = new System.Net.Sockets.Socket(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // ReuseAddress allows the bind to succeed while an earlier socket on the same port is
            // still winding down.
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // KeepAlive is set on the listening socket.
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

            // Bind throws if the port is held without reuse, so Initialize fails after its pools
            // are already built.
            listenSocket.Bind(localEP);
            // The backlog passed to Listen is the maximum client count.
            listenSocket.Listen(maxClientCount);

            // Passing null makes StartAccept create the one accept SocketAsyncEventArgs that every
            // later accept then reuses.
            StartAccept(null);
            this.listBox1.Items.Add(this.listBox1.Items.Count + ".正在监听端口" + ListenPort);
        }

        /// <summary>
        /// 启动接受连接
        /// </summary>
        /// <param name="acceptEventArgs">与接收连接相关的SocketAsyncEventArg对象</param>
        private void StartAccept(System.Net.Sockets.SocketAsyncEventArgs acceptEventArgs)
        {
            // A null argument happens only on the first call from Start; every later call passes
            // back the completed object.
            if (acceptEventArgs == null)
            {
                // The Completed handler is attached only once, when the object is created, so
                // reuse never adds duplicate handlers.
                acceptEventArgs = new System.Net.Sockets.SocketAsyncEventArgs();
                acceptEventArgs.Completed += AcceptEventArg_Completed;
            }
            else
            {
                // AcceptAsync requires AcceptSocket to be null on a reused argument object,
                // otherwise it will not accept into it.
                acceptEventArgs.AcceptSocket = null;
            }

            // AcceptAsync returns false when it completed synchronously. In that case the
            // Completed event is not raised, so the result must be processed here.
            bool willRaiseEvent = listenSocket.AcceptAsync(acceptEventArgs);
            if (!willRaiseEvent)
            {
                ProcessAccept(acceptEventArgs);
            }
        }

        /// <summary>
        /// 接受连接操作完成时调用
        /// </summary>
        /// <param name="sender">激发事件的对象</param>
        /// <param name="acceptEventArgs">与接收连接操作相关联的SocketAsyncEventArg对象</param>
        private void AcceptEventArg_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs acceptEventArgs)
        {
            // Handles accepts that finish asynchronously; synchronous ones are processed inside
            // StartAccept.
            ProcessAccept(acceptEventArgs);
        }

        /// <summary>
        /// 监听Socket接受处理.
        /// </summary>
        /// <param name="acceptEventArgs">SocketAsyncEventArg associated with the completed accept operation.</param>
        private void ProcessAccept(SocketAsyncEventArgs acceptEventArgs)
        {
            // 监听Socket已关闭(Stop).
            if (acceptEventArgs.SocketError == SocketError.OperationAborted)
            {
                // Closing the listen socket in Stop aborts the pending accept; returning here
                // without calling StartAccept ends the accept loop.
                return;
            }
            // Pop binds the accepted socket to a free channel and returns null when the pool is
            // empty.
            Channel channel = channels.Pop(acceptEventArgs.AcceptSocket);
            // With all channels in use, the new socket is closed at once and the server keeps
            // accepting, so other clients can still try later.
            if (channel == null)
            {
                // 没有空闲通道：关闭这个连接，继续接受下一个连接请求.
                acceptEventArgs.AcceptSocket.Close();
                // The same argument object is passed back so that accepting continues.
                StartAccept(acceptEventArgs);
                return;
            }
            // 设置发送标志为无数据发送.
            channel.isSendBusy = false;
            // The remote end point is read before accepting again, because it is later passed to
            // the ClientConnected event.
            IPEndPoint remoteEndPoint = channel.AcceptSocket.RemoteEndPoint as IPEndPoint;

            // The first receive is posted before ClientConnected is raised, so data may already be
            // processed by the time the event handlers run.
            bool willRaiseEvent = channel.AcceptSocket.ReceiveAsync(channel.ReceiveChannel);

            if (!willRaiseEvent)
            {
                // A synchronous first receive is handled here, under a lock on the channel, before
                // the next accept is started.
                lock (channel)
                {
                    // The listen socket is passed only as the sender; ReceiveChannel_Completed
                    // does not read it.
                    ReceiveChannel_Completed(listenSocket, channel.ReceiveChannel);
                }
            }
            // 然后重复使用e, 再接下一个连接请求.
            StartAccept(acceptEventArgs);

            // ClientConnected gets only the IPEndPoint, not the channel.
            if (ClientConnected != null) {
                this.ClientConnected(remoteEndPoint);
            }
            // 显示
            this.RefreshUI();
        }

        // 用户数据接收动作完成回调函数.
        public void ReceiveChannel_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Only completed receives are parsed; other operations on this object are handled only
            // for a connection reset.
            if (e.LastOperation == SocketAsyncOperation.Receive)
            {
                try
                {
                    ProcessReceive(e);
                }
                catch (InvalidDataException)
                {
                    // 消息长度无效，断开这个连接.
                    CloseClientSocket(e.UserToken as Channel);
                }
            }
            else if (e.SocketError == SocketError.ConnectionReset)
            {
                // A reset connection releases its channel in the same way as a normal close.
                CloseClientSocket(e.UserToken as Channel);
            }
        }


        // 用户数据发送动作完成回调函数.
        public void SendChannel_Completed(object sender, SocketAsyncEventArgs e)
        {

            // Send completions are passed on to the channel, which continues its own send queue.
            if (e.LastOperation == SocketAsyncOperation.Send)
            {
                Channel channel = e.UserToken as Channel;
                // AcceptSocket is null once CloseClientSocket has run, so a send that finishes
                // after closing is ignored.
                if (channel.AcceptSocket == null)
                {
                    return;
                }
                channel.ProcessSend(e);
            }
            else
            {
                // This exception is thrown on the IO completion thread that raised the event.
                throw new Exception("不是send操作");
            }
        }

        /// <summary>
        /// 接收数据处理.
        /// </summary>
        /// <param name="receiveEventArgs">相关的SocketAsyncEventArgs对象.</param>
        private void ProcessReceive(SocketAsyncEventArgs receiveEventArgs)
        {
            // UserToken carries the Channel that owns this receive buffer.
            Channel channel = receiveEventArgs.UserToken as Channel;
            // A late completion on a channel that is already closed is dropped, and no new receive
            // is posted.
            if (channel.AcceptSocket == null)
            {
                return;
            }
            // Zero bytes means the peer closed the connection; that case, and any socket error, go
            // to CloseClientSocket in the else branch.
            if (receiveEventArgs.BytesTransferred > 0 && receiveEventArgs.SocketError == SocketError.Success)
            {
                // The received bytes lie in the shared receive pool from Offset, which is this
                // channel's slice, for BytesTransferred bytes.
                int start = receiveEventArgs.Offset;
                int receiveCount = receiveEventArgs.BytesTransferred;

                // newStart and newCount are a cursor over the unread part of this chunk; every
                // copy below moves newStart forward and newCount back by the same amount.
                int newStart = start;
                int newCount = receiveCount;

                // 如果不是下个消息的第一次数据.
                if (channel.MsgLengthCount < messageHeadSize)
                {
                    // The do-while body always runs once. A continue jumps to the condition, so
                    // the loop carries on only while unread bytes are left in the chunk.
                    do
                    {
                        // MsgLengthCount is how many of the 5 header bytes are already held. For
                        // example, if a 3-byte chunk left it at 3, a following 10-byte chunk
                        // supplies the last 2 header bytes, leaving newStart + 2 and newCount 8.
                        if (newCount + channel.MsgLengthCount >= messageHeadSize)
                        {
                            // Only the missing header bytes are copied, to the channel's header
                            // slice just past the bytes already stored there.
                            Array.Copy(
                                receiveBufferBlock.ReceiveBufferBlock,
                                newStart,
                                receiveMessageLengthBlock.ReceiveBufferBlock,
                                channel.msgLengthOffset + channel.MsgLengthCount,
                                messageHeadSize - channel.MsgLengthCount
                                );

                            // The cursor moves past the header bytes that were just consumed.
                            newStart += messageHeadSize - channel.MsgLengthCount;
                            newCount -= messageHeadSize - channel.MsgLengthCount;

                            // 上一消息已读取完全，开始下一消息读取.
                            channel.BeginReceive();

                            // MsgLengthCount is set to the full header size, which marks the
                            // channel as reading the body.
                            channel.MsgLengthCount = messageHeadSize;


                            // 下一消息也读完.
                            if (newCount >= channel.ReceiveMessageLength)
                            {

                                Array.Copy(
                                    receiveBufferBlock.ReceiveBufferBlock,
                                    newStart,
                                    channel.ReceivedMessageBuffer,
                                    channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                                    channel.RestReceiveMessageSize
                                    );
                                // The finished message has been copied out; the cursor moves to
                                // whatever follows it in the same chunk.
                                newStart += channel.RestReceiveMessageSize;
                                newCount -= channel.RestReceiveMessageSize;
                                OnReceiveMessage(channel);
                                // OnReceiveMessage calls channel.ReceiveReset, so the next pass
                                // starts from the header state that call left.
                                continue;
                            }
                            // 下一消息还没读完.
                            Array.Copy(
                                receiveBufferBlock.ReceiveBufferBlock,
                                newStart,
                                channel.ReceivedMessageBuffer,
                                channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                                newCount
                                );
                            // ReceivedMessageCount keeps the body offset for the next chunk, which
                            // continues in the else branch below.
                            channel.ReceivedMessageCount += newCount;
                            // The whole chunk went into the partial body, so nothing is left to
                            // read here.
                            break;
                        }
                        // 当前消息长度一个字节还没有收齐.
                        Array.Copy(
                            receiveBufferBlock.ReceiveBufferBlock,
                            newStart,
                            receiveMessageLengthBlock.ReceiveBufferBlock,
                            channel.msgLengthOffset + channel.MsgLengthCount,
                            newCount
                            );
                        // The chunk was shorter than the missing header bytes; it is saved, and
                        // the next chunk resumes at the new MsgLengthCount.
                        channel.MsgLengthCount += newCount;
                        break;
                    } while (newStart < start + receiveCount);
                }
                else
                {
                    // 如果是下个消息，且被数据比上个消息的总长度大.
                    if (newCount >= channel.RestReceiveMessageSize)
                    {
                        // The body is already in progress: the remaining RestReceiveMessageSize
                        // bytes complete it, starting at the offset of the bytes already received.
                        Array.Copy(
                            receiveBufferBlock.ReceiveBufferBlock,
                            newStart,
                            channel.ReceivedMessageBuffer,
                            channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                            channel.RestReceiveMessageSize
                            );
                        newStart += channel.RestReceiveMessageSize;
                        newCount -= channel.RestReceiveMessageSize;
                        OnReceiveMessage(channel);
                        // Same header and body loop as above, run on the bytes left after the
                        // finished message. With nothing left, the single pass copies zero bytes
                        // and stops.
                        do
                        {
                            if (newCount + channel.MsgLengthCount >= messageHeadSize)
                            {
                                Array.Copy(
                                    receiveBufferBlock.ReceiveBufferBlock,
                                    newStart,
                                    receiveMessageLengthBlock.ReceiveBufferBlock,
                                    channel.msgLengthOffset + channel.MsgLengthCount,
                                    messageHeadSize - channel.MsgLengthCount
                                    );

                                newStart += messageHeadSize - channel.MsgLengthCount;
                                newCount -= messageHeadSize - channel.MsgLengthCount;

                                // 上一消息已读取完全，开始下一消息读取.
                                channel.BeginReceive();

                                channel.MsgLengthCount = messageHeadSize;


                                // 下一消息也读完.
                                if (newCount >= channel.ReceiveMessageLength)
                                {

                                    Array.Copy(
                                        receiveBufferBlock.ReceiveBufferBlock,
                                        newStart,
                                        channel.ReceivedMessageBuffer,
                                        channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                                        channel.RestReceiveMessageSize
                                        );
                                    newStart += channel.RestReceiveMessageSize;
                                    newCount -= channel.RestReceiveMessageSize;
                                    OnReceiveMessage(channel);
                                    continue;
                                }
                                // 下一消息还没读完.
                                Array.Copy(
                                    receiveBufferBlock.ReceiveBufferBlock,
                                    newStart,
                                    channel.ReceivedMessageBuffer,
                                    channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                                    newCount
                                    );
                                channel.ReceivedMessageCount += newCount;
                                break;
                            }
                            Array.Copy(
                                receiveBufferBlock.ReceiveBufferBlock,
                                newStart,
                                receiveMessageLengthBlock.ReceiveBufferBlock,
                                channel.msgLengthOffset + channel.MsgLengthCount,
                                newCount
                                );
                            channel.MsgLengthCount += newCount;
                            break;
                        } while (newStart < start + receiveCount);
                    }
                    // 如果是下个消息，且不够上个消息的总长度.
                    else
                    {

                        // The chunk is shorter than what the body still needs, so all of it is
                        // added to the body and the message stays incomplete.
                        Array.Copy(
                            receiveBufferBlock.ReceiveBufferBlock,
                            newStart,
                            channel.ReceivedMessageBuffer,
                            channel.ReceivedMessageCount + channel.ReceiveMessageOffset,
                            newCount
                            );
                        channel.ReceivedMessageCount += newCount;
                    }
                }

                // OnReceiveMessage handlers may close the channel, so another receive is posted
                // only if the socket still exists.
                if (channel.AcceptSocket != null)
                {
                    bool willRaiseEvent = channel.AcceptSocket.ReceiveAsync(receiveEventArgs);
                    if (!willRaiseEvent)
                    {
                        // A synchronous completion is handled by calling ProcessReceive again, so
                        // a run of synchronous receives nests calls on this thread.
                        ProcessReceive(receiveEventArgs);
                    }
                }
            }
            else
            {
                // Reached on zero bytes or a socket error, and releases the channel.
                CloseClientSocket(channel);
            }
        }

        /// <summary>
        /// 用户传输数据包处理.
        /// </summary>
        /// <param name="channel">用户Channel</param>
        protected virtual void OnReceiveMessage(Channel channel)
        {
            // The message type is the fifth header byte, at index 4 of the channel's header slice;
            // the first four bytes are left to BeginReceive.
            TcpMessageType messageType = (TcpMessageType)receiveMessageLengthBlock.ReceiveBufferBlock[channel.msgLengthOffset + messageTagSize];


            switch (messageType)
            {
                case TcpMessageType.Specified:
                    // For Specified messages the first body byte selects the subcommand.
                    switch (channel.ReceivedMessageBuffer[channel.ReceiveMessageOffset])
                    {
                        case (byte)TcpSpecified.CopyFile:
                            if (CopyFile != null)
                            {
                                CopyFile(channel);
                            }
                            break;
                        case (byte)TcpSpecified.ShutDown: // 远程关机.
                            // 只执行已登录客户端的关机指令.
                            P2PClient user;
                            // A shutdown runs only when the channel is bound to a known user who
                            // is online on this same channel; any other sender is ignored.
                            if (!clients.TryGetValue(channel.UserID, out user) || !user.IsOnline || user.Channel != channel)
                            {
                                break;
                            }
                            ShutDownComputer.ShutDown();
                            // MessageBox.Show is modal and blocks this receive thread until the
                            // user answers; Cancel calls CancelShutDown.
                            if (DialogResult.Cancel == MessageBox.Show(Ins.FMain, "收到远程关机指令，正在执行30秒后关机，要取消关机请点击“取消”按钮。", Const.TEXT_TITLE, MessageBoxButtons.OKCancel))
                            {
                                ShutDownComputer.CancelShutDown();
                            }
                            break;
                    }
                    break;
                case TcpMessageType.String:

                    // The type is stored on the channel before the event, so handlers can read it
                    // from the channel.
                    channel.messageType = TcpMessageType.String;
                    MessageReceived(channel, channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset, channel.ReceiveMessageLength);
                    break;
                case TcpMessageType.File:
                    {
                        // The MemoryStream covers just this message's body inside the pooled
                        // buffer, so the reads cannot run past it.
                        MemoryStream data = new MemoryStream(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset, channel.ReceiveMessageLength);
                        BinaryReader dataReader = new BinaryReader(data);
                        // The body layout is an Int32 byte count, that many file bytes, then the
                        // file name as a BinaryWriter length-prefixed string.
                        int documentBytesLength = dataReader.ReadInt32();
                        byte[] documentbyte = dataReader.ReadBytes(documentBytesLength);
                        string documentName = dataReader.ReadString();
                        // A null path means the name would resolve outside the receive folder; the
                        // file is then dropped, no event is raised, and the reset after the switch
                        // still runs.
                        string documentPath = GetReceiveFilePath(documentName);
                        if (documentPath == null)
                        {
                            dataReader.Close();
                            break;
                        }
                        // OpenOrCreate followed by SetLength(0) replaces any existing file of the
                        // same name with the new content.
                        FileStream fs = File.Open(documentPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        fs.SetLength(0);
                        BinaryWriter fsw = new BinaryWriter(fs);
                        fsw.Write(documentbyte);
                        dataReader.Close();
                        fsw.Close();
                        // The event gets the whole body, including the length and name fields, not
                        // just the file bytes.
                        if (MessageReceived != null)
                        {
                            channel.messageType = TcpMessageType.File;
                            MessageReceived(channel, channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset, channel.ReceiveMessageLength);
                        }
                    }
                    break;
                case TcpMessageType.Unspecified:
                    {
                        // For Unspecified messages the first body byte is a SystemMessageType, and
                        // its fields start at offset + 1.
                        SystemMessageType type = (SystemMessageType)channel.ReceivedMessageBuffer[channel.ReceiveMessageOffset];
                        switch (type)
                        {
                            case SystemMessageType.ServerApplyAccountResult:
                            case SystemMessageType.ServerRegisterResult:
                                {
                                    // The payload after the type byte is copied into a new array,
                                    // so it outlives the channel buffer; a 9-byte body gives 8
                                    // bytes.
                                    waitObject = new byte[channel.ReceiveMessageLength - 1];
                                    Array.Copy(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1, waitObject, 0, waitObject.Length);
                                    // The array is published before Set, so a thread woken by the
                                    // event sees the new data.
                                    waitManResetEvent.Set();
                                    break;
                                }
                            case SystemMessageType.ClientApplyAccount:
                                {

                                    // Any value above 0 allows registration; 0 or less gets the -1
                                    // reply in the else branch.
                                    if (ClientApplyAccountControl > 0)
                                    {
                                        // Four strings follow the type byte, in this order: server
                                        // name, user name, password and remark.
                                        BitReader reader = new BitReader(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1);
                                        string serverName = reader.ReadString();
                                        string n = reader.ReadString();
                                        string pw = reader.ReadString();
                                        string remark = reader.ReadString();

                                        // Accounts are created only if the request names this
                                        // server; the comparison is exact and case-sensitive.
                                        if (serverName.Equals(ServerName))
                                        {
                                            P2PClient p2PClientData = new P2PClient();

                                            // GetNewClientID is one more than the largest key, so
                                            // Clients.Add below cannot hit an existing key.
                                            p2PClientData.ID = GetNewClientID;
                                            p2PClientData.Name = n;
                                            p2PClientData.Password = pw;
                                            p2PClientData.Remark = remark;
                                            p2PClientData.IsOnline = false;
                                            p2PClientData.Ktrq = DateTime.Now.Ticks;
                                            p2PClientData.LoginInTicks = DateTime.Now.Ticks;
                                            // The client's WAN address and port are taken from the
                                            // live socket, not from the request.
                                            p2PClientData.WANIP = (channel.AcceptSocket.RemoteEndPoint as System.Net.IPEndPoint).Address.ToString();
                                            p2PClientData.WANPort = (channel.AcceptSocket.RemoteEndPoint as System.Net.IPEndPoint).Port;
                                            p2PClientData.ManageState = 0;
                                            p2PClientData.Authority = 0;

                                            // The new account is stored in memory with IsOnline
                                            // false; the applicant still has to log in.
                                            Clients.Add(p2PClientData.ID, p2PClientData);
                                            // 注册成功，返回通知给客户端.
                                            if (ClientAccountAdd != null)
                                            {
                                                ClientAccountAdd(p2PClientData);
                                            }

                                            // Success reply layout: type byte, Int32 1, Int32
                                            // ServerID, Int32 new ID, then the request body after
                                            // its type byte, copied back unchanged.
                                            MemoryStream messageData = new MemoryStream();
                                            BinaryWriter writer = new BinaryWriter(messageData);
                                            writer.Write((byte)SystemMessageType.ClientApplyAccountResult);
                                            writer.Write(1);
                                            writer.Write(ServerID);
                                            writer.Write(p2PClientData.ID);
                                            // The echoed part is ReceiveMessageLength - 1 bytes
                                            // long, because the request's own type byte is left
                                            // out.
                                            writer.Write(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1, channel.ReceiveMessageLength - 1);

                                            this.PostMessage(channel, TcpMessageType.Unspecified, messageData.ToArray());
                                        }
                                        else
                                        {
                                            // A wrong server name gets the same layout with -1 in
                                            // all three Int32 fields.
                                            MemoryStream messageData = new MemoryStream();
                                            BinaryWriter writer = new BinaryWriter(messageData);
                                            writer.Write((byte)SystemMessageType.ClientApplyAccountResult);
                                            writer.Write(-1);
                                            writer.Write(-1);
                                            writer.Write(-1);
                                            writer.Write(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1, channel.ReceiveMessageLength - 1);
                                            this.PostMessage(channel, TcpMessageType.Unspecified, messageData.ToArray());
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        MemoryStream messageData = new MemoryStream();
                                        BinaryWriter writer = new BinaryWriter(messageData);
                                        writer.Write((byte)SystemMessageType.ClientApplyAccountResult);
                                        writer.Write(-1);
                                        writer.Write(-1);
                                        writer.Write(-1);
                                        writer.Write(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1, channel.ReceiveMessageLength - 1);
                                        this.PostMessage(channel, TcpMessageType.Unspecified, messageData.ToArray());
                                    }
                                    break;
                                }
                            case SystemMessageType.ClientLogin:
                                {
                                    // Reply codes: 1 success, -1 wrong password, -2 already
                                    // online, -3 unknown name, -6 refused by the Expired check.
                                    int 登录状态 = 0;

                                    BitReader reader = new BitReader(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1);
                                    // The first string is read only to move past it; unlike
                                    // account registration, it is not compared with ServerName.
                                    reader.ReadString();
                                    string name = reader.ReadString();
                                    string password = reader.ReadString();

                                    // GetClientID returns -1 for an unknown name, and that -1 is
                                    // sent back in the reply's ID field.
                                    int id = GetClientID(name);

                                    // AccountSum is divided by the integer produced from the
                                    // expression string, and the int cast drops any fraction.
                                    int size = (int)(AccountSum / Convert.ToInt32(Expressions.Calculate("10*50-25*8")));
                                    // b is true when size is no more than the working channel
                                    // count minus one. For example, size 3 with 4 working channels
                                    // gives 3 > 3 false, so b is true.
                                    bool b = size > channels.WorkingChannels.Count - 1 ? false : true;
                                    // This check runs before the name lookup, so while it applies
                                    // every login gets -6, valid or not.
                                    if (Expired &&  b != false)
                                    {
                                        登录状态 = -6;
                                    }
                                    else if (id < 0)
                                    {
                                        登录状态 = -3;
                                    }
                                    else
                                    {
                                        // The indexer cannot miss here, because GetClientID just
                                        // found this key.
                                        P2PClient client = clients[id];
                                        // Passwords are compared exactly, as stored in the client
                                        // record.
                                        if (client.Password.Equals(password))
                                        {
                                            // A second login while the account is online gets -2;
                                            // the first session stays bound.
                                            if (client.IsOnline)
                                            {
                                                登录状态 = -2;
                                            }
                                            else
                                            {
                                                // Binding the user to the channel both ways is what
                                                // the ShutDown check and CloseClientSocket rely on.
                                                channel.UserID = id;
                                                client.Channel = channel;
                                                登录状态 = 1;

                                                // The WAN address and port are refreshed on each
                                                // successful login, to the socket in use now.
                                                clients[id].WANIP = (channel.AcceptSocket.RemoteEndPoint as System.Net.IPEndPoint).Address.ToString();
                                                clients[id].WANPort = (channel.AcceptSocket.RemoteEndPoint as System.Net.IPEndPoint).Port;
                                                clients[id].LoginInTicks = DateTime.Now.Ticks;
                                                clients[id].IsOnline = true;
                                            }
                                        }
                                        else
                                        {
                                            登录状态 = -1;
                                        }
                                    }

                                    MemoryStream messageData = new MemoryStream();
                                    BinaryWriter writer = new BinaryWriter(messageData);
                                    writer.Write((byte)SystemMessageType.ClientLoginResult);
                                    writer.Write(登录状态);
                                    writer.Write(ServerID);
                                    writer.Write(id);

                                    // Permission data is loaded only on success; every other reply
                                    // carries a length of 0.
                                    byte[] qx = null;
                                    if (登录状态 == 1)
                                    {
                                        // The query is parameterized by the account ID, and
                                        // ExecuteScalar returns the first column of the first row.
                                        using (SQLiteCommand cmd = new SQLiteCommand("select qx from grzhb where zh=@zh", Ins.conn))
                                        {
                                            cmd.Parameters.AddWithValue("@zh", id);
                                            qx = cmd.ExecuteScalar() as byte[];
                                        }
                                    }
                                    // BinaryWriter.Write(byte[]) writes no length, so the length
                                    // is written first; a 16-byte blob is sent as Int32 16
                                    // followed by 16 bytes.
                                    int len = qx == null ? 0 : qx.Length;
                                    writer.Write(len);
                                    if (len > 0) writer.Write(qx);

                                    // ToArray copies the stream contents, so closing the writer
                                    // afterwards does not touch the message being sent.
                                    this.PostMessage(channel, TcpMessageType.Unspecified, messageData.ToArray());
                                    writer.Close();
                                    // The event is raised for failed logins too; handlers can tell
                                    // the case apart only by the ID, which is -1 for unknown
                                    // names.
                                    if (UserLogin != null)

                                    {

                                        UserLogin(channel, id);

                                    }
                                    break;
                                }
                            case SystemMessageType.ClientChangePassword:
                                {
                                    BitReader reader = new BitReader(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1);

                                    // The account is chosen by the ID in the message, not by the
                                    // user bound to the channel.
                                    int id = reader.ReadInt32();
                                    string password = reader.ReadString();
                                    string passwordNew = reader.ReadString();

                                    P2PClient client;
                                    // An unknown ID leaves client null, which makes state 0.
                                    clients.TryGetValue(id, out client);
                                    int state = 0;
                                    // The new password is set only if the old one matches exactly.
                                    if (client != null && client.Password.Equals(password))
                                    {
                                        client.Password = passwordNew;
                                        state = 1;
                                    }

                                    // Reply layout: type byte and Int32 state, 1 for changed and 0
                                    // otherwise.
                                    MemoryStream messageData = new MemoryStream();
                                    BinaryWriter writer = new BinaryWriter(messageData);
                                    writer.Write((byte)SystemMessageType.ClientChangePasswordResult);
                                    writer.Write(state);
                                    PostMessage(channel, TcpMessageType.Unspecified, messageData.ToArray());

                                    break;
                                }
                            case SystemMessageType.RegSumResult:
                                {
                                    // The double is the 8 bytes right after the type byte.
                                    if (RegSumResult != null) RegSumResult(BitConverter.ToDouble(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1));
                                    break;
                                }
                            case SystemMessageType.RegCardResult:
                                {
                                    // The text is a length-prefixed string in the body after the
                                    // type byte.
                                    System.IO.MemoryStream ms = new System.IO.MemoryStream(channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset + 1, channel.ReceiveMessageLength - 1);
                                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(ms))
                                    {
                                        string text = reader.ReadString();
                                        // Invoke runs the assignment on the thread that owns rb
                                        // and waits for it, because controls must be changed on
                                        // their own UI thread.
                                        rb.Invoke(new MethodInvoker(delegate { rb.Text = text; }));
                                    }
                                    break;
                                }

                        }
                    }
                    break;

                // Any type not handled above is passed to MessageReceived, with the type byte
                // stored on the channel.
                default:
                    if (MessageReceived != null)
                    {
                        channel.messageType = (TcpMessageType)receiveMessageLengthBlock.ReceiveBufferBlock[channel.msgLengthOffset + messageTagSize];
                        MessageReceived(channel, channel.ReceivedMessageBuffer, channel.ReceiveMessageOffset, channel.ReceiveMessageLength);
                    }
                    break;
            }

            // Each message ends with a reset, so ProcessReceive's next header starts empty.
            channel.ReceiveReset();


            // The counter goes 1 to 11; at 11 it returns to 0 and a generation 2 collection is
            // requested, once every 11 messages.
            collect++;
            if (collect > 10)
            {
                collect = 0;
                GC.Collect(2, GCCollectionMode.Optimized);
            }
        }


        /// <summary>
        /// 获取接收文件的完整路径，路径不在接收目录内时返回null.
        /// </summary>
        /// <param name="documentName">文件名.</param>
        /// <returns>完整路径.</returns>
        private string GetReceiveFilePath(string documentName)
        {
            // The base folder always ends with a separator, so a sibling folder such as recv2
            // cannot pass the prefix test meant for recv.
            string basePath = string.IsNullOrEmpty(ReceivePath)
                ? Path.GetFullPath("." + Path.DirectorySeparatorChar)
                : Path.GetFullPath(ReceivePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar);
            // GetFullPath resolves any ".." parts, and Path.Combine returns documentName alone
            // when it is rooted, so names that escape show up as paths outside the base.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, documentName));
            // The comparison ignores case; any path that is not under the base folder gives null.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// 返回本系统中最大的ID值.
        /// </summary>
        public int GetNewClientID
        {
            get
            {
                // Starting from 0 means an empty dictionary gives 1 and negative keys are ignored;
                // keys 3 and 7 give 8.
                int maxID = 0;
                foreach (int id in clients.Keys)
                {
                    if (id > maxID)
                        maxID = id;
                }
                return maxID + 1;
            }
        }

        /// <summary>
        /// 获取名称对应的客户ID.
        /// </summary>
        /// <param name="name">客户名.</param>
        /// <returns>客户ID.</returns>
        public int GetClientID(string name)
        {
            // The search is linear, case-sensitive, and returns the first matching name in the
            // dictionary's enumeration order.
            foreach (int id in clients.Keys)
            {
                if (clients[id].Name.Equals(name))
                {
                    return id;
                }
            }
            return -1;
        }

        /// <summary>
        /// 申请服务器账号.
        /// </summary>
        /// <param name="id">返回ID.</param>
        /// <param name="name">返回name.</param>
        /// <param name="password">返回密码.</param>
        /// <returns>申请成功返回true.</returns>
        public bool ApplyServerAccount(out int id, out string name, out string password)
        {
            // HttpCloudServer parameters are cleared first, so fields from an earlier request are
            // not sent again.
            HttpCloudServer.Clear();
            HttpCloudServer.Add("SystemMessageType", SystemMessageType.ServerApplyAccount.ToString());
            // A null response means failure; otherwise element 1 is read as the ID and element 2
            // as the name.
            string[] response = HttpCloudServer.Post();
            if (response != null)
            {
                // int.Parse throws if element 1 is not a number.
                id = int.Parse(response[1]);
                name = response[2];
                // The password output is left empty on success as well.
                password = String.Empty;
                return true;
            }

            id = 0;
            name = String.Empty;
            password = String.Empty;
            return false;
        }

        /// <summary>
        /// 向服务注册账账.
        /// </summary>
        /// <param name="id">账号Id.</param>
        /// <param name="password">账户密码.</param>
        /// <returns></returns>
        public bool RegisterAccount(int id, string password)
        {
            // Sends the account ID, password and this server's LAN address and port; localIP is
            // set in Initialize, so call this afterwards.
            HttpCloudServer.Clear();
            HttpCloudServer.Add("SystemMessageType", SystemMessageType.ServerRegister.ToString());
            HttpCloudServer.Add("id", id.ToString());
            HttpCloudServer.Add("password", password);
            HttpCloudServer.Add("lanIP", localIP);
            HttpCloudServer.Add("lanPort", ListenPort.ToString());
            string[] response = HttpCloudServer.Post();
            if (response == null)
            {
                return false;
            }
            // Only the string "0" in element 1 counts as success.
            if (response[1] == "0")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tcp服务端发数据.
        /// </summary>
        /// <param name="channel">Channel.</param>
        /// <param name="messageType">messageType.</param>
        /// <param name="message">message.</param>
        public void PostMessage(Channel channel, TcpMessageType messageType, byte[] message)
        {
            // Queuing and buffering are left to the channel, which owns the send buffer slice.
            channel.PostMessage(messageType, message);
        }

        /// <summary>
        /// 尝试关闭Socket连接.
        /// </summary>
        /// <param name="channel">要关闭的Socket.</param>
        public void TryCloseSocket(Channel channel)
        {
            // Shutdown is attempted before Close so both directions are shut; any exception, such
            // as an already disconnected socket, is ignored.
            try
            {
                // 释放Socket.
                channel.AcceptSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
                // 如果关闭失败，直接退出.
            }
        }



        /// <summary>
        /// 关闭与客户端连接的Socket.
        /// </summary>
        /// <param name="channel">Channel.</param>
        public void CloseClientSocket(Channel channel)
        {
            // AcceptSocket is set to null below, so a second close of the same channel returns
            // here and does nothing.
            if (channel.AcceptSocket == null)
            {
                return;
            }

            // Shutdown then Close is the order for ending a connected socket.
            TryCloseSocket(channel);
            // Setting AcceptSocket to null is what makes late receive and send completions on this
            // channel stop at once.
            channel.AcceptSocket.Close();
            channel.AcceptSocket = null;

            // Both directions are reset and queued sends are cleared before the channel goes back
            // to the pool, so the next connection starts clean.
            channel.ReceiveReset();
            channel.SendReset();

            channel.sendMessageQueue.Clear();

            // The user is marked offline only if their record still points at this channel, so a
            // session bound to another channel is left as it is.
            if (clients.ContainsKey(channel.UserID) && clients[channel.UserID].Channel == channel)
            {
                P2PClient p2PClient = clients[channel.UserID];
                p2PClient.IsOnline = false;
                p2PClient.LoginOutTicks = DateTime.Now.Ticks;
            }
            // 重置完成后再放回会话池.
            channels.Push(channel);
            // ClientDisconnected is raised after the channel is back in the pool, so a new
            // connection could already have taken it.
            if (ClientDisconnected != null)
                ClientDisconnected(channel);

            // A full garbage collection runs on every disconnect.
            GC.Collect();
        }

        public void Stop()
        {
            // 关闭监听Socket和所有连接.
            listenSocket.Close();
            // The loop works on a copied list, so CloseClientSocket can change WorkingChannels
            // while it runs.
            foreach (Channel channel in new List<Channel>(channels.WorkingChannels.Values))
            {
                CloseClientSocket(channel);
            }
            // After this, channels is null, and most methods that use the pool will fail until
            // Initialize runs again.
            this.channels = null;
        }

        #endregion 部分工作
        #region 属性

        /// <summary>
        /// 客户注册账户控制. 0 = 禁止注册 1 = 允许客户端申请账户
        /// </summary>
        public int ClientApplyAccountControl { get; set; }

        /// <summary>
        /// 接收文件的保存路径.
        /// </summary>
        public string ReceivePath { get; set; }

        /// <summary>
        /// Socket缓冲区大小.
        /// </summary>
        /// 
        public static int SocketBufferSize { get { return socketBufferSize; } set { socketBufferSize = value; } }

        /// <summary>
        /// 获取本地IP.
        /// </summary>
        public string LocalIP
        {
            get
            {
                return localIP;
            }
        }

        /// <summary>
        /// 设置或获取监听端口.
        /// </summary>
        public int ListenPort { get; set; }

        /// <summary>
        /// 服务端 Channels.
        /// </summary>
        internal Channels Channels
        {
            get
            {
                return channels;
            }
            set
            {
                channels = value;
            }
        }

        /// <summary>
        /// 设置并获取本端的ID.
        /// </summary>
        public int ServerID { get; set; }

        /// <summary>
        /// 最大连接数.
        /// </summary>
        public int MaxClientCount
        {
            get
            {
                return maxClientCount;
            }
        }

        /// <summary>
        /// 获取或设置服务端名称.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// 当有新的在线用户时用户列表信息.
        /// </summary>
        public Dictionary<int, P2PClient> Clients { get { return clients; } set { clients = value; } }

        #endregion 属性
        #region 常量

        // 存储客户端集合.
        private Dictionary<int, P2PClient> clients = new Dictionary<int, P2PClient>();

        /// <summary>
        /// Header size per message: the fifth byte (index 4) holds the type, and the four before it
        /// are read by BeginReceive.
        /// </summary>
        protected internal const int messageHeadSize = 5;

        /// <summary>
        /// Offset of the type byte within the 5-byte header.
        /// </summary>
        protected internal const int messageTagSize = 4;

        /// <summary>
        /// Body pool block sizes: 65536, 262144 and 1048576 bytes.
        /// </summary>
        protected internal static int messageSize1 = 512 * 128;
        protected internal static int messageSize2 = 512 * 512;
        protected internal static int messageSize3 = 512 * 2048;

        // 消息的最大长度(64MB)，超过时断开连接.
        protected internal static int maxMessageSize = 512 * 131072;

        /// <summary>
        /// Divisors used in Initialize: the pools hold maxClientCount/8, /32 and /512 blocks.
        /// </summary>
        private int messageCount1 = 8;
        private int messageCount2 = 32;
        private int messageCount3 = 512;

        private List<int> dieChannelID = new List<int>();

        /// <summary>
        /// The static default of 8192 bytes per send or receive slice must be changed before
        /// Initialize, which sizes the pools from it.
        /// </summary>
        private static int socketBufferSize = 8192;


        #endregion
    }
}
