/*
 * Keeps the per-connection state of a TCP server: two SocketAsyncEventArgs sharing one socket and
 * token, a send queue, and the counters for framing outgoing and incoming messages. PostMessage
 * either starts QuickSend at once or queues the message. Each frame is a length tag, a type byte
 * and the payload, staged in this channel's slice of the shared send buffer. ProcessSend sends the
 * frame in pieces and then calls Send for the next queued message. On the receive side,
 * BeginReceive reads the length and picks a pooled block or a private array, and ReceiveReset
 * hands that block back.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ExcelPlus
{
    public class Channel
    {
        public string ReceiveFolder { get; set; }

        private void SetFileName()
        {
            this.newFileName = DateTime.Now.ToString("yyyyMMdd hh点mm分ss秒") + oldFileName;
        }

        #region 发送缓冲区参数

        /// <summary>
        /// 发送缓冲区中的数据偏移量
        /// </summary>
        protected internal int sendBufferOffset = 0;

        /// <summary>
        /// 是否忙碌
        /// </summary>
        protected internal bool isSendBusy = false;

        /// <summary>
        /// 正在发送的消息
        /// </summary>
        private TcpMessage SendMessage = null;
        /// <summary>
        /// 发送的消息长度
        /// </summary>
        protected internal int sendMessageLength = 0;
        /// <summary>
        /// 已发送的消息长度
        /// </summary>
        protected internal int sentMessageCount = 0;

        /// <summary>
        /// 剩余消息的长度
        /// </summary>
        protected internal int RestSendMessageSize
        {
            get
            {
                // This counts the header as well while sentMessageCount is negative. Right after a
                // reset it equals the payload length plus TcpServer.messageHeadSize, and it
                // reaches 0 once the whole frame has gone out.
                return this.sendMessageLength - this.sentMessageCount;
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        protected internal void SendReset()
        {
            // Starting the count at minus the header size makes it reach 0 exactly when the header
            // has been sent. From then on it is the index of the next payload byte to copy from
            // the message.
            this.sentMessageCount = -TcpServer.messageHeadSize;
            this.sendMessageLength = 0;
        }

        #endregion

        #region 接收缓冲区参数

        /// <summary>
        /// 消息的类型
        /// </summary>
        protected internal TcpMessageType messageType = TcpMessageType.Unknown;

        public TcpMessageType MessageType
        {
            get { return messageType; }
        }

        /// <summary>
        /// 接收缓冲区中的数据偏移量
        /// </summary>
        protected internal int receiveBufferOffset = 0;
        /// <summary>
        /// Pool the current receive buffer came from, or null when BeginReceive fell back to a
        /// private array; ReceiveReset frees a block only when this is set.
        /// </summary>
        protected internal BlockManager receiveMessageBlock = null;

        /// <summary>
        /// Start of this message inside the pooled BufferBlock; it is 0 for a private array.
        /// </summary>
        private int receiveMessageOffset = 0;

        protected internal int ReceiveMessageOffset
        {
            get { return receiveMessageOffset; }
            set { receiveMessageOffset = value; }
        }


        /// <summary>
        /// This channel's position in the shared Channels.msgLengthBuffer, where ReadMessageLength
        /// reads the four-byte length.
        /// </summary>
        protected internal int msgLengthOffset = 0;

        /// <summary>
        /// ReceiveReset sets this back to 0 together with the other receive counters.
        /// </summary>
        private int msgLengthCount;

        public int MsgLengthCount
        {
            get { return msgLengthCount; }
            set { msgLengthCount = value; }
        }

        private byte[] receivedMessageBuffer;

        public byte[] ReceivedMessageBuffer
        {
            get { return receivedMessageBuffer; }
            set { receivedMessageBuffer = value; }
        }

        private int receiveMessageLength;
        public int ReceiveMessageLength
        {
            get { return receiveMessageLength; }
            set { receiveMessageLength = value; }
        }

        private int receivedMessageCount;

        public int ReceivedMessageCount
        {
            get { return receivedMessageCount; }
            set { receivedMessageCount = value; }
        }

        public int RestReceiveMessageSize
        {
            get
            {
                // Bytes of the current incoming message still to arrive; ReceiveReset zeroes both
                // terms.
                return this.receiveMessageLength - this.receivedMessageCount;
            }
        }

        private int ReadMessageLength()
        {
            // Decodes with BitConverter, the same byte order the send path writes with
            // BitConverter.GetBytes. A negative value or one above TcpServer.maxMessageSize throws
            // InvalidDataException before any buffer is sized from it.
            int length = BitConverter.ToInt32(Channels.msgLengthBuffer.ReceiveBufferBlock, msgLengthOffset);
            if (length < 0 || length > TcpServer.maxMessageSize)
            {
                throw new InvalidDataException("Invalid message length.");
            }
            return length;
        }

        internal void BeginReceive2()
        {
            ReceiveMessageLength = ReadMessageLength();
            // Always allocates a fresh array of the exact length, with no pool and without
            // touching receiveMessageOffset.
            receivedMessageBuffer = new byte[ReceiveMessageLength];
        }

        internal void BeginReceive()
        {
            ReceiveMessageLength = ReadMessageLength();
            // Tiered choice: a length up to messageSize1 tries pool 1, then pools 2 and 3, and
            // allocates its own array only when all three are exhausted. A length above
            // messageSize1 but within messageSize2 skips pool 1. When a pool succeeds,
            // receivedMessageBuffer is that pool's whole BufferBlock, so readers must add
            // receiveMessageOffset.
            if (ReceiveMessageLength <= TcpServer.messageSize1)
            {
                if (TcpServer.receiveMessageBlock1.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock1.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock1;
                }
                else if (TcpServer.receiveMessageBlock2.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock2.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock2;
                }
                else if (TcpServer.receiveMessageBlock3.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock3.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock3;
                }
                else
                {
                    // Private array: offset 0 and a null block, so ReceiveReset has nothing to
                    // free.
                    receivedMessageBuffer = new byte[ReceiveMessageLength];
                    receiveMessageOffset = 0;
                    receiveMessageBlock = null;
                }
            }
            else if (ReceiveMessageLength <= TcpServer.messageSize2)
            {
                if (TcpServer.receiveMessageBlock2.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock2.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock2;
                }
                else if (TcpServer.receiveMessageBlock3.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock3.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock3;
                }
                else
                {
                    receivedMessageBuffer = new byte[ReceiveMessageLength];
                    receiveMessageOffset = 0;
                    receiveMessageBlock = null;
                }
            }
            else if (ReceiveMessageLength <= TcpServer.messageSize3)
            {
                if (TcpServer.receiveMessageBlock3.GetBlock(ref receiveMessageOffset) == true)
                {
                    receivedMessageBuffer = TcpServer.receiveMessageBlock3.BufferBlock;
                    receiveMessageBlock = TcpServer.receiveMessageBlock3;
                }
                else
                {
                    receivedMessageBuffer = new byte[ReceiveMessageLength];
                    receiveMessageOffset = 0;
                    receiveMessageBlock = null;
                }
            }
            else
            {
                // Above messageSize3 no pool is tried at all.
                receivedMessageBuffer = new byte[ReceiveMessageLength];
                receiveMessageOffset = 0;
                receiveMessageBlock = null;
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void ReceiveReset()
        {
            this.msgLengthCount = 0;
            this.receivedMessageCount = 0;
            this.receiveMessageLength = 0;

            // Pooled blocks go back through FreeBlock. Clearing the reference keeps a second reset
            // from freeing the same offset again; private arrays are simply dropped.
            if (receiveMessageBlock != null)
            {
                receiveMessageBlock.FreeBlock(receiveMessageOffset);
                receiveMessageBlock = null;
            }
        }

        #endregion

        #region 参数

        /// <summary>
        /// ID
        /// </summary>
        public int ID 
        {
            get;
            set;
        }

        /// <summary>
        /// 连接的最后活动时间，用于判断客户端是否已经断线
        /// </summary>
        public long LastActiveTicks
        {
            get;
            set;
        }

        /// <summary>
        /// 连接的起始时间
        /// </summary>
        public long Ticks 
        {
            get;
            set;
        }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID
        {
            get;
            set;
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public ClientDevice UserDevice
        {
            get;
            set;
        }

        /// <summary>
        /// 接收通道
        /// </summary>
        public SocketAsyncEventArgs ReceiveChannel
        {
            get
            {
                return receiveChannel;
            }
            set
            {
                receiveChannel = value;
            }
        }
        /// <summary>
        /// 发送通道
        /// </summary>
        public SocketAsyncEventArgs SendChannel
        {
            get
            {
                return sendChannel;
            }
            set
            {
                sendChannel = value;
            }
        }

        public Socket AcceptSocket
        {
            get
            {
                return sendChannel.AcceptSocket;
            }
            set
            {
                // Each new socket stamps Ticks as the connection's start time. Both event args get
                // the same socket, so send and receive work on one connection, and the getter
                // reads it back from the send side.
                this.Ticks = DateTime.Now.Ticks;
                sendChannel.AcceptSocket = value;
                receiveChannel.AcceptSocket = value;
            }
        }

        public object UserToken
        {
            get
            {
                return sendChannel.UserToken;
            }
            set
            {
                // Both args carry the same token, so a completion handler reaches the same object
                // whichever operation completed.
                sendChannel.UserToken = value;
                receiveChannel.UserToken = value;
            }
        }

        #endregion

        private string oldFileName;
        private string newFileName;

        /// <summary>
        /// Holds messages posted while another is in flight. It is also the lock that guards
        /// isSendBusy and the handoff of SendMessage.
        /// </summary>
        protected internal Queue<TcpMessage> sendMessageQueue = new Queue<TcpMessage>();

        private SocketAsyncEventArgs receiveChannel;
        private SocketAsyncEventArgs sendChannel;

        public Channel(TcpServer tcpServer)
        {
            // Separate args for send and receive let one operation of each kind be outstanding at
            // the same time.
            receiveChannel = new SocketAsyncEventArgs();
            sendChannel = new SocketAsyncEventArgs();
            // This must come after both args exist, since the setter writes to each. Setting it to
            // this lets completion handlers get the Channel back from args.UserToken.
            UserToken = this;
        }

        /// <summary>
        /// 通过消息 设计身份 用户ID
        /// </summary>
        public void SetClient(byte[] client, int offset)
        {
            // Reads four bytes of user ID at offset in BitConverter order, then one device byte at
            // offset + 4, so the array needs at least offset + 5 bytes.
            UserID = BitConverter.ToInt32(client, offset);
            UserDevice = (ClientDevice)client[4 + offset];
        }

        /// <summary>
        /// 通过消息 读取身份 用户ID
        /// </summary>
        public static byte[] GetClient(int clientId, ClientDevice clientDevice)
        {
            // Builds the five-byte layout that SetClient reads. For example, GetClient(7, d)
            // followed by SetClient(bytes, 0) gives UserID 7 and UserDevice d.
            byte[] client = new byte[5];
            Array.Copy(BitConverter.GetBytes(clientId), client, 4);
            client[4] = (byte)clientDevice;
            return client;
        }

        protected internal void ProcessSend(SocketAsyncEventArgs args)
        {
            // A failed or zero-byte completion leaves the counters and isSendBusy as they are and
            // sends nothing more from here.
            if (args.BytesTransferred > 0 && args.SocketError == SocketError.Success)
            {
                // Counts the bytes actually transferred, so after a partial send the next piece
                // simply starts further along.
                this.sentMessageCount += args.BytesTransferred;
                if (this.RestSendMessageSize == 0)
                {
                    // The whole frame is sent. Busy is cleared before calling Send so that Send
                    // can dequeue the next message.
                    isSendBusy = false;
                    Send();
                }
                else
                {
                    // With a frame larger than SocketBufferSize S, the first send carried the
                    // header and S minus head size payload bytes. That leaves sentMessageCount at
                    // S minus head size, the index of the next unsent payload byte, and each later
                    // piece copies up to S bytes from there into this channel's slice at
                    // sendBufferOffset.
                    if (this.RestSendMessageSize > TcpServer.SocketBufferSize)
                    {
                        Array.Copy(this.SendMessage.Message, this.sentMessageCount, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, TcpServer.SocketBufferSize);
                        this.sendChannel.SetBuffer(this.sendBufferOffset, TcpServer.SocketBufferSize);
                    }
                    else
                    {
                        Array.Copy(this.SendMessage.Message, this.sentMessageCount, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, this.RestSendMessageSize);
                        this.sendChannel.SetBuffer(this.sendBufferOffset, this.RestSendMessageSize);
                    }

                    bool pending = this.sendChannel.AcceptSocket.SendAsync(this.sendChannel);

                    // When SendAsync finishes synchronously no Completed event is raised, so the
                    // result is processed here directly.
                    if (!pending)
                    {
                        this.ProcessSend(this.sendChannel);
                    }
                }
            }
        }

        private void QuickSend()
        {
            // Same framing as Send, but for a message that PostMessage already placed in
            // SendMessage while the channel was idle.
            this.sentMessageCount = -TcpServer.messageHeadSize;
            this.sendMessageLength = this.SendMessage.Message.Length;

            // A frame longer than SocketBufferSize sends only the first buffer's worth now, and
            // ProcessSend copies the rest.
            if (this.sendMessageLength + TcpServer.messageHeadSize > TcpServer.SocketBufferSize)
            {
                // Header: the payload length fills the first messageTagSize bytes and the type
                // byte follows right after. The payload starts at messageHeadSize.
                Array.Copy(BitConverter.GetBytes(this.sendMessageLength), 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, TcpServer.messageTagSize);
                TcpServer.sendBufferBlock.BufferBlock[this.sendBufferOffset + TcpServer.messageTagSize] = this.SendMessage.MessageType;
                Array.Copy(this.SendMessage.Message, 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset + TcpServer.messageHeadSize, TcpServer.SocketBufferSize - TcpServer.messageHeadSize);

                this.isSendBusy = true;
                this.sendChannel.SetBuffer(this.sendBufferOffset, TcpServer.SocketBufferSize);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(this.sendMessageLength), 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, TcpServer.messageTagSize);
                TcpServer.sendBufferBlock.BufferBlock[this.sendBufferOffset + TcpServer.messageTagSize] = this.SendMessage.MessageType;
                Array.Copy(this.SendMessage.Message, 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset + TcpServer.messageHeadSize, this.sendMessageLength);

                this.isSendBusy = true;
                // A small frame goes in one send. For example, a 100-byte payload goes as 100 +
                // messageHeadSize bytes, after which sentMessageCount reaches 100 and
                // RestSendMessageSize reaches 0.
                this.sendChannel.SetBuffer(this.sendBufferOffset, this.sendMessageLength + TcpServer.messageHeadSize);
            }

            bool pending = this.sendChannel.AcceptSocket.SendAsync(this.sendChannel);

            if (!pending)
            {
                this.ProcessSend(this.sendChannel);
            }
        }

        private void Send()
        {
            // isSendBusy is checked and set under the queue lock. This lets PostMessage and a
            // finishing send agree on who starts the next message, so only one frame at a time
            // uses this channel's send buffer slice.
            lock (this.sendMessageQueue)
            {
                if (this.isSendBusy || this.sendMessageQueue.Count == 0) return;
                this.SendMessage = this.sendMessageQueue.Dequeue();
                this.isSendBusy = true;
            }

            this.sentMessageCount = -TcpServer.messageHeadSize;
            this.sendMessageLength = this.SendMessage.Message.Length;

            if (this.sendMessageLength + TcpServer.messageHeadSize > TcpServer.SocketBufferSize)
            {
                Array.Copy(BitConverter.GetBytes(this.sendMessageLength), 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, TcpServer.messageTagSize);
                TcpServer.sendBufferBlock.BufferBlock[this.sendBufferOffset + TcpServer.messageTagSize] = this.SendMessage.MessageType;
                Array.Copy(this.SendMessage.Message, 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset + TcpServer.messageHeadSize, TcpServer.SocketBufferSize - TcpServer.messageHeadSize);

                this.isSendBusy = true;
                this.sendChannel.SetBuffer(this.sendBufferOffset, TcpServer.SocketBufferSize);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(this.sendMessageLength), 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset, TcpServer.messageTagSize);
                TcpServer.sendBufferBlock.BufferBlock[this.sendBufferOffset + TcpServer.messageTagSize] = this.SendMessage.MessageType;
                Array.Copy(this.SendMessage.Message, 0, TcpServer.sendBufferBlock.BufferBlock, this.sendBufferOffset + TcpServer.messageHeadSize, this.sendMessageLength);

                this.isSendBusy = true;
                this.sendChannel.SetBuffer(this.sendBufferOffset, this.sendMessageLength + TcpServer.messageHeadSize);
            }

            bool pending = this.sendChannel.AcceptSocket.SendAsync(this.sendChannel);

            if (!pending)
            {
                this.ProcessSend(this.sendChannel);
            }
        }

        /// <summary>
        /// 提交消息
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <param name="message">消息内容</param>
        public void PostMessage(TcpMessageType messageType, byte[] message)
        {
            lock (this.sendMessageQueue)
            {
                // When idle with an empty queue, the message is sent right away inside the lock,
                // so a concurrent caller sees isSendBusy set and queues instead. Otherwise it is
                // queued in FIFO order behind the messages already waiting.
                if (!this.isSendBusy && this.sendMessageQueue.Count == 0)
                {
                    this.SendMessage = new TcpMessage((byte)messageType, message);
                    QuickSend();
                }
                else
                {
                    this.sendMessageQueue.Enqueue(new TcpMessage((byte)messageType, message));
                }
            }
        }
    }
}
