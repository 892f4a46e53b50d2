/*
 * Holds per-file version numbers decoded by Ins.GetInt32Array from the stored settings bytes, and
 * each call to TranslateToSettingsFiles replaces the whole array.
 */
namespace ExcelPlus
{
    /// <summary>
    /// 文件版本.
    /// </summary>
    internal static class Version
    {
        // 各文件的版本号.
        private static int[] files;

        /// <summary>
        /// 读入配置中保存的文件版本（wjbb）.
        /// </summary>
        public static void TranslateToSettingsFiles(byte[] buffer)
        {
            files = Ins.GetInt32Array(buffer);
        }
    }
}
