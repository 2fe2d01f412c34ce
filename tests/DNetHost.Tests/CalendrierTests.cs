/*
 * Checks that SetDate accepts several date forms, reports the result in DateChanged and falls back
 * to today on bad input, and that bolded dates append, split on separators and clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DNetHost;
using Xunit;

namespace DNetHost.Tests
{
    public class CalendrierTests
    {
        public CalendrierTests()
        {
            // xUnit builds a new instance for each test, so the invariant culture is set before
            // every test and the results do not depend on the machine's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static MonthCalendar CalendarOf(Calendrier calendrier)
        {
            // The MonthCalendar is expected to be the first child control of Calendrier.
            return (MonthCalendar)calendrier.Controls[0];
        }

        /// <summary>
        /// The forms yyMMdd, yyyyMMdd and dd/MM/yyyy all give 1 May 2009, and DateChanged reports
        /// it back as dd/MM/yyyy.
        /// </summary>
        [Theory]
        [InlineData("090501")]
        [InlineData("20090501")]
        [InlineData("01/05/2009")]
        public void SetDateReachesTheCalendarAndComesBackInDateChanged(string date)
        {
            using (Calendrier calendrier = new Calendrier())
            {
                List<string> changed = new List<string>();
                calendrier.DateChanged += d => changed.Add(d);
                calendrier.SetDate(date);
                Assert.Equal(new DateTime(2009, 5, 1), CalendarOf(calendrier).SelectionStart);
                Assert.Equal("01/05/2009", changed.Last());
            }
        }

        [Fact]
        public void UnparsableDateGivesToday()
        {
            using (Calendrier calendrier = new Calendrier())
            {
                calendrier.SetDate("20090501");
                // A string that cannot be parsed replaces the earlier selection with today rather
                // than leaving the selection unchanged.
                calendrier.SetDate("not a date");
                Assert.Equal(DateTime.Today, CalendarOf(calendrier).SelectionStart);
            }
        }

        [Fact]
        public void BoldedDatesAppendSplitAndClear()
        {
            using (Calendrier calendrier = new Calendrier())
            {
                calendrier.AddBoldedDates("090501");
                calendrier.AddBoldedDates("20090502;03/05/2009|");
                // The second call appends to the first. Its string splits on both ';' and '|', and
                // the empty piece after the trailing '|' becomes today, the fourth expected date.
                Assert.Equal(new[] { new DateTime(2009, 5, 1), new DateTime(2009, 5, 2), new DateTime(2009, 5, 3), DateTime.Today },
                    CalendarOf(calendrier).BoldedDates);
                calendrier.ClearBoldedDates();
                Assert.Empty(CalendarOf(calendrier).BoldedDates);
            }
        }
    }
}
