/*
 * P/Invoke declarations for the User32 clipboard viewer chain: joining it, leaving it and sending
 * messages on to another window.
 */
namespace LOCKet.Interop
{
  using System;
  using System.Runtime.InteropServices;

  internal static class ClipboardNativeMethods
  {
    /// <summary>
    /// Returns the handle of the next viewer in the chain, which the caller keeps so it can forward
    /// messages and later leave the chain.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "SetClipboardViewer", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

    /// <summary>
    /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("User32.dll", EntryPoint = "ChangeClipboardChain", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

    [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
  }
}
