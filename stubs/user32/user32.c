/* Stand-in for user32.dll's GetActiveWindow, the one Windows function that OxFtpClient calls to
   find the owner of its progress dialog. Outside a Windows host no window is active, so it
   answers none: a null handle. Built by src/DNetHost.csproj into libuser32.so, which Mono finds
   beside DNetHost.dll. */
void *GetActiveWindow(void)
{
    return 0;
}
