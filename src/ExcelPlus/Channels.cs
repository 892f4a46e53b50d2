/*
 * Pools reusable Channel objects for a TCP server. Pop takes a free channel, attaches the accepted
 * socket and registers it by ID in WorkingChannels, and Push reverses this. Both lock on
 * FreeChannels. FreeChannels and WorkingChannels have to be assigned before either method runs.
 * The static msgLengthBuffer is where Channel.ReadMessageLength reads incoming lengths.
 */
using System.Net.Sockets;
using System.Collections.Generic;

namespace ExcelPlus
{
	internal class Channels
	{
		public BlockManager ReceiveBufferManager = null;
		public BlockManager SendBufferManager = null;

        public static BlockManager msgLengthBuffer = null;
        /// <summary>
        /// Gives instance access to the static buffer, so setting it through any Channels instance
        /// changes it for every channel.
        /// </summary>
        internal BlockManager MsgLengthBuffer
        {
            get { return Channels.msgLengthBuffer; }
            set { Channels.msgLengthBuffer = value; }
        }

        internal Stack<Channel> FreeChannels
        {
            get;
            set;
        }

        /// <summary>
        /// 正在使用的通道
        /// </summary>
        internal Dictionary<int, Channel> WorkingChannels
        {
            get;
            set;
        }

		private TcpServer tcpServer = null;

		public Channels(TcpServer tcpServer)
		{
			this.tcpServer = tcpServer;
		}

        /// <summary>
        /// 弹出可用的通道
        /// </summary>
        /// <returns></returns>
        public Channel Pop(Socket acceptSocket)
        {
            // Returns null when no channel is free, so the caller has to handle running out.
            if (this.FreeChannels.Count > 0)
            {
                lock (this.FreeChannels)
                {
                    Channel channel = this.FreeChannels.Pop();
                    channel.AcceptSocket = acceptSocket;
                    // Dictionary.Add throws on a duplicate key, so channel IDs must be distinct
                    // among the working channels.
                    WorkingChannels.Add(channel.ID, channel);
                    return channel;
                }
            }
            else
            {
                return null;
            }
        }

		/// <summary>
		/// 压入一个已经使用过的通道
		/// </summary>
		/// <param name="channel"></param>
		public void Push(Channel channel)
		{
			lock (this.FreeChannels)
			{
                // Removal and the push happen under the same lock Pop uses, so a channel leaves
                // the working set and becomes poppable in one step.
                WorkingChannels.Remove(channel.ID);
				this.FreeChannels.Push(channel);
			}
		}
	}
}
