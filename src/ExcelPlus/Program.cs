/*
 * Starts the server window on a listen port taken from the first command-line argument, else the
 * ListenPort setting, else 8888. A value that is not a number makes int.Parse throw before any
 * window opens.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace ExcelPlus
{
    static class Program
    {
        /// <summary>
        /// 程序入口：监听端口取自命令行第一个参数，否则取配置 ListenPort，默认8888.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ListenPort"] ?? "8888");
            Application.Run(new frmMain(port));
        }
    }
}
