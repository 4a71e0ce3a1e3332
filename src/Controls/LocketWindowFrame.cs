/*
 * A borderless window whose visible shape is a rounded rectangle from y = 25 downward, joined with
 * a narrow tab from x = 21 to 69 that reaches the top edge. The shape is applied as a Win32 window
 * region once the window has loaded and its handle exists. OnWindowClipped is raised after that.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace LOCKet.Controls
{
    public class LocketWindowFrame : LocketBoardlessWindow
    {
        public delegate void WindowClippedDelegate();
        public event WindowClippedDelegate OnWindowClipped;

        private int m_WindowWidth { get; set; }
        private int m_WindowHeight { get; set; }

        public LocketWindowFrame():base("",false)
        {
            this.OnWindowClipped = null;
            SetWindowSize(265,314);
            this.Loaded += new RoutedEventHandler(OnWindowLoaded);
        }
        /// <summary>
        /// Call this before the window loads, because the region uses these stored sizes; the
        /// default is 265 by 314.
        /// </summary>
        public void SetWindowSize(int width,int height)
        {
            m_WindowWidth = width;
            m_WindowHeight = height;
            this.Width = width;
            this.Height = height;
        }

        public void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            IntPtr windowPtr = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            IntPtr mainregion = Win32GuiApi.CreateRoundRectRgn(
                0,
                25,
                m_WindowWidth,
                m_WindowHeight,
                2,
                2
            );
            IntPtr subregion = Win32GuiApi.CreateRoundRectRgn(
                21,
                0,
                69,
                100,
                2,
                2
            );

            IntPtr desregion = Win32GuiApi.CreateRectRgn(0, 0, 0, 0);
            Win32GuiApi.CombineRgn(desregion, mainregion, subregion, Win32GuiApi.RGN_OR);
            Win32GuiApi.SetWindowRgn(windowPtr, desregion, true);
            if (null != this.OnWindowClipped)
                this.OnWindowClipped();
        }
        private uint GetColorRef(Color color)
        {
            // Packs the channels as 0xAARRGGBB; for A=255, R=16, G=32 and B=48 the result is
            // 0xFF102030.
            return (uint)((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
        }
    }
}
