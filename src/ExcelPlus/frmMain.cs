/*
 * Builds the server window in code and, on Load, connects it to the TcpServer. Load registers the
 * form as Ins.FMain, opens the database, reads settings, and loads every grzhb row into the
 * server's client table and the account list. It then subscribes to server events and, if no
 * server account is stored, applies for one and saves it. Only after that does it start listening
 * and register. The event handlers do their work inside Invoke, so the shared Ins.cmd and the list
 * boxes are used on the form's thread.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace ExcelPlus
{
    /// <summary>
    /// 服务端主窗口.
    /// </summary>
    public class frmMain : Form
    {
        internal TcpServer tcpServer = new TcpServer();
        internal ListBox lb_日志 = new ListBox();
        internal RichTextBox rb_注册 = new RichTextBox();
        internal CheckBox chk_允许申请账户 = new CheckBox();
        internal ListBox lb_账户 = new ListBox();
        internal Button btn_设置权限 = new Button();

        // 监听端口.
        private int port;

        public frmMain(int port)
        {
            this.port = port;
            this.Text = Const.TEXT_TITLE;
            this.ClientSize = new System.Drawing.Size(800, 500);

            lb_日志.Dock = DockStyle.Fill;
            rb_注册.Dock = DockStyle.Bottom;
            rb_注册.Height = 80;
            lb_账户.Dock = DockStyle.Left;
            lb_账户.Width = 200;
            // The list holds P2PClient objects and shows each one's Name property.
            lb_账户.DisplayMember = "Name";
            chk_允许申请账户.Dock = DockStyle.Top;
            chk_允许申请账户.Text = "允许客户端申请账户";
            btn_设置权限.Dock = DockStyle.Bottom;
            btn_设置权限.Text = "设置权限";
            // WinForms docks from the last control in the collection backwards. The check box
            // (top), the button (bottom), the account list (left) and the text box (bottom) claim
            // their edges first, and lb_日志, added first, fills what is left.
            this.Controls.AddRange(new Control[] { lb_日志, rb_注册, lb_账户, btn_设置权限, chk_允许申请账户 });

            chk_允许申请账户.CheckedChanged += chk_允许申请账户_CheckedChanged;
            btn_设置权限.Click += btn_设置权限_Click;
            this.Load += frmMain_Load;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // ConnectDB runs before the account query below first uses Ins.cmd.
            Ins.FMain = this;
            Ins.ConnectDB();
            Ins.ReadSettings();

            #region 读入账户
            // One P2PClient and one list entry are made per row. bz and tx are read with 'as', so
            // NULL gives null there. A NULL in zh, ktrq or glzt makes Convert throw, while a NULL
            // zhm or mm becomes an empty string.
            Ins.cmd.CommandText = "select zh,zhm,mm,ktrq,glzt,bz,tx from grzhb";
            using (SQLiteDataReader reader = Ins.cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    P2PClient client = new P2PClient();
                    client.ID = Convert.ToInt32(reader["zh"]);
                    client.Name = Convert.ToString(reader["zhm"]);
                    client.Password = Convert.ToString(reader["mm"]);
                    client.Ktrq = Convert.ToInt64(reader["ktrq"]);
                    client.ManageState = Convert.ToInt32(reader["glzt"]);
                    client.Remark = reader["bz"] as string;
                    client.HeaderImage = reader["tx"] as byte[];
                    tcpServer.Clients[client.ID] = client;
                    lb_账户.Items.Add(client);
                }
            }
            #endregion

            tcpServer.ClientAccountAdd += tcpServer_ClientAccountAdd;
            tcpServer.MessageReceived += tcpServer_MessageReceived;
            // The trailing separator lets a file name be appended directly. CreateDirectory does
            // nothing if the folder already exists.
            tcpServer.ReceivePath = Path.Combine(Application.StartupPath, "Receive") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(tcpServer.ReceivePath);
            tcpServer.Expired = Ins.isExpired;
            tcpServer.rb = rb_注册;

            #region 服务器账户
            // An account is applied for only when none is read. If the application also fails, the
            // Ins.server_* values that ReadServerAccount left are passed on as they are.
            if (!Ins.ReadServerAccount())
            {
                int id;
                string name;
                string password;
                if (tcpServer.ApplyServerAccount(out id, out name, out password))
                {
                    Ins.server_zh = id;
                    Ins.server_zhm = name;
                    Ins.server_mm = password;
                    Ins.WriteServerAccount();
                }
            }
            tcpServer.ServerID = Ins.server_zh;
            tcpServer.ServerName = Ins.server_zhm;
            #endregion

            // A MaxConn of zero or less falls back to 100, so 0 gives 100 and 50 gives 50.
            tcpServer.Initialize(port, Ins.MaxConn > 0 ? Ins.MaxConn : 100, lb_日志);
            // Registration uses the server's id and password and follows Initialize, so the
            // listener is already set up when it runs.
            tcpServer.RegisterAccount(Ins.server_zh, Ins.server_mm);
        }

        private void chk_允许申请账户_CheckedChanged(object sender, EventArgs e)
        {
            tcpServer.ClientApplyAccountControl = chk_允许申请账户.Checked ? 1 : 0;
        }

        /// <summary>
        /// 客户端申请的账户存入 grzhb.
        /// </summary>
        private void tcpServer_ClientAccountAdd(P2PClient client)
        {
            // Invoke waits until the insert and the list update have run on the form's thread. tx
            // is not inserted, so a new account's header image is NULL.
            this.Invoke(new MethodInvoker(delegate
            {
                Ins.cmd.CommandText = "insert into grzhb(zh,zhm,mm,ktrq,glzt,bz) values(@zh,@zhm,@mm,@ktrq,@glzt,@bz)";
                // Ins.cmd is a single shared command, so parameters left by an earlier query must
                // be cleared first.
                Ins.cmd.Parameters.Clear();
                Ins.cmd.Parameters.AddWithValue("@zh", client.ID);
                Ins.cmd.Parameters.AddWithValue("@zhm", client.Name);
                Ins.cmd.Parameters.AddWithValue("@mm", client.Password);
                Ins.cmd.Parameters.AddWithValue("@ktrq", client.Ktrq);
                Ins.cmd.Parameters.AddWithValue("@glzt", client.ManageState);
                Ins.cmd.Parameters.AddWithValue("@bz", client.Remark);
                Ins.cmd.ExecuteNonQuery();
                lb_账户.Items.Add(client);
            }));
        }

        private void tcpServer_MessageReceived(Channel channel, byte[] buffer, int offset, int count)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                // The number is the entry count before adding, so entries are numbered from 0.
                lb_日志.Items.Add(lb_日志.Items.Count + ".收到" + channel.MessageType + "消息，" + count + "字节");
            }));
        }

        /// <summary>
        /// 为选中的账户设置权限.
        /// </summary>
        private void btn_设置权限_Click(object sender, EventArgs e)
        {
            P2PClient client = lb_账户.SelectedItem as P2PClient;
            if (client == null)
            {
                return;
            }
            // qx holds the stored rights bytes. ExecuteScalar gives DBNull for a NULL column and
            // null when no row matches, and the 'as byte[]' cast turns both into null.
            Ins.cmd.CommandText = "select qx from grzhb where zh=@zh";
            Ins.cmd.Parameters.Clear();
            Ins.cmd.Parameters.AddWithValue("@zh", client.ID);
            byte[] buffer = Ins.cmd.ExecuteScalar() as byte[];
            // The dialog gets tcpServer before it is shown. ShowDialog blocks until the dialog
            // closes, and 'using' then disposes it.
            using (frm_设置权限 frm = new frm_设置权限(buffer, client.ID, client.Name))
            {
                frm.tcpServer = tcpServer;
                frm.ShowDialog(this);
            }
        }
    }
}
