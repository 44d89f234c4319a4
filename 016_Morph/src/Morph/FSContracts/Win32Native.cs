namespace Morph.FSContracts
{
    /// <summary>
    /// Win32 window message numbers (winuser.h) for code that hooks a window procedure.
    /// </summary>
    public static class Win32Native
    {
        /// <summary>Sent to the first window of the clipboard viewer chain when the clipboard content changes.</summary>
        public const int WM_DRAWCLIPBOARD = 0x0308;

        /// <summary>Sent to the first window of the clipboard viewer chain when a window leaves the chain.</summary>
        public const int WM_CHANGECBCHAIN = 0x030D;
    }
}
