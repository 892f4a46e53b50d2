namespace ExcelPlus
{
    /// <summary>
    /// TCP消息类，消息格式：消息长度+消息内容.
    /// </summary>
    public class TcpMessage
    {
        /// <summary>
        /// 缓冲区中，数据包真正数根的起始位置.
        /// </summary>
        private int startIndex;

        /// <summary>
        /// 数据包长度.
        /// </summary>
        private int count;

        /// <summary>
        /// 数据包的类型，品种：服务消息和普通消息.
        /// </summary>
        private byte messageType;

        /// <summary>
        /// 消息实体，二进制.
        /// </summary>
        private byte[] message;

        /// <summary>
        /// 对象实例化.
        /// </summary>
        /// <param name="messageType">TCP消息类型.</param>
        /// <param name="message">二进制消息数据.</param>
        public TcpMessage(byte messageType, byte[] message)
        {
            this.messageType = messageType;
            this.message = message;
        }

        /// <summary>
        /// 获取或设置消息数据起始位置.
        /// </summary>
        public int StartIndex { get { return startIndex; } set { startIndex = value; } }
        /// <summary>
        /// 获取或设置消息数据长度.
        /// </summary>
        public int Count { get { return count; } set { count = value; } }
        /// <summary>
        /// 获取或设置消息数据类型.
        /// </summary>
        public byte MessageType { get { return messageType; } set { messageType = value; } }
        /// <summary>
        /// 获取或设置消息数据.
        /// </summary>
        public byte[] Message { get { return message; } set { message = value; } }
    }
}
