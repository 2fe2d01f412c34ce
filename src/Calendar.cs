/*
 * Declares the delegates behind the controls' .NET events, and the IDispatch event interface
 * through which COM clients receive a calendar's date selection and date change, each carrying the
 * date as a string.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DNetHost
{
    [ComVisible(false)]
    public delegate void DNetEventRButtonUp(int col, string lbl, string val, string serie);
    [ComVisible(false)]
    public delegate void DNetEventBarChanged(int index);
    [ComVisible(false)]
    public delegate void DateSelectedEventHandler(string date);
    [ComVisible(false)]
    public delegate void DateChangedEventHandler(string date);

    /// <summary>
    /// Dispatch-only, so late-bound hosts can sink it; DispIds 1 and 2 fix the numbers these calls
    /// are dispatched under.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0080263F-4677-444a-898A-2D406FC7E252")]
    public interface ICalendarCOMEvents
    {
        [DispId(1)]
        void DateSelected(string date);

        [DispId(2)]
        void DateChanged(string date);
    }
}
