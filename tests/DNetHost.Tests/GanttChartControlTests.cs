/*
 * Renders a GanttChartControl to PNG and reads the pixels back to check that bars land in their
 * colour, row and date span, follow a mouse drag only when editing is allowed, and that a
 * malformed date is rejected. Chart builds a control spanning 2009, Image snapshots it, Find and
 * Middle locate a colour's bounding box and its centre, and Mouse feeds events to the inner chart;
 * each test builds, snapshots, measures, acts and snapshots again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DNetHost;
using Xunit;

namespace DNetHost.Tests
{
    public class GanttChartControlTests
    {
        private static GanttChartControl Chart()
        {
            GanttChartControl gantt = new GanttChartControl();
            gantt.SetStartDate("090101");
            gantt.SetEndDate("20091231");
            return gantt;
        }

        private static Bitmap Image(GanttChartControl gantt)
        {
            string file = Path.GetTempFileName();
            gantt.SaveAsImage(file, "PNG");
            // Copying into a second Bitmap releases the file held by the one loaded from it, so
            // the temporary file can be deleted before returning.
            using (Bitmap saved = new Bitmap(file))
            {
                Bitmap image = new Bitmap(saved);
                File.Delete(file);
                return image;
            }
        }

        /// <summary>
        /// The box of the pixels of that colour, or an empty one.
        /// </summary>
        private static Rectangle Find(Bitmap image, Color color)
        {
            // Scans every pixel for an exact ARGB match; right stays -1 when none matches, which
            // yields Rectangle.Empty. Right and bottom are exclusive, so matches in columns 3 to 5
            // give Left 3, Right 6 and Width 3.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y).ToArgb() == color.ToArgb())
                    {
                        left = Math.Min(left, x); top = Math.Min(top, y);
                        right = Math.Max(right, x); bottom = Math.Max(bottom, y);
                    }
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        private static Point Middle(Rectangle r)
        {
            // Integer halves round down: a box at (10, 20) of size 7 by 4 gives (13, 22).
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        [Fact]
        public void BarsAreDrawnInTheirColourRowAndTimeThenRemoved()
        {
            using (GanttChartControl gantt = Chart())
            {
                // Dates come in three forms, and colours as hex, a decimal ARGB value and a name;
                // the test then looks for Red, Lime and Blue pixels, so each form must give that
                // exact colour.
                gantt.AddBar("A", "090101", "30/06/2009", "#FF0000", "Khaki", 0, "", "");
                gantt.AddBar("B", "20090701", "091231", "-16711936", "Khaki", 1, "", "");
                gantt.AddBar("A", "091001", "091231", "Blue", "Khaki", 2, "", "");
                Rectangle red, green, blue;
                using (Bitmap image = Image(gantt))
                {
                    red = Find(image, Color.Red);
                    green = Find(image, Color.Lime);
                    blue = Find(image, Color.Blue);
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(Middle(red).X, Middle(red).Y).ToArgb());
                    Assert.Equal(Color.Lime.ToArgb(), image.GetPixel(Middle(green).X, Middle(green).Y).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(Middle(blue).X, Middle(blue).Y).ToArgb());
                }
                Assert.True(red.Right <= green.Left && red.Bottom <= green.Top, "B starts where A ends, one row down");
                // Rows follow the bar name: the third bar is also named A, so it shares the first
                // bar's top, and starting in October it overlaps B's span.
                Assert.True(green.Right > blue.Left && blue.Top == red.Top, "the third bar is on row A, in the autumn");

                gantt.RemoveBars();
                using (Bitmap image = Image(gantt))
                    Assert.Equal(Rectangle.Empty, Find(image, Color.Red));
            }
        }

        private static void Mouse(Control control, string what, Point p)
        {
            // OnMouseMove, OnMouseDown and the others are protected on Control, so reflection
            // calls them directly with a left-button event at the point, with no real input.
            typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DraggingABarRaisesBarChangedOnlyWhenEditingIsAllowed(bool allow)
        {
            using (GanttChartControl gantt = Chart())
            using (Form form = new Form())
            {
                // Showing the control in a form gives it a handle and a laid-out size, which the
                // drag's hit testing relies on.
                form.Controls.Add(gantt);
                form.Show();
                gantt.AddBar("A", "090101", "090301", "#FF0000", "Khaki", 5, "", "");
                gantt.AddBar("B", "090101", "090301", "#0000FF", "Khaki", 9, "", "");
                gantt.AllowManualEditBar = allow;
                List<int> changed = new List<int>();
                // The handler receives the integer passed to AddBar before the two empty strings,
                // so dragging B, which was added with 9, must report one 9 and nothing else.
                gantt.BarChanged += i => changed.Add(i);
                Point start;
                using (Bitmap image = Image(gantt))
                    start = Middle(Find(image, Color.Blue));

                Control chart = gantt.Controls[0];
                Mouse(chart, "Move", start);
                Mouse(chart, "Down", start);
                Mouse(chart, "Move", new Point(start.X + 100, start.Y));
                Mouse(chart, "Up", new Point(start.X + 100, start.Y));

                Mouse(chart, "Leave", new Point(start.X + 100, start.Y));

                Point moved;
                using (Bitmap image = Image(gantt))
                    moved = Middle(Find(image, Color.Blue));
                if (allow)
                {
                    Assert.Equal(new[] { 9 }, changed);
                    // The bar must follow the 100-pixel drag to within five pixels either way.
                    Assert.InRange(moved.X - start.X, 95, 105);
                }
                else
                {
                    Assert.Empty(changed);
                    Assert.Equal(start, moved);
                }
            }
        }

        [Fact]
        public void UnparsableDateMakesAddBarThrow()
        {
            // Only the end date is in an accepted form here, so the FormatException comes from the
            // dashed start date.
            using (GanttChartControl gantt = Chart())
                Assert.Throws<FormatException>(() => gantt.AddBar("A", "2009-01-01", "090301", "Red", "Khaki", 0, "", ""));
        }
    }
}
