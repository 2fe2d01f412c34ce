/*
 * Exposes a CustCtrlsVB.GanttChart to COM clients through string-based setters: dates go through
 * FindDate, colours through FindColor, and each AddBar call builds a BarInformation and adds it to
 * the chart. When the chart raises BarChanged, the changed bar's Index is forwarded through this
 * control's own BarChanged event. The constructor body is empty because the base constructor calls
 * the overridden InitializeComponent, which creates the chart.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using CustCtrlsVB;

namespace DNetHost
{
    [ComVisible(true)]
    [ProgId("DNetHost.GanttControl")]
    [Guid("241F2714-33C9-435a-9769-F4AB09B94DFC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IGanttCOMEvents))]
    public class GanttChartControl : BaseDNetControl
    {
        public GanttChartControl() : base() { }

        CustCtrlsVB.GanttChart ganttChart1;

        [Category("Action")]
        public event DNetEventBarChanged BarChanged;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// The chart range starts at tick zero until SetStartDate and SetEndDate are called, and
        /// manual bar editing starts switched off.
        /// </summary>
        protected override void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GanttChartControl));
            this.ganttChart1 = new CustCtrlsVB.GanttChart();
            this.SuspendLayout();
            // 
            // ganttChart1
            // 
            this.ganttChart1.AllowManualEditBar = false;
            this.ganttChart1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ganttChart1.DateFont = new System.Drawing.Font("Verdana", 8F);
            this.ganttChart1.FromDate = new System.DateTime(((long)(0)));
            this.ganttChart1.Location = new System.Drawing.Point(0, 0);
            this.ganttChart1.Name = "ganttChart1";
            this.ganttChart1.RowFont = new System.Drawing.Font("Verdana", 8F);
            this.ganttChart1.Size = new System.Drawing.Size(713, 181);
            this.ganttChart1.TabIndex = 0;
            this.ganttChart1.TimeFont = new System.Drawing.Font("Verdana", 8F);
            this.ganttChart1.ToDate = new System.DateTime(((long)(0)));
            this.ganttChart1.ToolTipText = ((System.Collections.Generic.List<string>)(resources.GetObject("ganttChart1.ToolTipText")));
            this.ganttChart1.ToolTipTextTitle = "";
            this.ganttChart1.BarChanged += new CustCtrlsVB.GanttChart.BarChangedEventHandler(this.ganttChart1_BarChanged);
            // 
            // GanttChartControl
            // 
            this.Controls.Add(this.ganttChart1);
            this.Name = "GanttChartControl";
            this.Size = new System.Drawing.Size(716, 184);
            this.ResumeLayout(false);
        }

        #region tools
        /// <summary>
        /// Accepts "#RRGGBB", where "#FF8000" gives red 255, green 128 and blue 0 with full alpha;
        /// a decimal integer, read as packed 32-bit ARGB with alpha in the top byte; or a colour
        /// name such as "Aqua".
        /// </summary>
        private Color FindColor(String color)
        {
            if (color.StartsWith("#"))
                return Color.FromArgb(int.Parse(color.Substring(1, 2), NumberStyles.HexNumber), int.Parse(color.Substring(3, 2), NumberStyles.HexNumber), int.Parse(color.Substring(5, 2), NumberStyles.HexNumber));
            else
            {
                int iColor;
                if (int.TryParse(color, out iColor))
                    return Color.FromArgb(iColor);
                else
                    return Color.FromName(color);
            }
        }

        /// <summary>
        /// Uses the same length-based patterns as Calendrier.FindDate but has no fallback, so
        /// unreadable text throws FormatException to the COM caller.
        /// </summary>
        private DateTime FindDate(String date)
        {
            String format;
            switch (date.Length)
            {
                case 6: format = "yyMMdd";
                    break;
                case 8: format = "yyyyMMdd";
                    break;
                default: format = "dd/MM/yyyy";
                    break;
            }
            return DateTime.ParseExact(date, format, null);
        }
        #endregion

        public void SetTitle(String titre)
        {
            ganttChart1.Title = titre;
        }

        public void SetStartDate(String date)
        {
            ganttChart1.FromDate = FindDate(date);
        }

        public void SetEndDate(String date)
        {
            ganttChart1.ToDate = FindDate(date);
        }

        /// <summary>
        /// index is stored on the bar and is the value that BarChanged later reports for it.
        /// </summary>
        public void AddBar(String rowText, String fromDate, String toDate, String rgbColor, String rgbHoverColor,
            int index, String tooltipTitle, String tooltipText)
        {
            DateTime from = FindDate(fromDate);
            DateTime to = FindDate(toDate);
            BarInformation bar = new BarInformation(rowText, from, to, FindColor(rgbColor), FindColor(rgbHoverColor), index, tooltipTitle, tooltipText);
            ganttChart1.AddChartBar(bar);
        }

        public void SaveAsImage(String fileName, String format)
        {
            ganttChart1.SaveImage(fileName, format);
        }

        public bool AllowManualEditBar{
            get
            {
                return ganttChart1.AllowManualEditBar;
            }
            set
            {
                ganttChart1.AllowManualEditBar = value;
            }
        }

        /// <summary>
        /// An empty background string leaves the chart's back colour unchanged.
        /// </summary>
        public void SetColors(String background, String grid)
        {
            if (background != "")
                ganttChart1.BackColor = FindColor(background);
        }

        public void SetRowFont(String familyName, int size, int bold)
        {
            // The size is in points; a bold value of 0 gives regular text and any other value
            // bold.
            ganttChart1.RowFont = new Font(familyName, size, bold == 0 ? FontStyle.Regular : FontStyle.Bold);
        }

        /// <summary>
        /// Fills the chart with a sample year range and five bars, two of which reuse an earlier
        /// row text, and switches manual editing on.
        /// </summary>
        public void Test()
        {
            SetStartDate("090101");
            SetEndDate("091231");
            AllowManualEditBar = true;
            AddBar("Row 1", "090101", "090501",	"Aqua", "Khaki",	0, "Row 1", "Row 1 Explications");
            AddBar("Row 2", "090101", "090701", "AliceBlue", "Khaki", 1, "Row 2", "Row 2 Details");
            AddBar("Row 3", "090501", "090801",	"Violet", "Khaki",	0, "Row 3", "");
            AddBar("Row 2", "091001", "091201", "AliceBlue", "Khaki", 1, "Bar 4", "Bar 4 Explications");
            AddBar("Row 1", "090801", "091101",	"Aqua", "Khaki", 1, "Bar 5", "Bar 5 détails");
        }

        public void RemoveBars()
        {
            ganttChart1.RemoveBars();
        }

        private void ganttChart1_BarChanged(object sender, ref object barValue)
        {
            OnBarChanged(ref barValue);
        }

        /// <summary>
        /// The chart passes the bar as an object, which is cast to BarInformation to read its
        /// Index.
        /// </summary>
        protected virtual void OnBarChanged(ref object barValue)
        {
            if (BarChanged != null) BarChanged(((BarInformation)barValue).Index);
        }
    }
}
