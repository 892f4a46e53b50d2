namespace ExcelPlus
{
    /// <summary>
    /// 常量.
    /// </summary>
    internal static class Const
    {
        /// <summary>
        /// 消息框标题.
        /// </summary>
        public const string TEXT_TITLE = "服务端";
    }
}
