/*
 * Byte-sized codes for the TCP protocol. TcpMessageType is the type byte in each message header,
 * TcpSpecified selects the command of a Specified message, and SystemMessageType selects the kind
 * of an Unspecified system message.
 */
namespace ExcelPlus
{
    /// <summary>
    /// TCP消息类型，即消息头中的类型字节.
    /// </summary>
    public enum TcpMessageType : byte
    {
        Unknown = 0,
        String = 1,
        File = 2,
        Specified = 3,
        Unspecified = 4,
        Instruction = 5
    }

    /// <summary>
    /// Specified 消息的指令.
    /// </summary>
    public enum TcpSpecified : byte
    {
        CopyFile = 1,
        ShutDown = 2
    }

    /// <summary>
    /// Unspecified 消息的系统消息类型.
    /// </summary>
    public enum SystemMessageType : byte
    {
        ServerApplyAccount = 1,
        /// <summary>
        /// Each value after the first counts up by one, so this is 2 and RegCardResult is 12.
        /// Inserting a member renumbers every later value on the wire.
        /// </summary>
        ServerApplyAccountResult,
        ServerRegister,
        ServerRegisterResult,
        ClientApplyAccount,
        ClientApplyAccountResult,
        ClientLogin,
        ClientLoginResult,
        ClientChangePassword,
        ClientChangePasswordResult,
        RegSumResult,
        RegCardResult
    }

    /// <summary>
    /// 客户端设备类型.
    /// </summary>
    public enum ClientDevice : byte
    {
    }
}
