using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace ExcelPlus
{
    /// <summary>
    ///  存储了所有的全局变量，全局属性，全局函数
    /// </summary>
    class Ins
    {
        #region 设置客户端和服务端的主窗口

        private static frmMain fmain;
        public static frmMain FMain
        {
            get { return fmain; }
            set { fmain = value; }
        }

        #endregion

        #region 系统运行环境设置

        private static int trialDate;
        public static bool isExpired = false;
        private static bool isUserRun = false;					//用户是否启动运行系统
        protected internal static int intLastCheckDate = 0;		//最后一次检查注册码的日期，OADate形式
        private static int intCheckRegCodeTimes;			//用于控制系统多少次运行后检查注册码文件1次

        protected internal static int intUseDate = 0;        //当使用此规则的日期
        protected internal static int intAutoUpdateHash = 0;    //自动更新的条件hash值
        
        /// <summary>
        /// 是否联网
        /// </summary>
        protected internal static bool isNetConnect = false;
        /// <summary>
        /// 关闭
        /// </summary>
        protected internal static bool isMainFormClose = false;
        /// <summary>
        /// 正在进行自动更新
        /// </summary>
        protected internal static bool isUpdate = false;
        /// <summary>
        /// 联网检查的接口
        /// </summary>
        /// <param name="connectionDescription"></param>
        /// <param name="reservedValue"></param>
        /// <returns></returns>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        protected internal extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// 获取安装程序的日期
        /// </summary>
        protected internal static int InstallDate
        {
            get
            {
                try
                {
                    string fileName = Environment.SystemDirectory + "\\" + GetName("wqj8mgt");    //系统目录下的标记文件，以其创建日期为安装日期
                    if (File.Exists(fileName))
                    {
                        // The creation date of the marker file, truncated to a whole OLE
                        // Automation day number, is treated as the install date. A file that
                        // already exists keeps the earliest date across runs.
                        return (int)(new FileInfo(fileName).CreationTime.Date.ToOADate());
                    }
                    else
                    {
                        // The first call creates the marker, so later calls see its creation time
                        // instead of a fresh today.
                        FileStream fs = File.Create(fileName);
                        fs.Close();
                        return (int)(DateTime.Now.Date.ToOADate());   //今天的日期;
                    }
                }
                catch
                {
                    // Any failure, such as no write access to the system directory, reports
                    // today's day number. The install date can therefore move forward on every
                    // call when the marker cannot be created.
                    return (int)(DateTime.Now.Date.ToOADate());
                }
            }
        }
        /// <summary>
        /// 按键名取得内置的字符串
        /// </summary>
        /// <param name="strA"></param>
        /// <returns></returns>
        protected internal static string GetName(string strA)
        {
            // This returns null for any key not listed in the switch, so callers that concatenate
            // the result get no fallback text.
            return Crack1(strA);
        }
        /// <summary>
        /// Each link in this chain only spins an empty loop and passes the key on. The lookup
        /// itself happens in Crack12.
        /// </summary>
        static string Crack1(string strA)
        {
            int i = 0;
            for (int x = 0; x < 789; x++)
            {
                i++;
                i--;
            }
            return Crack2(strA);
        }
        static string Crack2(string strA)
        {
            int i = 0;
            for (int x = 0; x < 2678; x++)
            {
                i++;
                i--;
            }
            return Crack3(strA);
        }
        static string Crack3(string strA)
        {
            int i = 0;
            for (int x = 0; x < 852; x++)
            {
                i++;
                i--;
            }
            return Crack4(strA);
        }
        static string Crack4(string strA)
        {
            int i = 0;
            for (int x = 0; x < 538; x++)
            {
                i++;
                i--;
            }
            return Crack5(strA);
        }
        static string Crack5(string strA)
        {
            int i = 0;
            for (int x = 0; x < 821; x++)
            {
                i++;
                i--;
            }
            return Crack6(strA);
        }
        static string Crack6(string strA)
        {
            int i = 0;
            for (int x = 0; x < 906; x++)
            {
                i++;
                i--;
            }
            return Crack7(strA);
        }
        static string Crack7(string strA)
        {
            int i = 0;
            for (int x = 0; x < 1278; x++)
            {
                i++;
                i--;
            }
            return Crack8(strA);
        }
        static string Crack8(string strA)
        {
            int i = 0;
            for (int x = 0; x < 1936; x++)
            {
                i++;
                i--;
            }
            return Crack9(strA);
        }
        static string Crack9(string strA)
        {
            int i = 0;
            for (int x = 0; x < 2137; x++)
            {
                i++;
                i--;
            }
            return Crack10(strA);
        }
        static string Crack10(string strA)
        {
            int i = 0;
            for (int x = 0; x < 1588; x++)
            {
                i++;
                i--;
            }
            return Crack11(strA);
        }
        static string Crack11(string strA)
        {
            int i = 0;
            for (int x = 0; x < 1009; x++)
            {
                i++;
                i--;
            }
            return Crack12(strA);
        }
        static string Crack12(string strA)
        {
            int i = 0;
            for (int x = 0; x < 15820; x++)
            {
                i++;
                i--;
            }
            string b = "";
            switch (strA)
            {
                case "cd1":
                    {
                        char[] a = new char[]{
                            '5',
                            '.',
                            '1'
                        };
                        b = "";
                        foreach (char c in a)
                        {
                            b = b + c;
                        }
                        float d = float.Parse(b);
                        b = "";
                        a = new char[]{
                            '2',
                            '.',
                            '1'
                        };
                        foreach (char c in a)
                        {
                            b = b + c;
                        }
                        float e = float.Parse(b);
                        return ((int)(Math.Pow(d, e))).ToString();
                    }
                case "cd2":
                    {
                        char[] a = new char[]{
                            '4',
                            '0',
                            '5'
                        };
                        b = "";
                        foreach (char c in a)
                        {
                            b = b + c;
                        }
                        float d = float.Parse(b);
                        a = new char[]{
                            '1',
                            '5',
                            '0'
                        };
                        b = "";
                        foreach (char c in a)
                        {
                            b = b + c;
                        }
                        float e = float.Parse(b);
                        return ((int)Math.Log(d) * (int)Math.Log(e)).ToString();
                    }
                case "ap1":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 'C',
                                                 'w',
                                                 'v',
                                                 'q',
                                                 'W',
                                                 'r',
                                                 'f',
                                                 'c',
                                                 'v',
                                                 'g',
                                                 '0',
                                                 'g',
                                                 'z',
                                                 'g'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + (char)(ct - 2);
                        }
                        return b;
                    }
                case "pro1":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 'G',
                                                 'z',
                                                 'e',
                                                 'g',
                                                 'n',
                                                 '朏',
                                                 '裇',
                                                 '违',
                                                 '锂',
                                                 '孚',
                                                 '0',
                                                 'g',
                                                 'z',
                                                 'g'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + (char)(ct - 2);
                        }
                        return b;
                    }
                case "cdn1":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '6',
                                                 '2',
                                                 '9',
                                                 '5',
                                                 '2'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + (char)(ct - 2);
                        }
                        return b;
                    }
                case "qwejuy":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '软',
                                                 '件',
                                                 '注',
                                                 '册'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "jkhf":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '试',
                                                 '用',
                                                 '期',
                                                 '至',
                                                 ':',
                                                 ' '
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "oiu":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 ')'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "jhgt":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '这',
                                                 '个',
                                                 '副',
                                                 '本',
                                                 '已',
                                                 '授',
                                                 '权',
                                                 '给'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "lihg":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '未',
                                                 '注',
                                                 '册',
                                                 '用',
                                                 '户'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "rygf":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 'X'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "gfsdr":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 '2',
                                                 '7'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "jvbnpk":
                    {
                        b = "";
                        char[] a = new char[]{
                                                 'v',
                                                 'g',
                                                 'o',
                                                 'r',
                                                 '0',
                                                 'k',
                                                 'p',
                                                 'k'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + (char)(ct - 2);
                        }
                        return b;
                    }
                case "hgfhfgdfgdf":
                    {
                        char[] a = new char[]{
                                                 '4',
                                                 '5',
                                                 '0',
                                                 '5',
                                                 '6'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "ijwkpus":
                    {
                        char[] a = new char[]{
                                                 'h',
                                                 't',
                                                 't',
                                                 'p',
                                                 ':',
                                                 '/',
                                                 '/',
                                                 'w',
                                                 'w',
                                                 'w',
                                                 '.',
                                                 'v',
                                                 'e',
                                                 'n',
                                                 'd',
                                                 'o',
                                                 'r',
                                                 '.',
                                                 'e',
                                                 'x',
                                                 'a',
                                                 'm',
                                                 'p',
                                                 'l',
                                                 'e',
                                                 '/',
                                                 'a',
                                                 'd',
                                                 'm',
                                                 'i',
                                                 'n',
                                                 '/',
                                                 'c',
                                                 'h',
                                                 'e',
                                                 'c',
                                                 'k',
                                                 '_',
                                                 's',
                                                 'n',
                                                 '.',
                                                 'p',
                                                 'h',
                                                 'p'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "jnxytrelk":
                    {
                        char[] a = new char[]{
                                                 'h',
                                                 't',
                                                 't',
                                                 'p',
                                                 ':',
                                                 '/',
                                                 '/',
                                                 'w',
                                                 'w',
                                                 'w',
                                                 '.',
                                                 'v',
                                                 'e',
                                                 'n',
                                                 'd',
                                                 'o',
                                                 'r',
                                                 '.',
                                                 'e',
                                                 'x',
                                                 'a',
                                                 'm',
                                                 'p',
                                                 'l',
                                                 'e',
                                                 '/',
                                                 'a',
                                                 'd',
                                                 'm',
                                                 'i',
                                                 'n',
                                                 '/',
                                                 'c',
                                                 'h',
                                                 'e',
                                                 'c',
                                                 'k',
                                                 '_',
                                                 's',
                                                 'n',
                                                 '1',
                                                 '.',
                                                 'p',
                                                 'h',
                                                 'p'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
                case "wqj8mgt":
                    {
                        char[] a = new char[]{
                                                 'g',
                                                 'r',
                                                 'a',
                                                 'p',
                                                 'h',
                                                 'i',
                                                 'c',
                                                 's',
                                                 'n',
                                                 'e',
                                                 't',
                                                 'w',
                                                 'o',
                                                 'r',
                                                 'k',
                                                 'g',
                                                 'p',
                                                 '.',
                                                 'd',
                                                 'l',
                                                 'l'
                                             };
                        foreach (char ct in a)
                        {
                            b = b + ct;
                        }
                        return b;
                    }
            }
            return null;
        }

        #endregion



        /// <summary>
        /// 转换为Double
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static double ToDouble(object obj)
        {
            // Null and DBNull both map to 0, so a missing database value is indistinguishable from
            // a stored zero.
            if (obj == null)
                return 0;
            if (obj == DBNull.Value)
                return 0;
            if (obj is string)
            {
                double result;
                // A string that does not parse yields 0, because TryParse sets the out value to
                // default on failure.
                double.TryParse(obj as string, out result);
                return result;
            }
            // Other types go through Convert, which can still throw for values it cannot convert
            // or that overflow.
            return Convert.ToDouble(obj);
        }
        /// <summary>
        /// 检查网络连接
        /// </summary>
        /// <returns></returns>
        protected internal static bool CheckNetWork()
        {
            int desc = 0;
            // The connection-type flags returned in desc are ignored, and only the yes/no result
            // is used.
            return InternetGetConnectedState(out desc, 0);
        }
        public static double ToDouble(string s)
        {
            double result;
            // Unlike the object overload, this throws on a null string because Trim is called
            // first.
            double.TryParse(s.Trim(), out result);
            return result;
        }
        /// <summary>
        /// 转换为Int32
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int ToInt32(object obj)
        {
            if (obj == null)
                return 0;
            if (obj == DBNull.Value)
                return 0;
            if (obj is string)
            {
                int result;
                int.TryParse(obj as string, out result);
                return result;
            }
            // Convert.ToInt32 rounds fractional numbers to the nearest even integer and throws
            // when the value is outside the Int32 range.
            return Convert.ToInt32(obj);
        }
        public static long ToInt64(object obj)
        {
            if (obj == null)
                return 0;
            if (obj == DBNull.Value)
                return 0;
            if (obj is string)
            {
                long result;
                long.TryParse(obj as string, out result);
                return result;
            }
            return Convert.ToInt64(obj);
        }
        public static int ToInt32(string s)
        {
            int result;
            // This also throws on null input, because of the Trim call.
            int.TryParse(s.Trim(), out result);
            return result;
        }

        #region 注册信息

        /// <summary>
        /// 获取注册码
        /// </summary>
        protected internal static string RegCode
        {
            get
            {
                try
                {
                    // The stored text is laid out as one digit giving how many digits follow, then
                    // those digits giving a length, then that many characters, then the rest. For
                    // example "15AliceXYZ" gives namelen 1 and codelen 5, and this returns "XYZ".
                    int namelen = Int32.Parse(stringRegInfo.Substring(0, 1));
                    int codelen = Int32.Parse(stringRegInfo.Substring(1, namelen));
                    // The code is everything after the length-prefixed part. Any parse or range
                    // failure, including a null stringRegInfo, falls to the catch and yields an
                    // empty string.
                    return stringRegInfo.Substring(1 + namelen + codelen);
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 获取注册名
        /// </summary>
        protected internal static string RegName
        {
            get
            {
                try
                {
                    // This uses the same layout as RegCode. For "15AliceXYZ" this returns "Alice":
                    // it starts at index 1 + namelen and takes codelen characters.
                    int namelen = Int32.Parse(stringRegInfo.Substring(0, 1));
                    int codelen = Int32.Parse(stringRegInfo.Substring(1, namelen));
                    return stringRegInfo.Substring(1 + namelen, codelen);
                }
                catch
                {
                    // Malformed or missing registration text reads as an empty name rather than
                    // throwing.
                    return "";
                }
            }
        }

        private static int useCount;    //系统运行的次数
        /// <summary>
        /// 系统运行的次数
        /// </summary>
        public static int UseCount
        {
            get { return useCount; }
            set { useCount = value; }
        }

        /// <summary>
        /// 保留注册码信息
        /// </summary>
        static string stringRegInfo;
        public static string StringRegInfo
        {
            get { return stringRegInfo; }
            set { stringRegInfo = value; }
        }
        /// <summary>
        /// 试用期的使用次数
        /// </summary>
        public static int TrialDate
        {
            get { return Ins.trialDate; }
            set { Ins.trialDate = value; }
        }
        #region 辅助
        /// <summary>
        /// 用户正在运行程序
        /// </summary>
        protected internal static bool IsUserRun
        {
            get { return isUserRun; }
            set { isUserRun = value; }
        }
        /// <summary>
        /// 检查注册码文件的间隔次数
        /// </summary>
        public static int CheckRegCodeTimes
        {
            get { return intCheckRegCodeTimes; }
            set { intCheckRegCodeTimes = value; }
        }
        #endregion
        #endregion


        #region 数据库的基本功能
        /// <summary>
        /// 连接数据库
        /// </summary>
        public static bool ConnectDB()
        {
            // The shared connection is replaced on every call, so any command built earlier still
            // refers to the old connection.
            sqlConnection = new SQLiteConnection();
            SQLiteConnectionStringBuilder scsb = new SQLiteConnectionStringBuilder();
            // The settings are stored in an encrypted SQLite file that carries an .ini extension
            // in the startup folder.
            string file = Path.Combine(Application.StartupPath, "server_settings.ini");
            scsb.DataSource = file;
            scsb.Password = "YOUR_DB_PASSWORD";
            sqlConnection.ConnectionString = scsb.ToString();
            try
            {
                // The first run creates the settings file with its tables and the administrator.
                if (!File.Exists(file))
                {
                    Create配置表(file);
                }
                // conn returns the sqlConnection just assigned, so this opens the new connection.
                conn.Open();
                // All later static helpers use this one shared command, so ConnectDB must succeed
                // before any of them is called.
                sqlCommand = new SQLiteCommand(conn);
                return true;
            }
            catch
            {
                // An open failure, such as a wrong password or a locked file, is reported only as
                // false.
                return false;
            }
        }

        public static byte[] GetByteArray(Int32[] array)
        {
            // Each Int32 takes four bytes in the machine's byte order. For example, {1, 2} becomes
            // 8 bytes.
            byte[] data = new byte[array.Length * 4];

            for (int i = 0; i < array.Length; i++)
            {
                byte[] value = BitConverter.GetBytes(array[i]);
                value.CopyTo(data, i * 4);
            }
            return data;
        }

        public static Int32[] GetInt32Array(byte[] buffer)
        {
            // Trailing bytes that do not fill a whole Int32 are dropped. For example, a 10-byte
            // buffer gives 2 values.
            int length = buffer.Length / 4;
            int[] array = new Int32[length];

            for (int i = 0; i < length; i++)
            {
                array[i] = BitConverter.ToInt32(buffer, 4 * i);
            }
            return array;
        }

        public static string ActiveDataBase
        {
            get { return activeDataBase; }
            set { activeDataBase = value; }
        }

        private static string activeDataBase;
        public static string BackupDataFolder
        {
            get { return backupDataFolder; }
            set { backupDataFolder = value; }
        }

        private static string backupDataFolder;
        public static string HistoryDataFolder
        {
            get { return historyDataFolder; }
            set { historyDataFolder = value; }
        }

        private static string historyDataFolder;
        public static int MaxConn;
        public static int DBVersion = 0;

        private static StringBuilder stringBuilder = new StringBuilder();
        public static StringBuilder StringBuilder
        {
            get { return Ins.stringBuilder; }
            set { Ins.stringBuilder = value; }
        }
        public static void ClearStringBuider()
        {
            // This clears the shared builder in place so the same instance can be reused by
            // ClearTable.
            stringBuilder.Remove(0, stringBuilder.Length);
        }

        #endregion

        private static SQLiteConnection sqlConnection = null;
        private static SQLiteCommand sqlCommand = null;
        private static SQLiteDataReader sqlReader = null;
        private static SQLiteTransaction sqlTransaction = null;

        public static SQLiteCommand cmd
        {
            get { return Ins.sqlCommand; }
            set { Ins.sqlCommand = value; }
        }
        public static SQLiteDataReader reader
        {
            get { return Ins.sqlReader; }
            set { Ins.sqlReader = value; }
        }
        public static SQLiteTransaction trans
        {
            get { return Ins.sqlTransaction; }
            set { Ins.sqlTransaction = value; }
        }

        #region 创建配置表
        // 创建表
        private static void Create配置表(string file)
        {
            StringBuilder stb = new StringBuilder();
            SQLiteConnection conn = new SQLiteConnection();
            SQLiteConnectionStringBuilder scsb = new SQLiteConnectionStringBuilder();
            scsb.DataSource = file;
            scsb.Password = "YOUR_DB_PASSWORD";
            conn.ConnectionString = scsb.ToString();
            conn.Open();
            SQLiteCommand cmd = new SQLiteCommand(conn);
            SQLiteTransaction trans = conn.BeginTransaction();

            // The columns other than id and the blob columns are declared without a type, so
            // SQLite stores whatever type is written to them.
            stb.Append("create table if not exists  grzhb(id integer PRIMARY KEY,zh,zhm,mm,tx blob,ktrq,qx blob,glzt,bz)");
            cmd.CommandText = stb.ToString();
            cmd.ExecuteNonQuery();

            stb.Clear();
            stb.Append("create index if not exists index_grzhb on grzhb(zh,zhm)");
            cmd.CommandText = stb.ToString();
            cmd.ExecuteNonQuery();

            #region 所有权限的byte数组
            // This is the permission blob stored for the built-in administrator row. The same
            // eight bytes are used in Create_用户密码表.
            Byte[] bbuffer = new byte[] {
                0x00,0x00,0x00,0x00,0x3f,0x04,0x00,0x00};
            #endregion

            stb.Clear();
            // ConnectDB calls this only when the settings file does not exist yet, so the
            // administrator row is added once.
            stb.Append("insert into grzhb values(null,1,'管理员','',null,0,@buffer,1,null)");
            cmd.CommandText = stb.ToString();
            cmd.Parameters.AddWithValue("@buffer", bbuffer);
            cmd.ExecuteNonQuery();

            stb.Clear();
            stb.Append("create table if not exists  pzb(key PRIMARY KEY,value blob)");
            cmd.CommandText = stb.ToString();
            cmd.ExecuteNonQuery();
            stb.Clear();
            stb.Append("create index if not exists index_pzb on pzb(key)");
            cmd.CommandText = stb.ToString();
            cmd.ExecuteNonQuery();

            // The table creation and the administrator row are committed together, so a failure
            // before this point leaves none of them.
            trans.Commit();
            conn.Close();
        }

        #endregion

        public static SQLiteConnection conn
        {
            get
            {
                return Ins.sqlConnection;
            }
        }

        private static string dataBaseFile;
        public static string DataBaseFile
        {
            get { return Ins.dataBaseFile; }
            set { Ins.dataBaseFile = value; }
        }

        #region 工厂函数


        #region 将注册的设置写入到数据库
        // 将注册的设置写到数据库
        #region string 类型

        public static void WriteSettings(string key, string value)
        {
            // Strings are stored as UTF-8 bytes in the blob column, and ReadSettings decodes them
            // the same way.
            byte[] values = System.Text.Encoding.UTF8.GetBytes(value);

            // The code checks first and then inserts or updates, because the key is the primary
            // key and a second insert of the same key would fail.
            cmd.CommandText = "select count(*) from pzb where key = @key";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@key", key);
            Object o = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            if (Convert.ToInt32(o) == 0)
            {
                cmd.CommandText = "insert into pzb values(@key,@value)";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = "update pzb set value = @value where key = @key";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #region int 类型
        /// <summary>
        /// 将注册的设置写到数据库
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void WriteSettings(string key, int value)
        {
            // Ints are stored as four bytes in machine byte order. ReadInt32 and ReadSettings read
            // them back with BitConverter.ToInt32.
            Byte[] values = BitConverter.GetBytes(value);
            cmd.CommandText = "select count(*) from pzb where key = @key";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@key", key);
            Object o = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            if (Convert.ToInt32(o) == 0)
            {
                cmd.CommandText = "insert into pzb values(@key,@value)";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = "update pzb set value = @value where key = @key";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #region byte[] 类型
        /// <summary>
        /// 将注册的设置写到数据库
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void WriteSettings(string key, byte[] value)
        {
            cmd.CommandText = "select count(*) from pzb where key = @key";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@key", key);
            Object o = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            if (Convert.ToInt32(o) == 0)
            {
                cmd.CommandText = "insert into pzb values(@key,@value)";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = "update pzb set value = @value where key = @key";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", value);
                cmd.ExecuteNonQuery();
            }
        }
        #endregion
        #region bool 类型

        public static void WriteSettings(string key, bool value)
        {
            // A bool is stored as a single byte.
            byte[] values = BitConverter.GetBytes(value);
            cmd.CommandText = "select count(*) from pzb where key = @key";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@key", key);
            Object o = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            if (Convert.ToInt32(o) == 0)
            {
                cmd.CommandText = "insert into pzb values(@key,@value)";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
            else
            {
                cmd.CommandText = "update pzb set value = @value where key = @key";
                cmd.Parameters.AddWithValue("@key", key);
                cmd.Parameters.AddWithValue("@value", values);
                cmd.ExecuteNonQuery();
            }
        }

        #endregion
        #endregion

        #region 创建用户密码表
        public static void Create_用户密码表()
        {
            // The transaction is begun before the open check, so the connection must already be
            // open when this is called.
            trans = Ins.conn.BeginTransaction();
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                StringBuilder stb = new StringBuilder();

                // There is no "if not exists" here, so a second call throws because the table is
                // already there.
                stb.Append("create table yhmmb(id INTEGER PRIMARY KEY AUTOINCREMENT,ygid,mm,xm,zw,qx blob)");
                cmd.CommandText = stb.ToString();
                cmd.ExecuteNonQuery();

                #region 所有权限的byte数组
                Byte[] bbuffer = new byte[] {
                    0x00,0x00,0x00,0x00,0x3f,0x04,0x00,0x00};
                #endregion

                stb.Clear();
                stb.Append("insert into yhmmb values(null,1,null,'系统管理员','负责人',@buffer)");
                cmd.CommandText = stb.ToString();
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@buffer", bbuffer);
                cmd.ExecuteNonQuery();


                // The table and its first administrator row are committed together.
                trans.Commit();
            }
            catch
            {
                // 失败时回滚，共享连接不留在事务中.
                trans.Rollback();
                throw;
            }
        }
        #endregion


        #region 清空表数据
        /// <summary>
        /// 清空表数据
        /// </summary>
        public static void ClearTable(string tbName)
        {
            Ins.ClearStringBuider();
            Ins.StringBuilder.Append("delete from \"");
            // Doubling embedded quotes keeps the table name a single quoted identifier.
            Ins.StringBuilder.Append(tbName.Replace("\"", "\"\""));
            Ins.StringBuilder.Append("\"");
            Ins.cmd.CommandText = Ins.StringBuilder.ToString();
            Ins.cmd.ExecuteNonQuery();
            Ins.ClearStringBuider();

            // This resets the AUTOINCREMENT counter so new rows start again from 1. It only
            // affects tables that have an entry in sqlite_sequence.
            Ins.StringBuilder.Append("update sqlite_sequence set seq = 0 where name = @name");
            Ins.cmd.CommandText = Ins.StringBuilder.ToString();
            Ins.cmd.Parameters.Clear();
            Ins.cmd.Parameters.AddWithValue("@name", tbName);
            Ins.cmd.ExecuteNonQuery();
        }
        #endregion

        #region 需要存储数据库的配置


        #region 查询某项配置


        /// <summary>
        /// 查询某项参数设置
        /// </summary>
        public static object QuerySettingsByName(string key)
        {
            cmd.CommandText = "select value from pzb where key = @key limit 1";
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@key", key);
            // This returns null when the key is absent, so callers that use "as byte[]" get null.
            return cmd.ExecuteScalar();
        }

        #endregion
        // 将配置读入内存
        public static void ReadSettings()
        {
            // The reads are grouped in one transaction. Each read is wrapped separately, so one
            // missing or malformed key leaves only that field at its previous value.
            trans = conn.BeginTransaction();
            try
            {
                activeDataBase = System.Text.Encoding.UTF8.GetString(Ins.QuerySettingsByName("hdsjkwj") as byte[]);
            }
            catch
            {
            }
            try
            {
                backupDataFolder = System.Text.Encoding.UTF8.GetString(Ins.QuerySettingsByName("bfsjkml") as byte[]);
            }
            catch
            {
            }
            try
            {
                historyDataFolder = System.Text.Encoding.UTF8.GetString(Ins.QuerySettingsByName("lnsjkml") as byte[]);
            }
            catch
            {
            }
            try
            {
                // Fewer than four stored bytes throws here. The exception is swallowed, and the
                // version is left unchanged.
                DBVersion = System.BitConverter.ToInt32(Ins.QuerySettingsByName("version") as byte[], 0);
            }
            catch
            {
            }
            try
            {
                MaxConn = System.BitConverter.ToInt32(Ins.QuerySettingsByName("zdljs") as byte[], 0);
            }
            catch
            {
            }
            try
            {
                Version.TranslateToSettingsFiles(Ins.QuerySettingsByName("wjbb") as byte[]);
            }
            catch
            {
            }
            trans.Commit();
        }
        public static int ReadInt32(string name)
        {
            byte[] balance = Ins.QuerySettingsByName(name) as byte[];
            if (balance == null)
                return 0;
            // A stored value shorter than four bytes throws here. Only an absent key returns 0.
            return System.BitConverter.ToInt32(balance, 0);
        }

        public static string StringRegInformation { get; set; }

        #region 获取账户信息
        public static int server_zh;
        public static string server_zhm;
        public static string server_mm;
        public static byte[] server_tx;
        public static long server_ktrq;
        public static int server_glzt;
        public static string server_bz;
        public static int server_zc;

        public static bool ReadServerAccount()
        {
            cmd.CommandText = "select value from pzb where key='server_account'";
            Byte[] v = cmd.ExecuteScalar() as Byte[];
            if (v == null)
                return false;
            // The read order must match WriteServerAccount exactly: int, string, string,
            // length-prefixed bytes, long, int, string, int.
            MemoryStream ms = new MemoryStream(v);
            BinaryReader br = new BinaryReader(ms);
            server_zh = br.ReadInt32();
            server_zhm = br.ReadString();
            server_mm = br.ReadString();
            // The picture is read as an Int32 length followed by that many bytes. A length of 0
            // gives an empty array, not null.
            server_tx = br.ReadBytes(br.ReadInt32());
            server_ktrq = br.ReadInt64();
            server_glzt = br.ReadInt32();
            server_bz = br.ReadString();
            // A truncated or older blob throws EndOfStreamException here, because there is no
            // catch in this method.
            server_zc = br.ReadInt32();
            return true;
        }
        #endregion
        /// <summary>
        /// 读取注册信息
        /// </summary>
        /// <param name="reginf">传出注册信息</param>
        /// <returns>是否存在注册信息</returns>
        public static bool ReadRegInf(ref string reginf)
        {
            cmd.CommandText = "select value from pzb where key='reginf'";
            Byte[] v = cmd.ExecuteScalar() as Byte[];
            if (v == null)
                return false;
            // The registration text is stored as UTF-8, matching the string overload of
            // WriteSettings.
            reginf = System.Text.Encoding.UTF8.GetString(v);
            return true;
        }

        public static void WriteServerAccount()
        {
            // This is the writer side of ReadServerAccount, and the field order must stay in step
            // with it.
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            try
            {
                // The BinaryWriter strings below are written with a length prefix. A null account
                // name or password throws, and the catch then skips the save.
                bw.Write(Ins.server_zh);
                bw.Write(Ins.server_zhm);
                bw.Write(Ins.server_mm);

                #region  头像图片
                if (Ins.server_tx == null)
                {
                    // A null picture is written as a zero length, so it reads back as an empty
                    // array.
                    bw.Write(0);
                }
                else
                {
                    bw.Write(Ins.server_tx.Length);
                    bw.Write(Ins.server_tx);
                }
                #endregion

                bw.Write(Ins.server_ktrq);
                bw.Write(Ins.server_glzt);

                //备注
                if (Ins.server_bz == null)
                {
                    // The note is normalized to an empty string, because BinaryWriter cannot write
                    // a null string.
                    Ins.server_bz = string.Empty;
                }
                bw.Write(Ins.server_bz);

                //职称
                bw.Write(Ins.server_zc);
                // The bytes are saved before the writer is closed. Failures in writing or saving
                // are swallowed, and nothing is reported to the caller.
                WriteSettings("server_account", ms.ToArray());
                bw.Close();
            }
            catch
            {
                bw.Close();
            }
        }


        #endregion


        #endregion

    }
}
