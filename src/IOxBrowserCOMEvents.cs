/*
 * Lets COM clients of the browser control receive a parameterless DocumentCompleted notification
 * as DispId 1, next to the matching .NET delegate.
 */
using System.Runtime.InteropServices;

namespace DNetHost
{
    [ComVisible(false)]
    public delegate void DocumentCompletedEventHandler();

    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("331CABEC-99BB-4667-B79B-F7A9B4EBB2D2")]
    public interface IOxBrowserCOMEvents
    {
        [DispId(1)]
        void DocumentCompleted();
    }
}
