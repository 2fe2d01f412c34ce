/*
 * Wraps a MonthCalendar for COM clients, taking every date as a string and raising DateSelected
 * and DateChanged with the selected day formatted as dd/MM/yyyy. FindDate turns input strings into
 * dates and falls back to today on empty or unreadable text, so callers never receive a parse
 * exception. Suspend_Layout and Resume_Layout let a client batch several calls such as
 * AddBoldedDates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ComVisible(true)]
    [ProgId("DNetHost.Calendrier")]
    [Guid("C035E6AE-AA63-41bf-90E8-0FA66B8F88AF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(ICalendarCOMEvents))]
    public class Calendrier : BaseDNetControl
    {
        private System.Windows.Forms.MonthCalendar monthCalendar1;
        private IContainer components;

        public Calendrier()
        {
            // The base constructor has already run its own InitializeComponent; this class
            // declares a separate method that hides it, so this call is what adds the calendar.
            InitializeComponent();
        }

        public void SetDate(string date)
        {
            monthCalendar1.SetDate(FindDate(date));
        }

        /// <summary>
        /// A show value of 0 hides the today marker and leaves TodayDate unchanged; any other value
        /// shows it and sets it from date.
        /// </summary>
        public void SetTodayDate(string date, int show)
        {
            monthCalendar1.ShowToday = show != 0;
            if (!monthCalendar1.ShowToday) return;
            monthCalendar1.TodayDate = FindDate(date);
        }

        public void SetEnable(int enable)
        {
            monthCalendar1.Enabled = enable != 0;
        }

        /// <summary>
        /// Appends to the bolded dates already present instead of replacing them. Entries are split
        /// on ';' or '|', and an empty or unreadable entry, such as the one after a trailing
        /// separator, is bolded as today. Three existing dates plus "a;b" give an array of five.
        /// </summary>
        public void AddBoldedDates(string dates)
        {
            char[] separators = new char[] { ';', '|' };
            string[] arrDates = dates.Split(separators);
            SuspendLayout();
            DateTime[] dt = new DateTime[monthCalendar1.BoldedDates.Length + arrDates.Length];
            int n = 0;
            foreach (DateTime dt1 in monthCalendar1.BoldedDates)
            {
                dt[n] = dt1;
                n++;
            }
            foreach (String dt2 in arrDates)
            {
                dt[n] = FindDate(dt2);
                n++;
            }
            monthCalendar1.BoldedDates = dt;
            ResumeLayout();
        }

        public void ClearBoldedDates()
        {
            monthCalendar1.BoldedDates = new DateTime[0];
        }

        public void Suspend_Layout()
        {
            SuspendLayout();
        }

        public void Resume_Layout(int force)
        {
            ResumeLayout(force != 0);
        }

        #region Tools
        /// <summary>
        /// Chooses the pattern by length: 6 characters is yyMMdd, 8 is yyyyMMdd, anything else
        /// dd/MM/yyyy. A null provider means the current culture, so '/' matches that culture's
        /// date separator.
        /// </summary>
        private DateTime FindDate(string date)
        {
            if (date == null || date.Length == 0) return DateTime.Today;
            string format;
            switch (date.Length)
            {
                case 6: format = "yyMMdd";
                    break;
                case 8: format = "yyyyMMdd";
                    break;
                default: format = "dd/MM/yyyy";
                    break;
            }
            DateTime dt = new DateTime();
            try
            {
                dt = DateTime.ParseExact(date, format, null);
            }
            catch (Exception)
            {
                return DateTime.Today;
            }
            return dt;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MaxSelectionCount of 1 makes SelectionStart the single day reported by both events.
        /// </summary>
        protected void InitializeComponent()
        {
            this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
            this.SuspendLayout();
            // 
            // monthCalendar1
            // 
            this.monthCalendar1.Location = new System.Drawing.Point(0, 0);
            this.monthCalendar1.Name = "monthCalendar1";
            this.monthCalendar1.TabIndex = 0;
            this.monthCalendar1.DateSelected += new DateRangeEventHandler(this.monthCalendar1_DateSelected);
            this.monthCalendar1.DateChanged += new DateRangeEventHandler(this.monthCalendar1_DateChanged);
            this.monthCalendar1.MaxSelectionCount = 1;
            // 
            // Calendrier
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.monthCalendar1);
            this.Name = "Calendrier";
            this.Size = new System.Drawing.Size(181, 155);
            this.ResumeLayout(false);
        }

        [Category("Action")]
        public event DateSelectedEventHandler DateSelected;
        protected void monthCalendar1_DateSelected(object sender, DateRangeEventArgs e)
        {
            OnDateSelected(sender, e);
        }

        protected void OnDateSelected(object sender, DateRangeEventArgs e)
        {
            if (DateSelected != null) DateSelected(monthCalendar1.SelectionStart.ToString("dd/MM/yyyy"));
        }

        [Category("Action")]
        public event DateChangedEventHandler DateChanged;
        protected void monthCalendar1_DateChanged(object sender, DateRangeEventArgs e)
        {
            OnDateChanged(sender, e);
        }

        protected void OnDateChanged(object sender, DateRangeEventArgs e)
        {
            if (DateChanged != null) DateChanged(monthCalendar1.SelectionStart.ToString("dd/MM/yyyy"));
        }
    }
}
