/*
 * An Image that plays an animated GIF held in a System.Drawing.Bitmap. ImageAnimator moves the
 * bitmap's active frame on its own timer thread and reports each change; the handler goes through
 * the dispatcher, copies the current frame into a BitmapSource and shows it. The animation stops
 * when the control is unloaded.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace LOCKet.Controls
{
    public class AnimatedGIFControl : System.Windows.Controls.Image
    {
        private Bitmap _bitmap;
        private bool _isAnimating;

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public AnimatedGIFControl()
        {
            Unloaded += (s, e) => StopAnimate();
        }

        /// <summary>
        /// Shows the first frame of the bitmap; StartAnimate then plays it.
        /// </summary>
        public void SetBitMap(Bitmap bitmap)
        {
            StopAnimate();
            _bitmap = bitmap;
            Source = GetBitmapSource();
        }

        public void StartAnimate()
        {
            if (null == _bitmap || _isAnimating)
                return;
            ImageAnimator.Animate(_bitmap, OnFrameChanged);
            _isAnimating = true;
        }

        public void StopAnimate()
        {
            if (!_isAnimating)
                return;
            ImageAnimator.StopAnimate(_bitmap, OnFrameChanged);
            _isAnimating = false;
        }

        /// <summary>
        /// Raised on the animator's thread, so the frame is shown through the dispatcher.
        /// </summary>
        private void OnFrameChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowCurrentFrame));
        }

        private void ShowCurrentFrame()
        {
            if (!_isAnimating)
                return;
            ImageAnimator.UpdateFrames(_bitmap);
            Source = GetBitmapSource();
        }

        /// <summary>
        /// Copies the bitmap's active frame into a frozen BitmapSource; the GDI bitmap handle is
        /// deleted right after the copy.
        /// </summary>
        private BitmapSource GetBitmapSource()
        {
            IntPtr handle = _bitmap.GetHbitmap();
            try
            {
                BitmapSource source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                DeleteObject(handle);
            }
        }
    }
}
