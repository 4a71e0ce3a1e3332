/*
 * Registers a key combination as a system hot key for a window. The registration is made once the
 * window has a handle (at once, or on SourceInitialized) and removed when the window closes.
 * WM_HOTKEY for that registration raises HotKeyPressed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace LOCKet
{
    public class LocketHotKey
    {
        private const int WM_HOTKEY = 0x0312;

        // Ids of hot keys registered by an application must lie in 0x0000-0xBFFF.
        private static int _nextId = 0x0100;

        private readonly int _id;
        private readonly Window _window;
        private IntPtr _handle;
        private HwndSource _source;
        private bool _registered;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public event Action<LocketHotKey> HotKeyPressed;

        public ModifierKeys Modifiers { get; private set; }

        public Key Key { get; private set; }

        public LocketHotKey(ModifierKeys modifiers, Key key, Window window)
        {
            Modifiers = modifiers;
            Key = key;
            _window = window;
            _id = _nextId++;

            if (IntPtr.Zero == new WindowInteropHelper(window).Handle)
                window.SourceInitialized += (s, e) => Register();
            else
                Register();
            window.Closed += (s, e) => Unregister();
        }

        /// <summary>
        /// ModifierKeys Alt, Control, Shift and Windows have the values of MOD_ALT, MOD_CONTROL,
        /// MOD_SHIFT and MOD_WIN, so they are passed on unchanged.
        /// </summary>
        private void Register()
        {
            _handle = new WindowInteropHelper(_window).Handle;
            _source = HwndSource.FromHwnd(_handle);
            _source.AddHook(WndProc);
            _registered = RegisterHotKey(_handle, _id, (uint)Modifiers, (uint)KeyInterop.VirtualKeyFromKey(Key));
        }

        private void Unregister()
        {
            if (null == _source)
                return;
            if (_registered)
                UnregisterHotKey(_handle, _id);
            _registered = false;
            _source.RemoveHook(WndProc);
            _source = null;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (WM_HOTKEY == msg && _id == wParam.ToInt32())
            {
                Action<LocketHotKey> handler = HotKeyPressed;
                if (handler != null)
                    handler(this);
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
