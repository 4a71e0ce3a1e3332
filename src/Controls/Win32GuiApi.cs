/*
 * Declares Win32 constants and imports for changing a window's style bits, clipping the window to
 * a region and making it translucent. A style is read with GetWindowLong, its bits are changed,
 * and it is written back with SetWindowLong. Regions are built with the gdi32 creators, merged by
 * CombineRgn using an RGN_ mode, and applied with SetWindowRgn. SetLayeredWindowAttributes needs
 * WS_EX_LAYERED in the extended style first.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace LOCKet.Controls
{
    /// <summary>
    /// it uses to change the window's behavier
    /// </summary>
    public class Win32GuiApi
    {
        public const long WS_CAPTION = 0x00C00000L;

        // 扩展窗口风格 
        public const long WS_EX_LAYERED = 0x00080000L;
        /// <summary>
        /// LWA_ flags are ORed into dwFlags: LWA_ALPHA applies bAlpha, and LWA_COLORKEY makes the
        /// crKey colour transparent.
        /// </summary>
        public const long LWA_ALPHA = 0x00000002L;
        public const long LWA_COLORKEY = 0x00000001L;
        public const long WS_THICKFRAME = 0x00040000L;
        public const long WS_MINIMIZE = 0x20000000L;
        public const long WS_MAXIMIZE = 0x01000000L;
        /// <summary>
        /// Shares its bit value with WS_EX_LAYERED, but the two live in different words, read
        /// through GWL_STYLE and GWL_EXSTYLE.
        /// </summary>
        public const long WS_SYSMENU = 0x00080000L;

        public const int GWL_STYLE = (-16);
        public const int GWL_EXSTYLE = (-20);
        public const int RGN_AND = 1;
        public const int RGN_OR = 2;
        public const int RGN_XOR = 3;
        public const int RGN_DIFF = 4;
        public const int RGN_COPY = 5;

        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        public static extern void SetWindowLong(IntPtr handle, int oldStyle, int newStyle);

        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        public static extern int GetWindowLong(IntPtr handle, int style);

        /// <summary>
        /// After a successful call the system owns the region handle, so the caller must not delete
        /// or reuse it.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetWindowRgn")]
        public static extern int SetWindowRgn(IntPtr handle, IntPtr handleRegion, bool regraw);

        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        public static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2,
                              int width, int height);

        [DllImport("gdi32.dll", EntryPoint = "CreateRectRgn")]
        public static extern IntPtr CreateRectRgn(
                                    int nLeftRect, // x-coordinate of upper-left corner
                                    int nTopRect, // y-coordinate of upper-left corner
                                    int nRightRect, // x-coordinate of lower-right corner
                                    int nBottomRect // y-coordinate of lower-right corner
                                   );

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreatePolygonRgn(System.Drawing.Point[] lppt, int cPoints, int fnPolyFillMode);

        /// <summary>
        /// hrgnDest must already be a region handle, and it is overwritten with the combination of
        /// the two sources.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CombineRgn")]
        public static extern int CombineRgn(IntPtr hrgnDest, IntPtr hrgnSrc1, IntPtr hrgnSrc2, int fnCombineMode);

        [DllImport("User32.dll", EntryPoint = "SetLayeredWindowAttributes")]
        public static extern bool SetLayeredWindowAttributes(IntPtr hwnd, uint crKey, byte bAlpha, uint dwFlags);
    }
}
