/*
 * Shows one account's permissions as a grid of checkboxes, one row per item, and saves the edited
 * set. The constructor takes the account's encoded permission bytes, its key and a display name.
 * The Load handler decodes the bytes with AuthorityManage and ticks the matching cells. The mouse
 * handler and the two bulk buttons change the "1"/empty cell texts, and the OK handler folds each
 * row back into flags. On OK the re-encoded bytes replace buffer and are written to the account's
 * grzhb row. If that account's client is online, they are also posted to it over tcpServer, which
 * the caller must set before OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FlexCell;

namespace ExcelPlus
{
    public partial class frm_设置权限 : Form
    {
        /// <summary>
        /// Set by the caller, not by this form; btn_ok_Click dereferences it and indexes its
        /// Clients by the account key.
        /// </summary>
        internal TcpServer tcpServer;

        #region 列索引
        /// <summary>
        /// These indices stay zero until frm_auth_Load sets them to 1 through 9. The mouse handler
        /// is attached later in that same method, so it always sees the set values.
        /// </summary>
        int colAll;
        int colRead;
        int colWrite;
        int colCopy;
        int colAudit;
        int colReAudit;
        int colExe;
        int colLayout;
        int colItem;
        #endregion

        /// <summary>
        /// Account key: it picks the grzhb row to update and the tcpServer.Clients entry to notify.
        /// </summary>
        private int zh;
        /// <summary>
        /// Starts as the encoded permissions passed in; btn_ok_Click replaces it with the
        /// re-encoded set.
        /// </summary>
        private byte[] buffer;

        #region 构造函数
        public frm_设置权限(byte[] buffer, int zh, string zhm)
        {
            InitializeComponent();
            this.lbl_zhm.Text = zhm;
            this.zh = zh;
            this.buffer = buffer;
        }
        #endregion

        /// <summary>
        /// Before OK this returns the constructor's array; after OK it returns the bytes from
        /// AuthorityManage.GetAutsBytes.
        /// </summary>
        public byte[] Buffer
        {
            get { return buffer; }
        }

        private void frm_auth_Load(object sender, EventArgs e)
        {
            #region 设置列索引
            colAll = 1;
            colRead = 2;
            colWrite = 3;
            colCopy = 4;
            colAudit = 5;
            colReAudit = 6;
            colExe = 7;
            colLayout = 8;
            colItem = 9;
            #endregion

            #region 设置网格
            this.grid1.MouseClick += grid1_MouseClick;

            // Replaces the designer's 7 columns with 10 (column 0 plus indices 1 to 9). The
            // item-name column is locked so names cannot be edited.
            grid1.Cols = 1 + colItem;
            grid1.Column(colItem).Locked = true;
            grid1.AutoRedraw = false;
            grid1.Rows = 1;

            grid1.Column(colAll).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colRead).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colWrite).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colCopy).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colAudit).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colReAudit).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colExe).CellType = CellTypeEnum.CheckBox;
            grid1.Column(colLayout).CellType = CellTypeEnum.CheckBox;

            grid1.Cell(0, colAll).Text = "全部";
            grid1.Cell(0, colRead).Text = "读";
            grid1.Cell(0, colWrite).Text = "写";
            grid1.Cell(0, colCopy).Text = "拷";
            grid1.Cell(0, colAudit).Text = "审核";
            grid1.Cell(0, colReAudit).Text = "反审";
            grid1.Cell(0, colExe).Text = "执行";
            grid1.Cell(0, colLayout).Text = "布局";
            grid1.Cell(0, colItem).Text = "项";

            // There is one row per dictionary key after header row 0, filled in key order. For
            // example, 3 keys give Rows = 4, with items in rows 1 to 3.
            grid1.Rows = AuthorityManage.AuthoryityDictionry.Count + 1;
            int i = 1;

            // A null result takes the else branch, which only lists the item names and leaves
            // every box empty.
            Authority[] auts = AuthorityManage.TranslateToAuts(this.buffer);
            #region 可能为没有权限
            if (auts != null)
            {
                int index;//索引
                Authority aut;
                foreach (String key in AuthorityManage.AuthoryityDictionry.Keys)
                {
                    grid1.Cell(i, colItem).Text = key;
                    // A key with no entry in auts keeps an empty row. A found entry ticks one cell
                    // for each flag it grants.
                    if (AuthorityManage.GetAuthorityIndex(auts, key, out index))
                    {
                        aut = auts[index];
                        if (aut.CanRead)
                        {
                            grid1.Cell(i, colRead).Text = "1";
                        }
                        if (aut.CanWrite)
                        {
                            grid1.Cell(i, colWrite).Text = "1";
                        }

                        if (aut.CanCopy)
                        {
                            grid1.Cell(i, colCopy).Text = "1";
                        }
                        if (aut.CanAudit)
                        {
                            grid1.Cell(i, colAudit).Text = "1";
                        }
                        if (aut.CanReAudit)
                        {
                            grid1.Cell(i, colReAudit).Text = "1";
                        }
                        if (aut.CanExe)
                        {
                            grid1.Cell(i, colExe).Text = "1";
                        }
                        if (aut.CanLayout)
                        {
                            grid1.Cell(i, colLayout).Text = "1";
                        }

                        // All is ticked only when the stored value equals AuthorityEnum.All
                        // exactly, so a partial set never marks it.
                        if (aut.Value == AuthorityEnum.All)
                        {
                            grid1.Cell(i, colAll).Text = "1";
                        }
                    }
                    i++;
                }
            }
            else
            {
                foreach (String key in AuthorityManage.AuthoryityDictionry.Keys)
                {
                    this.grid1.Cell(i, colItem).Text = key;
                    i++;
                }
            }
            #endregion

            #region
            // Row 1 is drawn in bold red. The bands below cover fixed row ranges from 1 to 46 and
            // columns 1 to 9, set independently of the dictionary's row count.
            grid1.Range(1, 1, 1, colItem).ForeColor = System.Drawing.Color.Red;
            grid1.Range(1, 1, 1, colItem).FontBold = true;
            grid1.Range(1, 1, 1, 9).BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            grid1.Range(2, 1, 5, 9).BackColor = System.Drawing.Color.FromArgb(225, 240, 255);
            grid1.Range(6, 1, 10, 9).BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            grid1.Range(11, 1, 15, 9).BackColor = System.Drawing.Color.FromArgb(225, 240, 255);
            grid1.Range(16, 1, 21, 9).BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            grid1.Range(22, 1, 25, 9).BackColor = System.Drawing.Color.FromArgb(225, 240, 255);
            grid1.Range(26, 1, 33, 9).BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            grid1.Range(34, 1, 41, 9).BackColor = System.Drawing.Color.FromArgb(225, 240, 255);
            grid1.Range(42, 1, 46, 9).BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            #endregion
            // Painting was held off while cells were filled; it is turned back on and refreshed
            // once here.
            grid1.AutoRedraw = true;
            grid1.Refresh();
            #endregion
        }

        #region 事件
        /// <summary>
        /// Only left clicks on data cells act; header row 0 and column 0 are ignored.
        /// </summary>
        private void grid1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (grid1.MouseRow < 1 || grid1.MouseCol < 1)
                return;

            // Clicking All sets every flag column from 2 to colItem - 1 (Read through Layout) in
            // that row to one state. They are cleared when the All cell reads "1" and set to "1"
            // otherwise; the All cell itself is not touched by the loop.
            if (grid1.MouseCol == colAll)
            {
                if (grid1.Cell(grid1.MouseRow, colAll).Text.Equals("1"))
                {
                    for (int i = 2; i < colItem; i++)
                    {
                        grid1.Cell(grid1.MouseRow, i).Text = "";
                    }
                }
                else
                {
                    for (int i = 2; i < colItem; i++)
                    {
                        grid1.Cell(grid1.MouseRow, i).Text = "1";
                    }
                }
            }
            else
            {
                // Clicking any other column whose cell reads "1" clears that row's All cell.
                if (grid1.Cell(grid1.MouseRow, grid1.MouseCol).Text.Equals("1"))
                {
                    grid1.Cell(grid1.MouseRow, colAll).Text = "";
                }
            }
        }

        /// <summary>
        /// Builds one Authority per row that has at least one flag, saves the encoded list and
        /// pushes it to the account's client if online. The All column is never read here; only the
        /// seven flag columns count. Because the button's DialogResult is OK, a modal dialog closes
        /// once this handler returns.
        /// </summary>
        private void btn_ok_Click(object sender, EventArgs e)
        {
            string ItemName;
            AuthorityEnum value = AuthorityEnum.None;
            AuthorityEnum valueRead = AuthorityEnum.None;
            AuthorityEnum valueWrite = AuthorityEnum.None;
            AuthorityEnum valueCopy = AuthorityEnum.None;
            AuthorityEnum valueAudit = AuthorityEnum.None;
            AuthorityEnum valueReAudit = AuthorityEnum.None;
            AuthorityEnum valueExe = AuthorityEnum.None;
            AuthorityEnum valueLayout = AuthorityEnum.None;

            List<Authority> auts = new List<Authority>(grid1.Rows);
            // The flags are reset at the top of each row so one row's ticks never carry into the
            // next.
            for (int i = 1; i < grid1.Rows; i++)
            {
                valueRead = AuthorityEnum.None;
                valueWrite = AuthorityEnum.None;
                valueCopy = AuthorityEnum.None;
                valueAudit = AuthorityEnum.None;
                valueReAudit = AuthorityEnum.None;
                valueExe = AuthorityEnum.None;
                valueLayout = AuthorityEnum.None;

                if (grid1.Cell(i, colRead).Text.Equals("1"))
                {
                    valueRead = AuthorityEnum.Read;
                }
                if (grid1.Cell(i, colWrite).Text.Equals("1"))
                {
                    valueWrite = AuthorityEnum.Write;
                }
                if (grid1.Cell(i, colCopy).Text.Equals("1"))
                {
                    valueCopy = AuthorityEnum.Copy;
                }
                if (grid1.Cell(i, colAudit).Text.Equals("1"))
                {
                    valueAudit = AuthorityEnum.Audit;
                }
                if (grid1.Cell(i, colReAudit).Text.Equals("1"))
                {
                    valueReAudit = AuthorityEnum.ReAudit;
                }
                if (grid1.Cell(i, colExe).Text.Equals("1"))
                {
                    valueExe = AuthorityEnum.Exe;
                }
                if (grid1.Cell(i, colLayout).Text.Equals("1"))
                {
                    valueLayout = AuthorityEnum.Layout;
                }

                // For example, ticking Read and Copy gives Read | Copy. A row with nothing ticked
                // gives None and is left out of the list.
                value = valueRead | valueWrite | valueCopy | valueAudit | valueReAudit | valueExe | valueLayout;
                if (value != AuthorityEnum.None)
                {
                    ItemName = this.grid1.Cell(i, colItem).Text;
                    // The row's item name is mapped to its stored key through
                    // AuthorityManage.DicNameValue.
                    auts.Add(new Authority(AuthorityManage.DicNameValue[ItemName], value));
                }
            }

            this.buffer = AuthorityManage.GetAutsBytes(auts);
            Ins.cmd.CommandText = "update grzhb set qx=@qx where zh=@zh";
            // Ins.cmd is a shared command, so its old parameters are cleared before qx and zh are
            // bound for this update.
            Ins.cmd.Parameters.Clear();
            Ins.cmd.Parameters.AddWithValue("@qx", this.buffer);
            Ins.cmd.Parameters.AddWithValue("@zh", zh);
            Ins.cmd.ExecuteNonQuery();

            // Only an online client is sent the new bytes, as an Instruction message; an offline
            // one gets only the database copy.
            if (tcpServer.Clients[zh].IsOnline)
            {
                tcpServer.Clients[zh].Channel.PostMessage(TcpMessageType.Instruction, buffer);
            }
        }

        /// <summary>
        /// Ticks columns 1 to Cols - 2 (All through Layout, 1 to 8) in every data row and skips the
        /// item column.
        /// </summary>
        private void btn_qx_Click(object sender, EventArgs e)
        {
            grid1.AutoRedraw = false;
            for (int i = 1; i < grid1.Rows; i++)
            {
                for (int j = 1; j < grid1.Cols - 1; j++)
                {
                    grid1.Cell(i, j).Text = "1";
                }
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }

        /// <summary>
        /// Flips each cell in the same range: "1" becomes null and anything else becomes "1". All
        /// is flipped like the others, not recomputed from the flags.
        /// </summary>
        private void btn_fx_Click(object sender, EventArgs e)
        {
            grid1.AutoRedraw = false;
            for (int i = 1; i < grid1.Rows; i++)
            {
                for (int j = 1; j < grid1.Cols - 1; j++)
                {
                    if (grid1.Cell(i, j).Text.Equals("1"))
                        grid1.Cell(i, j).Text = null;
                    else
                        grid1.Cell(i, j).Text = "1";
                }
            }
            grid1.AutoRedraw = true;
            grid1.Refresh();
        }
        #endregion
    }
}
