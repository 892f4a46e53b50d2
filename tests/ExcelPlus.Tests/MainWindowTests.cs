/*
 * Drives the real main window end to end under xUnit. Each test deletes the settings file, starts
 * frmMain on a free port and talks to it with a WireClient. The first test checks that the server
 * account and an account a client applied for survive closing and reopening the window. The second
 * opens the rights dialog for the first account, clicks its grid and buttons, and checks the
 * rights that are saved and sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FlexCell;
using Xunit;

namespace ExcelPlus.Tests
{
    public class MainWindowTests
    {
        private static frmMain Start(int port)
        {
            frmMain form = new frmMain(port);
            form.Show();
            return form;
        }

        [Fact]
        public void StartKeepsServerAccountAndClientAccountsAcrossRestart()
        {
            File.Delete(TestEnvironment.SettingsFile);
            int port = TestEnvironment.FreePort();
            frmMain first = Start(port);
            Assert.Same(first, Ins.FMain);
            Assert.True(File.Exists(TestEnvironment.SettingsFile));
            // The log must hold exactly these two lines after start; any extra entry fails the
            // sequence comparison.
            Assert.Equal(new[] { "0.初始化完成", "1.正在监听端口" + port }, first.lb_日志.Items.Cast<string>());
            // Single requires exactly one account, so a fresh start must hold 管理员 alone.
            Assert.Equal("管理员", first.lb_账户.Items.Cast<P2PClient>().Single().Name);
            int serverId = first.tcpServer.ServerID;
            Assert.True(serverId > 0);

            // The box is checked first so that the ClientApplyAccount request below is accepted,
            // which the result 1 confirms.
            first.chk_允许申请账户.Checked = true;
            using (WireClient client = new WireClient(port))
            {
                client.SendSystem(SystemMessageType.ClientApplyAccount, first.tcpServer.ServerName, "新用户", "pw", "");
                // This waits for tcpServer_ClientAccountAdd to have added the second list entry.
                TestEnvironment.WaitUntil(() => first.lb_账户.Items.Count == 2);
                Assert.Equal(1, client.ReceiveSystem(SystemMessageType.ClientApplyAccountResult).ReadInt32());
            }
            first.Close();

            // The second start uses a fresh port but keeps the same settings and database, so
            // ServerID must match and the new account must be able to log in.
            int port2 = TestEnvironment.FreePort();
            frmMain second = Start(port2);
            Assert.Equal(serverId, second.tcpServer.ServerID);
            Assert.Contains(second.lb_账户.Items.Cast<P2PClient>(), c => c.Name == "新用户");
            using (WireClient client = new WireClient(port2))
            {
                client.SendSystem(SystemMessageType.ClientLogin, second.tcpServer.ServerName, "新用户", "pw");
                Assert.Equal(1, client.ReceiveSystem(SystemMessageType.ClientLoginResult).ReadInt32());
            }
            second.Close();
        }

        private static void Click(Grid grid, int row, int col)
        {
            MethodInfo onMouseClick = typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic);
            // Clicks the centre of a cell in the 80 by 20 pixel stub grid, so row 2, column 1
            // lands at (120, 50). OnMouseClick is called through reflection because it is
            // protected.
            onMouseClick.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, col * 80 + 40, row * 20 + 10, 0) });
        }

        private static string Row(Grid grid, int row)
        {
            // Encodes columns 1 to 8 of a row as 0s and 1s, so a row with all eight boxes checked
            // reads "11111111".
            return string.Concat(Enumerable.Range(1, 8).Select(col => grid.Cell(row, col).Text == "1" ? "1" : "0"));
        }

        [Fact]
        public void RightsDialogShowsEditsAndSavesAndPostsToOnlineAccount()
        {
            File.Delete(TestEnvironment.SettingsFile);
            int port = TestEnvironment.FreePort();
            frmMain main = Start(port);
            // The dialog runs modally, so snapshots are stored here and asserted only after
            // PerformClick returns.
            string[] seen = new string[7];
            using (WireClient client = new WireClient(port))
            {
                client.SendSystem(SystemMessageType.ClientLogin, main.tcpServer.ServerName, "管理员", "");
                Assert.Equal(1, client.ReceiveSystem(SystemMessageType.ClientLoginResult).ReadInt32());

                main.lb_账户.SelectedIndex = 0;
                MethodInvoker act = null;
                int tries = 0;
                // act re-posts itself with BeginInvoke until the modal dialog appears, for up to
                // 100 tries. It then runs inside the dialog's message loop, which PerformClick
                // below starts.
                act = delegate
                {
                    frm_设置权限 dialog = Application.OpenForms.OfType<frm_设置权限>().FirstOrDefault();
                    if (dialog == null)
                    {
                        if (++tries < 100) main.BeginInvoke(act);
                        return;
                    }
                    Grid grid = TestEnvironment.Field<Grid>(dialog, "grid1");
                    // The expected start: row 1 (系统管理) has all eight boxes checked, row 2 has
                    // none, column 9 shows the item name, and there are 46 item rows.
                    seen[0] = Row(grid, 1) + Row(grid, 2) + grid.Cell(1, 9).Text + (grid.Rows - 1);
                    Click(grid, 2, 1);
                    Click(grid, 1, 2);
                    Click(grid, 1, 9);
                    // The expected result of the clicks: row 2 becomes fully checked, row 1 loses
                    // its first two columns, and column 9 keeps its text.
                    seen[1] = Row(grid, 1) + Row(grid, 2) + grid.Cell(1, 9).Text;
                    TestEnvironment.Field<Button>(dialog, "btn_qx").PerformClick();
                    // btn_qx is expected to check every box down to row 46, and btn_fx to clear
                    // them all.
                    seen[2] = Row(grid, 1) + Row(grid, 46);
                    TestEnvironment.Field<Button>(dialog, "btn_fx").PerformClick();
                    seen[3] = Row(grid, 1) + Row(grid, 46);
                    Click(grid, 3, 3);
                    // After the clear, only row 3, column 3 is checked, and OK saves those rights
                    // and closes the dialog.
                    TestEnvironment.Field<Button>(dialog, "btn_ok").PerformClick();
                };
                main.BeginInvoke(act);
                main.btn_设置权限.PerformClick();

                Assert.Equal("11111111" + "00000000" + "系统管理" + "46", seen[0]);
                Assert.Equal("00111111" + "11111111" + "系统管理", seen[1]);
                Assert.Equal("11111111" + "11111111", seen[2]);
                Assert.Equal("00000000" + "00000000", seen[3]);

                // Row 3 is item 2, because row 1 holds item 0. The same bytes must be stored in qx
                // for account 1 and sent to the logged-in client as an Instruction message.
                byte[] expected = Ins.GetByteArray(new[] { 2, (int)AuthorityEnum.Write });
                Ins.cmd.CommandText = "select qx from grzhb where zh=1";
                Assert.Equal(expected, Ins.cmd.ExecuteScalar());
                TcpMessageType type;
                Assert.Equal(expected, client.Receive(out type));
                Assert.Equal(TcpMessageType.Instruction, type);
            }
            main.Close();
        }
    }
}
