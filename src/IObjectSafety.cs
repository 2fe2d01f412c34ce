/*
 * Imports the standard ActiveX IObjectSafety interface under its registered IID, so a control can
 * report and accept scripting-safety options; PreserveSig keeps the HRESULTs as int returns.
 */
using System;
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        int GetInterfaceSafetyOptions(ref Guid riid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        [PreserveSig]
        int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
