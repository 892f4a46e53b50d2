/*
 * Holds one peer client's identity, credentials, network addresses, login times, channel and
 * status in plain get/set properties, with no checks on the values. Three read-only properties
 * derive values from the stored fields: the login time from its ticks, and the WAN and LAN
 * endpoints as "ip:port" text.
 */
using System;
using System.Windows.Forms;

namespace ExcelPlus
{
    public class P2PClient
    {
        private int _ID;
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        private string _WANIP;
        public string WANIP
        {
            get { return _WANIP; }
            set { _WANIP = value; }
        }

        private int _WANPort;
        public int WANPort
        {
            get { return _WANPort; }
            set { _WANPort = value; }
        }

        private string _LANIP;
        public string LANIP
        {
            get { return _LANIP; }
            set { _LANIP = value; }
        }

        private int _LANPort;
        public int LANPort
        {
            get { return _LANPort; }
            set { _LANPort = value; }
        }

        private long _Ktrq;
        public long Ktrq
        {
            get { return _Ktrq; }
            set { _Ktrq = value; }
        }

        /// <summary>
        /// Read by GetLoginInTime as DateTime ticks, so it must lie between 0 and
        /// DateTime.MaxValue.Ticks.
        /// </summary>
        private long _LoginInTicks;
        public long LoginInTicks
        {
            get { return _LoginInTicks; }
            set { _LoginInTicks = value; }
        }

        private long _LoginOutTicks;
        public long LoginOutTicks
        {
            get { return _LoginOutTicks; }
            set { _LoginOutTicks = value; }
        }

        private Channel _channel;
        public Channel Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        private bool _IsOnline;
        public bool IsOnline
        {
            get { return _IsOnline; }
            set { _IsOnline = value; }
        }

        private int _Authority;
        public int Authority
        {
            get { return _Authority; }
            set { _Authority = value; }
        }

        private int _ManageState;
        public int ManageState
        {
            get { return _ManageState; }
            set { _ManageState = value; }
        }
        /// <summary>
        /// The getter and setter hand over the same array reference, so changes to the bytes are
        /// visible through every holder of it.
        /// </summary>
        private byte[] _HeaderImage;
        public byte[] HeaderImage
        {
            get { return _HeaderImage; }
            set { _HeaderImage = value; }
        }

        private string _Remark;
        public string Remark
        {
            get { return _Remark; }
            set { _Remark = value; }
        }

        public DateTime GetLoginInTime
        {
            // A zero value gives DateTime.MinValue; a negative value or one past
            // DateTime.MaxValue.Ticks makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            get { return new DateTime(LoginInTicks); }
        }

        public string GetWanAddress
        {
            get { return WANIP + ":" + WANPort; }
        }

        public string GetLanAddress
        {
            // Built the same way as GetWanAddress, from LANIP and LANPort.
            get { return LANIP + ":" + LANPort; }
        }

        /// <summary>
        /// Leaves every field at its default: strings, Channel and HeaderImage null, numbers 0 and
        /// IsOnline false.
        /// </summary>
        public P2PClient()
        {
        }
    }
}
