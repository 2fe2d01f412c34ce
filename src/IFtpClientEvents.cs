/*
 * Pairs a .NET message delegate with an IDispatch event interface through which COM clients
 * receive FTP text messages as DispId 1.
 */
using System;
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ComVisible(false)]
    public delegate void MessageEventHandler(object sender, string text);

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("92B0D7E5-9D39-4BE5-B754-EF872A30DE6F")]
    public interface IFtpClientEvents
    {
        [DispId(1)]
        void FtpMessage(string text);
    }
}
