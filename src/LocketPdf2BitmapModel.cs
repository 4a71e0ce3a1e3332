/*
 * Renders a PDF file into a WPF Canvas as a vertical stack of page bitmaps. OpenPdfAsBitmap clears
 * the canvas and starts an STA background thread. That thread converts each page to a WPF
 * FixedPage, rasterizes it into a frozen RenderTargetBitmap and posts the bitmap to the UI
 * dispatcher. BitmapUIThreadTask then places each bitmap in a 1200-unit slot per page index. The
 * canvas size properties raise change notifications so a bound view can size its scroll area.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Point = System.Windows.Point;
using TallComponents.PDF.Rasterizer;
using TallComponents.PDF.Rasterizer.Configuration;
using TallComponents.PDF.Rasterizer.Diagnostics;

namespace LOCKet
{
    public class LocketPdf2BitmapModel : ViewModelBase
    {
        private Thread _work;
        private double _canvasWidth;
        private double _canvasHeight;
        private Canvas _canvas;

        public LocketPdf2BitmapModel()
        {
            CanvasHeight = 0;
            CanvasWidth = 0;
            _canvas = new Canvas();
        }

        public double CanvasWidth
        {
            get { return _canvasWidth; }
            set
            {
                _canvasWidth = value;
                RaisePropertyChangedEvent("CanvasWidth");
            }
        }

        public double CanvasHeight
        {
            get { return _canvasHeight; }
            set
            {
                _canvasHeight = value;
                RaisePropertyChangedEvent("CanvasHeight");
            }
        }

        public Canvas PdfLayer
        {
            get { return _canvas; }
            set
            {
                _canvas = value;
                RaisePropertyChangedEvent("PdfLayer");
            }
        }

        public void OpenPdfAsBitmap(string pdfPath)
        {
            OpenPdfBitmap(ConvertToWpf.AlwaysWithoutCompression, pdfPath);
        }

        private void OpenPdfBitmap(ConvertToWpf convertMode, string pdfPath)
        {
            // Existing page images are removed here, on the calling thread, which must be the
            // thread that owns the canvas.
            PdfLayer.Children.Clear();
            CanvasHeight = 0;
            CanvasWidth = 0;
            _work = new Thread(() => InBackgroundHandleNewPdf(pdfPath, convertMode, 800, 1200, 80));
            // STA is required because FixedPage and RenderTargetBitmap are WPF objects that must
            // be created on a single-threaded apartment thread.
            _work.SetApartmentState(ApartmentState.STA);
            _work.Start();
        }

        private void InBackgroundHandleNewPdf(string path, ConvertToWpf convertMode, double width, double height, int maxPages)
        {
            using (FileStream pdfStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var document = new Document(pdfStream);
                // The page count is capped by the last argument, which OpenPdfBitmap passes as 80,
                // so at most 80 pages are rendered.
                int pageCount = Math.Min(document.Pages.Count, maxPages);
                // Both sizes are set only while they are still zero, as OpenPdfBitmap leaves them for
                // each document; for 3 pages the height is 3600, one 1200-unit slot per page.
                if ((0 == CanvasHeight) && (pageCount > 0))
                    CanvasHeight = 1200 * pageCount;
                if ((0 == CanvasWidth) && (pageCount > 0))
                    CanvasWidth = document.Pages[0].Width;

                // A thread that is no longer _work belongs to a document since replaced, so it stops.
                for (int pageNr = 0; pageNr < pageCount && _work == Thread.CurrentThread; pageNr++)
                {
                    TallComponents.PDF.Rasterizer.Page page = document.Pages[pageNr];

                    // convert page to WPF fixed  page 

                    RenderSettings renderSettings = new RenderSettings();
                    ConvertToWpfOptions convertToWpfOptions = new ConvertToWpfOptions();
                    TallComponents.PDF.Rasterizer.Diagnostics.Summary summary = new TallComponents.PDF.Rasterizer.Diagnostics.Summary();
                    convertToWpfOptions.ConvertToImages = (ConvertToWpf.AlwaysWithoutCompression == convertMode);
                    FixedPage fixedPage = page.ConvertToWpf(renderSettings, convertToWpfOptions, summary);

                    // rasterize WPF fixed page content to bitmap

                    RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
                    ContainerVisual cv = new ContainerVisual();
                    cv.Transform = new ScaleTransform(1.5, 1.5);
                    cv.Children.Add(fixedPage);
                    bitmap.Render(fixedPage);
                    // Freezing makes the bitmap read-only so the UI thread, which did not create
                    // it, can use it.
                    bitmap.Freeze();

                    // Percentage of pages done; for page index 1 of 4 it is (2*100)/4 = 50.
                    int progress = ((pageNr + 1) * 100) / pageCount;
                    GUIThreadDelegate updateUI_delegate = BitmapUIThreadTask;
                    // BeginInvoke queues the placement at Background priority without waiting, so
                    // rendering continues while the UI adds earlier pages.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, updateUI_delegate, bitmap, pageNr, progress, Thread.CurrentThread);
                }
            }
        }

        private delegate void GUIThreadDelegate(RenderTargetBitmap bitmap, int pageNr, int progress, Thread work);
        
        /// <summary>
        /// Runs on the UI thread and places the bitmap unscaled at a top of 1200 times the page
        /// index, for example 2400 for index 2, matching the 1200-pixel bitmap height. A page
        /// queued by the thread of a document since replaced is dropped.
        /// </summary>
        public void BitmapUIThreadTask(RenderTargetBitmap bitmap, int pageNr, int progress, Thread work)
        {
            if (work != _work)
                return;
            Image bitmapImage = new Image { Source = bitmap, Stretch = Stretch.None };
            Canvas.SetLeft(bitmapImage, 0);
            Canvas.SetTop(bitmapImage, 1200 * pageNr);
            PdfLayer.Children.Add(bitmapImage);

            // A Bisque outline of the same pixel size marks the page bounds over the image.
            System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle() { Width = bitmap.PixelWidth, Height = bitmap.PixelHeight, Stroke = new SolidColorBrush(Colors.Bisque) };
            Canvas.SetLeft(rect, 0);
            Canvas.SetTop(rect, 1200 * pageNr);
            PdfLayer.Children.Add(rect);
        }
    }

}
