/*
 * Runs the system shutdown command without a window and waits for it to exit. ShutDown schedules a
 * shutdown 30 seconds ahead, and CancelShutDown aborts a pending one, which works only within that
 * delay.
 */
using System.Diagnostics;

namespace ExcelPlus
{
    /// <summary>
    /// 调用系统的 shutdown 命令关机或取消关机.
    /// </summary>
    internal static class ShutDownComputer
    {
        /// <summary>
        /// 30秒后关机.
        /// </summary>
        public static void ShutDown()
        {
            Run("-s -t 30");
        }

        /// <summary>
        /// 取消关机.
        /// </summary>
        public static void CancelShutDown()
        {
            Run("-a");
        }

        private static void Run(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("shutdown", arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                // Blocks the calling thread until the command has finished, and the exit code is
                // not read.
                process.WaitForExit();
            }
        }
    }
}
