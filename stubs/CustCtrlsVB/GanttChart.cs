// Stand-in for CustCtrlsVB.GanttChart, the third-party Gantt chart control that
// GanttChartControl wraps and that no registry serves. Written from its callers, with only the
// members that GanttChartControl calls: it draws the bars it holds, shows a bar's tooltip on
// hover, lets the user drag a bar in time and saves what it shows as an image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace CustCtrlsVB
{
    public class GanttChart : Control
    {
        public delegate void BarChangedEventHandler(object sender, ref object barValue);

        /// <summary>
        /// Raised when the mouse is released after a bar was dragged in time.
        /// </summary>
        public event BarChangedEventHandler BarChanged;

        private readonly List<BarInformation> bars = new List<BarInformation>();
        private readonly ToolTip toolTip = new ToolTip();
        private BarInformation hoverBar;
        private BarInformation dragBar;
        private int dragStartX;
        private DateTime dragFrom;
        private DateTime dragTo;
        private string title = "";

        public GanttChart()
        {
            ToolTipText = new List<string>();
            ToolTipTextTitle = "";
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public bool AllowManualEditBar { get; set; }
        public Font DateFont { get; set; }
        public Font TimeFont { get; set; }
        public Font RowFont { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        /// <summary>
        /// The title and lines of the tooltip shown for the bar under the mouse.
        /// </summary>
        public string ToolTipTextTitle { get; set; }
        public List<string> ToolTipText { get; set; }

        public string Title
        {
            get { return title; }
            set { title = value ?? ""; Invalidate(); }
        }

        public void AddChartBar(BarInformation bar)
        {
            bars.Add(bar);
            Invalidate();
        }

        public void RemoveBars()
        {
            bars.Clear();
            hoverBar = null;
            dragBar = null;
            Invalidate();
        }

        /// <summary>
        /// Writes what the chart shows to fileName; format is png, jpeg or jpg, bmp or gif.
        /// </summary>
        public void SaveImage(string fileName, string format)
        {
            ImageFormat imageFormat;
            switch ((format ?? "").ToLowerInvariant())
            {
                case "png": imageFormat = ImageFormat.Png; break;
                case "jpeg":
                case "jpg": imageFormat = ImageFormat.Jpeg; break;
                case "bmp": imageFormat = ImageFormat.Bmp; break;
                case "gif": imageFormat = ImageFormat.Gif; break;
                default: throw new ArgumentException("Unknown image format: " + format, "format");
            }
            using (Bitmap image = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1)))
            {
                using (Graphics g = Graphics.FromImage(image))
                    Draw(g);
                image.Save(fileName, imageFormat);
            }
        }

        #region Layout

        private Font FontOrDefault(Font font)
        {
            return font ?? Font;
        }

        private List<string> Rows()
        {
            return bars.Select(b => b.RowText).Distinct().ToList();
        }

        // The header starts below the title, when there is one.
        private int HeaderTop { get { return title.Length == 0 ? 0 : Font.Height + 6; } }
        private int HeaderHeight { get { return FontOrDefault(DateFont).Height + FontOrDefault(TimeFont).Height + 6; } }
        private int RowHeight { get { return FontOrDefault(RowFont).Height + 8; } }

        private int RowLabelWidth(Graphics g)
        {
            float width = 60;
            foreach (string row in Rows())
                width = Math.Max(width, g.MeasureString(row, FontOrDefault(RowFont)).Width + 10);
            return (int)Math.Ceiling(width);
        }

        private int DateToX(DateTime date, int left)
        {
            double span = (ToDate - FromDate).Ticks;
            return left + (int)Math.Round((date - FromDate).Ticks / span * (Width - 1 - left));
        }

        /// <summary>
        /// left is where the time axis starts, rows the chart's rows in order.
        /// </summary>
        private Rectangle BarBounds(BarInformation bar, int left, List<string> rows)
        {
            int row = rows.IndexOf(bar.RowText);
            int x1 = Math.Max(left, DateToX(bar.FromTime, left));
            int x2 = Math.Min(Width - 1, DateToX(bar.ToTime, left));
            int y = HeaderTop + HeaderHeight + row * RowHeight + 3;
            return new Rectangle(x1, y, Math.Max(0, x2 - x1), RowHeight - 6);
        }

        private BarInformation BarAt(Point p)
        {
            if (FromDate >= ToDate) return null;
            int left;
            using (Graphics g = CreateGraphics())
                left = RowLabelWidth(g);
            List<string> rows = Rows();
            return bars.LastOrDefault(b => BarBounds(b, left, rows).Contains(p));
        }

        #endregion

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
            base.OnPaint(e);
        }

        private void Draw(Graphics g)
        {
            g.Clear(BackColor);
            using (Brush text = new SolidBrush(ForeColor))
            using (Pen grid = new Pen(Color.LightGray))
            {
                if (title.Length > 0)
                    g.DrawString(title, Font, text, 3, 3);
                if (FromDate >= ToDate) return;

                int left = RowLabelWidth(g);
                int top = HeaderTop + HeaderHeight;
                DrawHeader(g, text, grid, left);

                List<string> rows = Rows();
                for (int i = 0; i < rows.Count; i++)
                {
                    int y = top + i * RowHeight;
                    g.DrawString(rows[i], FontOrDefault(RowFont), text, 3, y + 4);
                    g.DrawLine(grid, 0, y + RowHeight, Width, y + RowHeight);
                }
                foreach (BarInformation bar in bars)
                {
                    Rectangle r = BarBounds(bar, left, rows);
                    using (Brush fill = new SolidBrush(bar == hoverBar ? bar.HoverColor : bar.Color))
                        g.FillRectangle(fill, r);
                    g.DrawRectangle(Pens.Gray, r);
                }
            }
        }

        /// <summary>
        /// The year or month of each column in DateFont, above one column a month (or a day, when
        /// the chart spans less than two months) in TimeFont.
        /// </summary>
        private void DrawHeader(Graphics g, Brush text, Pen grid, int left)
        {
            bool byDay = (ToDate - FromDate).TotalDays < 62;
            DateTime column = byDay ? FromDate.Date : new DateTime(FromDate.Year, FromDate.Month, 1);
            string upper = null;
            int timeTop = HeaderTop + FontOrDefault(DateFont).Height + 3;
            while (column < ToDate)
            {
                DateTime next = byDay ? column.AddDays(1) : column.AddMonths(1);
                int x = Math.Max(left, DateToX(column, left));
                string label = byDay ? column.ToString("MMMM yyyy") : column.ToString("yyyy");
                if (label != upper)
                {
                    g.DrawString(label, FontOrDefault(DateFont), text, x + 2, HeaderTop + 2);
                    upper = label;
                }
                g.DrawString(byDay ? column.Day.ToString() : column.ToString("MMM"), FontOrDefault(TimeFont), text, x + 2, timeTop);
                g.DrawLine(grid, x, timeTop, x, Height);
                column = next;
            }
            g.DrawLine(grid, 0, HeaderTop + HeaderHeight, Width, HeaderTop + HeaderHeight);
        }

        #endregion

        #region Mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!AllowManualEditBar || e.Button != MouseButtons.Left) return;
            dragBar = BarAt(e.Location);
            if (dragBar == null) return;
            dragStartX = e.X;
            dragFrom = dragBar.FromTime;
            dragTo = dragBar.ToTime;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragBar != null)
            {
                int left;
                using (Graphics g = CreateGraphics())
                    left = RowLabelWidth(g);
                TimeSpan shift = TimeSpan.FromTicks((long)((e.X - dragStartX) / (double)(Width - 1 - left) * (ToDate - FromDate).Ticks));
                dragBar.FromTime = dragFrom + shift;
                dragBar.ToTime = dragTo + shift;
                Invalidate();
                return;
            }
            BarInformation bar = BarAt(e.Location);
            if (bar == hoverBar) return;
            hoverBar = bar;
            if (bar == null)
            {
                ToolTipTextTitle = "";
                ToolTipText = new List<string>();
                toolTip.Hide(this);
            }
            else
            {
                ToolTipTextTitle = bar.ToolTipTitle;
                ToolTipText = new List<string>(bar.ToolTipText.Split('\n'));
                toolTip.ToolTipTitle = ToolTipTextTitle;
                toolTip.Show(string.Join(Environment.NewLine, ToolTipText), this, e.X + 12, e.Y + 12);
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            BarInformation bar = dragBar;
            dragBar = null;
            if (bar == null || (bar.FromTime == dragFrom && bar.ToTime == dragTo)) return;
            object barValue = bar;
            if (BarChanged != null) BarChanged(this, ref barValue);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (dragBar != null) return;
            hoverBar = null;
            toolTip.Hide(this);
            Invalidate();
        }

        #endregion
    }

    /// <summary>
    /// One bar of the chart: its row, its time span, its colours, the index the caller gave it
    /// and its tooltip.
    /// </summary>
    public class BarInformation
    {
        public BarInformation(string rowText, DateTime fromTime, DateTime toTime, Color color, Color hoverColor, int index, string toolTipTitle, string toolTipText)
        {
            RowText = rowText;
            FromTime = fromTime;
            ToTime = toTime;
            Color = color;
            HoverColor = hoverColor;
            Index = index;
            ToolTipTitle = toolTipTitle ?? "";
            ToolTipText = toolTipText ?? "";
        }

        public int Index { get; set; }
        internal string RowText { get; set; }
        internal DateTime FromTime { get; set; }
        internal DateTime ToTime { get; set; }
        internal Color Color { get; set; }
        internal Color HoverColor { get; set; }
        internal string ToolTipTitle { get; set; }
        internal string ToolTipText { get; set; }
    }
}
