// 替身：代替商业表格控件 FlexCell，只写设置权限窗体用到的成员.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FlexCell
{
    public enum CellTypeEnum { TextBox, CheckBox }

    public enum ResizeEnum { None, Columns }

    public enum BorderStyleEnum { None, Raised3D }

    public enum SelectionModeEnum { Free }

    /// <summary>
    /// 表格：第0行是列标题，第0列是行号；复选框单元格的文字为"1"时打勾.
    /// </summary>
    public class Grid : ScrollableControl
    {
        /// <summary>
        /// Here every column is 80 pixels wide and every row 20 pixels high, and MouseRow and
        /// MouseCol are worked out from these sizes; FlexCell's Grid lets widths and heights be set
        /// per column and per row.
        /// </summary>
        private const int CellWidth = 80;
        private const int CellHeight = 20;

        private int rows = 1;
        private int cols = 1;
        private bool autoRedraw = true;
        private Dictionary<Point, Cell> cells = new Dictionary<Point, Cell>();
        private Dictionary<int, Column> columns = new Dictionary<int, Column>();

        public Grid()
        {
            AutoScroll = true;
            BackColor = Color.White;
        }

        public int Rows
        {
            get { return rows; }
            set { rows = value; Redraw(); }
        }

        public int Cols
        {
            get { return cols; }
            set { cols = value; Redraw(); }
        }

        /// <summary>
        /// 为false时暂停重画.
        /// </summary>
        public bool AutoRedraw
        {
            get { return autoRedraw; }
            set { autoRedraw = value; Redraw(); }
        }

        /// <summary>
        /// 最后一次鼠标点击所在的行.
        /// </summary>
        public int MouseRow { get; private set; }

        /// <summary>
        /// 最后一次鼠标点击所在的列.
        /// </summary>
        public int MouseCol { get; private set; }

        /// <summary>
        /// The stub only stores these settings. Apart from DefaultFont, GridColor, the check images
        /// and DisplayRowNumber, which OnPaint uses, they change nothing in how it draws or
        /// responds, whereas FlexCell's Grid acts on them.
        /// </summary>
        public ResizeEnum AllowUserResizing { get; set; }
        public bool BoldFixedCell { get; set; }
        public BorderStyleEnum BorderStyle { get; set; }
        public Bitmap CheckedImage { get; set; }
        public Bitmap UncheckedImage { get; set; }
        public new Font DefaultFont { get; set; }
        public bool DisplayFocusRect { get; set; }
        public bool DisplayRowArrow { get; set; }
        public bool DisplayRowNumber { get; set; }
        public bool ExtendLastCol { get; set; }
        public Color GridColor { get; set; }
        public bool MultiSelect { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }
        public bool ShowResizeTip { get; set; }

        public Column Column(int col)
        {
            Column column;
            if (!columns.TryGetValue(col, out column))
            {
                column = new Column();
                columns.Add(col, column);
            }
            return column;
        }

        public Cell Cell(int row, int col)
        {
            Cell cell;
            if (!cells.TryGetValue(new Point(col, row), out cell))
            {
                cell = new Cell(this);
                cells.Add(new Point(col, row), cell);
            }
            return cell;
        }

        /// <summary>
        /// 单元格区域，超出现有行数的部分不算.
        /// </summary>
        public Range Range(int firstRow, int firstCol, int lastRow, int lastCol)
        {
            List<Cell> range = new List<Cell>();
            for (int row = firstRow; row <= lastRow && row < rows; row++)
            {
                for (int col = firstCol; col <= lastCol && col < cols; col++)
                {
                    range.Add(Cell(row, col));
                }
            }
            return new Range(range);
        }

        internal void Redraw()
        {
            if (autoRedraw)
            {
                AutoScrollMinSize = new Size(cols * CellWidth, rows * CellHeight);
                Invalidate();
            }
        }

        /// <summary>
        /// 先引发 MouseClick，再切换复选框单元格；锁定的列不变.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            MouseCol = (e.X - AutoScrollPosition.X) / CellWidth;
            MouseRow = (e.Y - AutoScrollPosition.Y) / CellHeight;
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left && MouseRow >= 1 && MouseRow < rows && MouseCol >= 1 && MouseCol < cols
                && Column(MouseCol).CellType == CellTypeEnum.CheckBox && !Column(MouseCol).Locked)
            {
                Cell cell = Cell(MouseRow, MouseCol);
                cell.Text = cell.Text == "1" ? "" : "1";
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Font font = DefaultFont ?? Font;
            using (Pen pen = new Pen(GridColor))
            using (Font boldFont = new Font(font, FontStyle.Bold))
            {
                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < cols; col++)
                    {
                        Rectangle rect = new Rectangle(col * CellWidth + AutoScrollPosition.X, row * CellHeight + AutoScrollPosition.Y, CellWidth, CellHeight);
                        Cell cell = Cell(row, col);
                        bool isFixed = row == 0 || col == 0;
                        Color back = isFixed ? SystemColors.Control : cell.BackColor;
                        if (!back.IsEmpty)
                        {
                            using (Brush brush = new SolidBrush(back))
                            {
                                e.Graphics.FillRectangle(brush, rect);
                            }
                        }
                        e.Graphics.DrawRectangle(pen, rect);
                        Bitmap image = cell.Text == "1" ? CheckedImage : UncheckedImage;
                        if (!isFixed && Column(col).CellType == CellTypeEnum.CheckBox)
                        {
                            if (image != null)
                            {
                                e.Graphics.DrawImage(image, rect.X + (CellWidth - image.Width) / 2, rect.Y + (CellHeight - image.Height) / 2);
                            }
                            continue;
                        }
                        string text = col == 0 && row > 0 && DisplayRowNumber ? row.ToString() : cell.Text;
                        Color fore = cell.ForeColor.IsEmpty ? ForeColor : cell.ForeColor;
                        TextRenderer.DrawText(e.Graphics, text, cell.FontBold ? boldFont : font, rect, fore);
                    }
                }
            }
        }
    }

    public class Column
    {
        public bool Locked { get; set; }
        public CellTypeEnum CellType { get; set; }
    }

    public class Cell
    {
        private Grid grid;
        private string text = "";
        private Color foreColor;
        private Color backColor;
        private bool fontBold;

        internal Cell(Grid grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// 单元格文字，空单元格为""，设为null也得到"".
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? ""; grid.Redraw(); }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; grid.Redraw(); }
        }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; grid.Redraw(); }
        }

        public bool FontBold
        {
            get { return fontBold; }
            set { fontBold = value; grid.Redraw(); }
        }
    }

    public class Range
    {
        private List<Cell> cells;

        internal Range(List<Cell> cells)
        {
            this.cells = cells;
        }

        public Color ForeColor
        {
            set { foreach (Cell cell in cells) cell.ForeColor = value; }
        }

        public Color BackColor
        {
            set { foreach (Cell cell in cells) cell.BackColor = value; }
        }

        public bool FontBold
        {
            set { foreach (Cell cell in cells) cell.FontBold = value; }
        }
    }
}
