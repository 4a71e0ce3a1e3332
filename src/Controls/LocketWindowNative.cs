/*
 * Brings a WPF window to the front after showing it. Show displays the window and then calls Max;
 * ShowModel queues Max to run once the dialog is up and then shows the dialog. Max briefly
 * attaches the foreground window's thread input to the target window's thread so that the
 * z-order change is accepted, raises the window and detaches again. It then restores the window
 * if it is minimized and activates it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace LOCKet.Controls
{
    /// <summary>
    /// this class contains all operations using to bring window to the top
    /// </summary>
    public class LocketWindowNative
    {
        [DllImport("User32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);
        [DllImport("User32.dll", EntryPoint = "AttachThreadInput")]
        static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
        [DllImport("User32.dll", EntryPoint = "SetWindowPos")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        private void Max(Window win)
        {
            WindowInteropHelper winH = new WindowInteropHelper(win);
            // Only the thread id is needed, so the process-id out pointer is passed as zero.
            uint Window_ID = GetWindowThreadProcessId(winH.Handle, IntPtr.Zero);
            IntPtr current = GetForegroundWindow();
            uint FromID = GetWindowThreadProcessId(current, IntPtr.Zero);
            // Attach and detach are paired around SetWindowPos and must get the same two thread
            // ids.
            AttachThreadInput(FromID, Window_ID, true);
            // A zero insert-after handle places the window at the top of the z-order.
            SetWindowPos(winH.Handle, new IntPtr(0), 0, 0, 0, 0, 0X0001 | 0X0002 | 0x0040);
            AttachThreadInput(FromID, Window_ID, false);
            if (win.WindowState == WindowState.Minimized)
            { win.WindowState = WindowState.Normal; }
            win.Show();
            win.Activate();

        }

        /// <summary>
        /// if the window is a model dialog, use this function to call it 
        /// and the dialog will appear in the claret window
        /// </summary>
        /// <param name="window"></param>
        public void ShowModel(Window window)
        {
            window.Dispatcher.BeginInvoke(new Action(() => Max(window)));
            window.ShowDialog();
        }

        /// <summary>
        /// if it is a common window ,use this to make sure all porperties are fine
        /// </summary>
        /// <param name="window"></param>
        public void Show(Window window)
        {
            window.Show();
            Max(window);
        }
    }
}
