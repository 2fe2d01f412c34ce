/*
 * Defines the IDispatch events a Gantt control raises to COM clients: a changed bar index as
 * DispId 1, and a right-click with column, label, value and series as DispId 2.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DNetHost
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7B25352E-57AF-45a9-85A7-9D8E466AFB17")]
    public interface IGanttCOMEvents
    {
        [DispId(1)]
        void BarChanged(int index);

        [DispId(2)]
        void RButtonUp(int col, string lbl, string val, string serie);
    }

}
