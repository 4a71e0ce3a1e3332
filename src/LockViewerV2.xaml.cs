/*
 * Shows one file in a viewer window, and the file's content type picks the control. PDF pages are
 * converted to WPF fixed documents one page at a time. Office files go through an XPS conversion,
 * text and XML each get their own viewer, and still or animated images can be panned, zoomed and
 * rotated through the transform groups on their elements. The constructor sets up bindings, the
 * encoding list and an Alt+A hotkey, then SetDocument dispatches on CurrentDocType, removes the
 * file from disk when it is no longer needed and calls StopProgress. Once loaded, the window joins
 * the clipboard viewer chain, and while it is active, clipboard changes and the hotkey overwrite
 * the clipboard with a notice string. Closing the window leaves the chain and deletes the files
 * still on disk.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Xml;
using LOCKet.Controls;
using LOCKet.Files;
using TallComponents.PDF.Rasterizer;
using TallComponents.PDF.Rasterizer.Configuration;
using TallComponents.PDF.Rasterizer.Diagnostics;
using TallComponents.PDF.Rasterizer.Fonts;
using Thread = System.Threading.Thread;
using Window = System.Windows.Window;

namespace LOCKet
{
    /// <summary>
    /// LockViewer.xaml 的交互逻辑
    /// </summary>
    public partial class LocketViewer : INotifyPropertyChanged
    {
        #region private value
        // clipboard chain message ids
        private const int WM_DRAWCLIPBOARD = 0x0308;

        /// <summary>
        /// Sent when a window leaves the clipboard viewer chain; WndProc uses it to keep
        /// _hWndNextViewer pointing at a window that is still in the chain.
        /// </summary>
        private const int WM_CHANGECBCHAIN = 0x030D;

        //windows message hook
        private IntPtr _hWndNextViewer;

        /// <summary>
        /// Set by CreateHook and reused by FreeHook, so FreeHook depends on CreateHook having run
        /// first.
        /// </summary>
        private HwndSource _hWndSource;

        //register alt hotkey
        private LocketHotKey _localHotKey;

        //if it's a pdf/office file, document is used to manage displaying the per screen.
        private Document document = null;

        // current doc display state
        private SnapState currentState = SnapState.Normal;
        // all page count
        private int _allPage = 0;

        // current doc page
        private int _currentpage = 1;

        // selected encoding
        private string _selectedEncoding;

        // current text encoding
        private string _fEncoding;

        // current doc content, for encoding
        private string _fileContent = string.Empty;

        // bytes of the text file, decoded again when another encoding is chosen
        private byte[] _fileBytes;

        /// <summary>
        /// Shortened caption built in SetDocument; My_Button_Clicked puts it back whenever the
        /// window returns to the normal state.
        /// </summary>
        private string _fileTitle = string.Empty;

        // current doc type
        private DocType _locDocType;

        //flowdocument
        private FlowDocument _mDoc;

        /// <summary>
        /// True only while the left Ctrl key is held: LocketViewer_KeyDown sets it,
        /// LocketViewer_KeyUp clears it, and OnImgMouseWheel zooms only while it is set.
        /// </summary>
        private bool _mouseWheelCtrl;

        /// <summary>
        /// Path of the file being shown. GetMorePdfPage reopens it for every further PDF page, so
        /// it must stay on disk until the last page is converted; OnClosedWindows deletes it.
        /// </summary>
        private string _oFilePath;

        // file 
        private LocketFile _pFile;

        /// <summary>
        /// Backing field for IsLoading, which is true only while GetMorePdfPage converts another
        /// page.
        /// </summary>
        private bool _isLoading;

        //current system type,for all UI display
        private SysType _sType;

        /// <summary>
        /// Backing field for IsBusy, true from the constructor until StopProgress runs at the end
        /// of SetDocument.
        /// </summary>
        private bool _isBusy;

        private ReaderWriterLock xpsLock = new ReaderWriterLock();

        /// <summary>
        /// Sequence given to PdfViewer. Each DocumentReference holds one converted chunk of the
        /// PDF, and GetMorePdfPage and Text_OnPageUnChanged treat References.Count as the number of
        /// pages converted so far.
        /// </summary>
        private FixedDocumentSequence xpsSeqDoc = new FixedDocumentSequence();

        // x,y are for mouse-pointed Point
        private Point xPoint, xPointImg;

        // the xps document converted from the office file
        private XpsDocument xpsdocument;

        #endregion
        #region Public Property

        /// <summary>
        /// Name part of the file path; SetDocument shortens it into the window caption.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Raises a change notice so bindings that depend on the Windows type refresh; the
        /// constructor fills it from LocketDataCenter.
        /// </summary>
        public SysType OsType
        {
            get
            {
                return _sType;
            }
            set
            {
                _sType = value;
                OnPropertyChanged("OsType");
            }
        }

        /// <summary>
        /// Replaced once in CreateEncodings; its private setter keeps outside code from swapping
        /// the list that the encoding ComboBox binds to.
        /// </summary>
        public LocketEncodingModel EncodingsViewModel { get; private set; }

        // binding the home command
        public ICommand GoToHomeCommand { get; private set; }

        // current imageUrl
        public string ImageUrl
        {
            get
            {
                return _mImgUrl;
            }
            set
            {
                _mImgUrl = value;
                OnPropertyChanged("ImageUrl");
            }
        }

        // current imageUrl
        public string GifImageUrl
        {
            get
            {
                return _gifUrl;
            }
            set
            {
                _gifUrl = value;
                OnPropertyChanged("ImageUrl");
            }
        }

        /// <summary>
        /// Backing field for ImageUrl; it holds the renamed copy or the original image path chosen
        /// in InitImgDoc.
        /// </summary>
        private string _mImgUrl;

        /// <summary>
        /// Backing field for GifImageUrl; OnClosedWindows deletes the file it names if that file
        /// still exists.
        /// </summary>
        private string _gifUrl;
        // current show document page
        public int CurrentDocPage
        {
            get
            {
                return _currentpage;
            }
            set
            {
                _currentpage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        // current show document page
        private int CurrentDocMasterPage { get; set; }
        // current show document page
        public int TotalPages
        {
            get
            {
                return _allPage;
            }
            set
            {
                _allPage = value;
                OnPropertyChanged("TotalPages");
            }
        }

        // current open file doc type
        public DocType CurrentDocType
        {
            get
            {
                return _locDocType;
            }
            set
            {
                _locDocType = value;
                OnPropertyChanged("CurrentDocType");
            }
        }

        // current document for text doc type
        public FlowDocument TextDocument
        {
            get
            {
                return _mDoc;
            }
            set
            {
                _mDoc = value;
                OnPropertyChanged("TextDocument");
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how busy state is stored; each set raises "IsBusy" for
        /// the bound indicator.
        /// </summary>
        public virtual bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Set and cleared around each page conversion in GetMorePdfPage.
        /// </summary>
        public virtual bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Filled once in the constructor from the LocketFile owner name.
        /// </summary>
        public string FileOwner { get; set; }

        /// <summary>
        /// Label text chosen in the constructor from the authorization type; it stays null for any
        /// type other than ReadOnce and ReadOnly.
        /// </summary>
        public string FilePermission { get; set; }

        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="fileInfo">current file</param>
        public LocketViewer(LocketFile fileInfo)
        {
            // Must run first: ResetProgressAndSetAmount writes to pageBox, and SetDocument fills
            // the named viewer controls that the XAML creates.
            InitializeComponent();

            // The window binds to itself, so each property setter that raises PropertyChanged
            // updates the XAML directly.
            this.DataContext = this;
            // Starts at one, and only InitPdfDoc replaces it, so for every other type the page box
            // reads "1/1" and page entry cannot move anywhere.
            TotalPages = 1;
            IsLoading = false;
            this._pFile = fileInfo;
          
            var filePath = fileInfo.DeFilePath;

            DocType _fileType = fileInfo.FileType;
            FileOwner = fileInfo.OwnerName;
            // Only these two authorization types get a label; StopProgress also checks ReadOnce to
            // report a read.
            switch (fileInfo.AuthoType)
            {
                case AuthoTypeEnum.ReadOnce:
                    FilePermission = LocketString.LoadLktString("IDR_STR_LABEL_SNAPREAD");
                    break;
                case AuthoTypeEnum.ReadOnly:
                    FilePermission = LocketString.LoadLktString("IDR_STR_LABEL_READONLY");
                    break;
               
            }
            
            

            // Stays true until StopProgress, which SetDocument calls after the content is loaded.
            IsBusy = true;
            _mouseWheelCtrl = false;
            // win show type
            OsType = LocketDataCenter.Instance.WindowsType;
            // SetDocument sets this again from the same path, along with the shortened title.
            FileName = Path.GetFileName(filePath);

            // create encoding type
            CreateEncodings();
            // init progress bar
            ResetProgressAndSetAmount(1);

            //Alt+A
            _localHotKey = new LocketHotKey(ModifierKeys.Alt, Key.A, this);
            // While the window is active, pressing Alt+A beeps and overwrites the clipboard in
            // LocalHotKeyPressed.
            _localHotKey.HotKeyPressed += LocalHotKeyPressed;

            // load file content
            SetDocument(filePath, _fileType);

        }


        #region OnPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied into a local first, so a subscriber removed between the null check
        /// and the call cannot turn the call into a null dereference.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region SetDocument which is faced the file for review ,include text,image

        /// <summary>
        /// A missing file returns here before StopProgress, so IsBusy stays true and nothing is
        /// shown. The dispatch below reads CurrentDocType, so the type must already be set.
        /// </summary>
        private void SetDocument(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            _oFilePath = filePath;
            FileName = Path.GetFileName(filePath);
            StringBuilder stringBuilder = new StringBuilder();
            string tempName = String.Empty;
            // Long names are shortened for the caption. For example, a 45-character name becomes
            // its first 30 characters, then "...", then its last 10 characters, which is 43
            // characters in all.
            if (FileName.Length > 30)
            {
                tempName = FileName.Substring(0, 30);
                stringBuilder.AppendFormat("{0}...{1}", tempName, FileName.Substring(FileName.Length - 10));
            }
            else
            {
                tempName = FileName;
                stringBuilder.AppendFormat("{0}", tempName);
            }


            // _fileTitle keeps this short form, so My_Button_Clicked can restore it after the
            // maximized window shows the full name.
            Title = _fileTitle =  stringBuilder.ToString();
            // A type not listed here loads nothing, but it still goes through the delete and
            // StopProgress steps below.
            switch (CurrentDocType)
            {
                case DocType.PDF:
                    InitPdfDoc(filePath);
                    break;

                case DocType.IMAGE:
                    InitImgDoc(filePath);
                    break;
                case DocType.TXT:
                    SetTextCategory(filePath);
                    break;
                case DocType.DIMAGE:
                    InitGifDoc(filePath);
                    break;
                case DocType.XML:
                    SetXmlCategory(filePath);
                    break;
                case DocType.OFFICE:
                    SetOfficeCategory(filePath);
                    break;
            }

            // The delete runs after loading, because each loader has already read what it needs
            // from the path or has moved it elsewhere. StopProgress comes last, so a read-once
            // notice is sent only after the content is on screen.
            deleteFileFromDisk(filePath);
            StopProgress();

        }

        /// <summary>
        /// The type is stored before loading because the path-only overload dispatches on
        /// CurrentDocType.
        /// </summary>
        private void SetDocument(string filePath, DocType fileType)
        {
            SetDocType(fileType);
            SetDocument(filePath);
        }

        /// <summary>
        /// Decides whether the shown file can leave the disk yet. A PDF is kept until
        /// CurrentDocPage reaches TotalPages, because GetMorePdfPage reopens the path. IMAGE and
        /// DIMAGE files are never removed here.
        /// </summary>
        private void deleteFileFromDisk(string filePath)
        {
            if (DocType.PDF == CurrentDocType)
            {
                // Right after loading, CurrentDocPage is 1, so a one-page PDF is removed at once,
                // while a ten-page PDF stays until page 10 is reached or the window closes.
                if (CurrentDocPage >= TotalPages)
                {
                    LocketFile.RemoveFile(filePath);
                }
                return;
            }

            // Images are left in place here; imgLoaded removes a still image once its element
            // loads, and OnClosedWindows removes the animated copy.
            if (CurrentDocType != DocType.IMAGE &&
                DocType.DIMAGE != CurrentDocType)
            {
                LocketFile.RemoveFile(filePath);
            }
        }

        #endregion

        #region progressbar

        /// <summary>
        /// A page of 0 is ignored and leaves the box unchanged; this covers scroll events that
        /// report a master page of 0.
        /// </summary>
        private void ResetProgressAndSetAmount(int page)
        {
            if (0 == page)
            {
                return;
            }

            CurrentDocPage = page;
            // Shows current over total. For example, page 3 of 10 gives "3/10", and
            // Text_OnPageUnChanged reads the part before the slash back.
            pageBox.Text = string.Format("{0}/{1}", CurrentDocPage, TotalPages);
        }

        #endregion

        #region set _locDocType with filetype

        private void SetDocType(DocType fileType)
        {
            CurrentDocType = fileType;
        }

        #endregion


        #region init languages

        private void CreateEncodings()
        {
            EncodingsViewModel = new LocketEncodingModel();
            // DataContext is set before the list exists, so the binding is told of it
            OnPropertyChanged("EncodingsViewModel");
        }

        #endregion

        #region hook window message for handle the copy message

        /// <summary>
        ///  create a hook to handle the change message from windows message bus
        /// </summary>
        private void CreateHook()
        {
            // after we create windows, we should  get the windows handle , we can use the hwdsource hook
            var wih = new WindowInteropHelper(this);

            // Needs a real window handle, so this is called from OnLoaded and not from the
            // constructor.
            _hWndSource = HwndSource.FromHwnd(wih.Handle);
            // add wnd proc hook
            _hWndSource.AddHook(WndProc);
            // Puts this window into the clipboard viewer chain; the return value is the next
            // viewer, which WndProc forwards messages to.
            _hWndNextViewer = Interop.ClipboardNativeMethods.SetClipboardViewer(wih.Handle);
        }

        /// <summary>
        /// Only detaches WndProc; unlike FreeHook, it does not take the window out of the clipboard
        /// chain.
        /// </summary>
        private void RemoveHook()
        {
            var wih = new WindowInteropHelper(this);

            // Before the window is shown the handle is zero and there is no source to detach from.
            if (IntPtr.Zero != wih.Handle)
            {
                _hWndSource = HwndSource.FromHwnd(wih.Handle);

                _hWndSource.RemoveHook(WndProc);
            }
        }

        /// <summary>
        /// Called on close. It leaves the chain by passing the next viewer to ChangeClipboardChain,
        /// so the other viewers stay linked, and then stops receiving messages.
        /// </summary>
        private void FreeHook()
        {
            Interop.ClipboardNativeMethods.ChangeClipboardChain(_hWndSource.Handle, _hWndNextViewer);

            _hWndNextViewer = IntPtr.Zero;
            _hWndSource.RemoveHook(WndProc);
        }

        /// <summary>
        /// when change happens, set this copy messagebox the viewer window text
        /// </summary>
        private void SetClipBoardText()
        {
            // Text is read so it can be compared with the notice. File lists, images and other
            // formats leave clpObj as something other than the notice, so any of them is
            // overwritten while the window is active.
            string clpObj = null;
            if (Clipboard.ContainsText())
            {
                clpObj = Clipboard.GetText();
            }
            else if (Clipboard.ContainsFileDropList())
            {
                StringCollection files = Clipboard.GetFileDropList();
            }
            else if (Clipboard.ContainsImage())
            {
                var ms = new MemoryStream();
                var bme = new BmpBitmapEncoder();
                bme.Frames.Add(BitmapFrame.Create(Clipboard.GetImage()));
                bme.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var bitmap = new BmpBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat,
                                                  BitmapCacheOption.Default);
                // create a image,and use the bitmap as source
                var im = new Image();
                im.Stretch = Stretch.Uniform;
                im.Source = bitmap.Frames[0];
            }
            else
            {
                clpObj =
                    "The type of the data in the clipboard is not supported by this sample.";
            }

            // the notice text set here raises this change notice again, so it is not set twice
            string noCopy = LocketString.LoadLktString("IDR_STR_PROMOT_NO_COPY");
            // Only the active window overwrites the clipboard, so copies made in other programs
            // while this window is in the background are left alone.
            if (IsActive && noCopy != clpObj)
            {
                Clipboard.SetText(noCopy);
            }
        }

        /// <summary>
        /// the blocked hotkey was pressed, overwrite the clipboard
        /// </summary>
        /// <param name="hotKey"></param>
        private void LocalHotKeyPressed(LocketHotKey hotKey)
        {
            // The same guard as the clipboard handler: when inactive, the hotkey does nothing.
            if (IsActive)
            {
                Console.Beep();
                Clipboard.SetText(LocketString.LoadLktString("IDR_STR_PROMOT_NO_COPY"));
            }
        }

        #endregion
        #region window message hook

        // this function is call frim low-level windows env callback
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Receives every message for the window; only the two clipboard-chain messages are
            // acted on.
            switch (msg)
            {
                case WM_CHANGECBCHAIN:

                    // When the window leaving the chain is our next viewer, the one after it
                    // (lParam) becomes the new next viewer; otherwise the notice is passed down
                    // the chain.
                    if (wParam == _hWndNextViewer)
                    {
                        // wParam is the next viewer handle,so update the variable
                        _hWndNextViewer = lParam;
                    }
                    else if (_hWndNextViewer != IntPtr.Zero)
                    {
                        // Forwarding keeps the rest of the chain informed when some later window
                        // leaves it.
                        Interop.ClipboardNativeMethods.SendMessage(_hWndNextViewer, msg, wParam, lParam);
                    }

                    break;

                case WM_DRAWCLIPBOARD:
                    SetClipBoardText();
                    // The change notice is passed on after this window has handled it, so later
                    // viewers in the chain still see each change.
                    Interop.ClipboardNativeMethods.SendMessage(_hWndNextViewer, msg, wParam, lParam);
                    break;
            }

            // handled is left false, so WPF still runs its default processing for every message.
            return IntPtr.Zero;
        }

        #endregion

        #region some eventhandler

        /// <summary>
        /// the event will be consider at before ,so initial windows message monitor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hook is created here because the window handle exists only once the window is
            // loaded.
            CreateHook();
            // Toggles the state once, so a window that opens in the normal state starts maximized
            // and shows the full file name.
            My_Button_Clicked(null, null);
        }

        /// <summary>
        /// user click windows close cross icon Img, close windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosedWindows(object sender, EventArgs e)
        {
            // Leaves the clipboard chain before anything else, so no further change notices reach
            // a closing window.
            FreeHook();
            // Runs the same rules as after loading; a PDF whose last page was never reached is not
            // removed by this call and is caught by the delete below.
            deleteFileFromDisk(_oFilePath);
            // an animated image is shown from a renamed copy
            if (File.Exists(GifImageUrl))
                LocketFile.RemoveFile(GifImageUrl);
            // Last fallback for the shown file. Failures are swallowed so that closing always
            // completes.
            if (File.Exists(_oFilePath))
            {
                try
                {
                    File.Delete(_oFilePath);
                }
                catch
                {
                }
            }
        }

        #region private void OnMouseLeftBtnDown(object sender, MouseButtonEventArgs e)

        private void OnMouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging it with the left button held down.
            DragMove();
        }

        #endregion

        #region private void OnCloseEvent(object sender, RoutedEventArgs e)

        /// <summary>
        /// click close toolbar, close windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseEvent(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion


        #endregion
        #region private void My_Button_Clicked(object sender, RoutedEventArgs e)

        /// <summary>
        /// event handler for MauxBtn and close1Btn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void My_Button_Clicked(object sender, RoutedEventArgs e)
        {
            // toggle between maximized and normal window
            if (WindowState == WindowState.Normal)
            {
                // Maximized shows the full name; the normal state shows the shortened _fileTitle.
                WindowState = WindowState.Maximized;
                Title = Path.GetFileName(_oFilePath);
            }
            else
            {
                WindowState = WindowState.Normal;
                Title = _fileTitle;
            }
        }

        #endregion

        #region private void Button_Click_1(object sender, RoutedEventArgs e)

        /// <summary>
        /// set current window to hiden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Only minimizes; the loaded content and clipboard hook stay in place.
            WindowState = WindowState.Minimized;
        }

        #endregion

        #region private void OnMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        /// <summary>
        /// double clicked on the min titlebar,to change windows
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            // Only a true double click toggles the state; single clicks fall through.
            if (2 == e.ClickCount)
                My_Button_Clicked(null, null); // handle the event
        }

        #endregion

        #region progress bar

        /// <summary>
        /// stop progress bar
        /// </summary>
        private void StopProgress()
        {
            // Clears the busy flag, then tells the server a read-once file has been opened, but
            // only when the viewer is not its owner.
            IsBusy = false;
            if (!_pFile.IsMine && _pFile.AuthoType == AuthoTypeEnum.ReadOnce)
            {
                LocketDataCenter.Instance.Server.NotifySnapRead(_pFile.FileId);
            }
        }

        #endregion
        #region private void DocumentViewerMouseRightButDown(object sender, ContextMenuEventArgs e)

        /// <summary>
        /// cancel the default popup menu
        /// </summary>
        /// <param name="sender">menu open event</param>
        /// <param name="e">handled  flag</param>
        private void DocumentViewerMouseRightButDown(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the document viewer's default context menu from
            // opening.
            e.Handled = true;
        }

        #endregion
        #region Previous Page

        /// <summary>
        /// goto previous page, only pdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotoPrevious(object sender, MouseButtonEventArgs e)
        {
            // Paging through these arrows applies only to PDFs; other types have a single page.
            if (DocType.PDF == CurrentDocType)
            {
                if (PdfViewer.CanGoToPreviousPage)
                {
                    // The counter and page box are updated before the viewer moves, and the page
                    // box then reads the new page.
                    CurrentDocPage = CurrentDocPage - 1;
                    ResetProgressAndSetAmount(CurrentDocPage);

                    PdfViewer.GoToPage(CurrentDocPage);
                }

            }
        }

        #endregion

        #region Next Page

        /// <summary>
        /// goto next page, only pdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotoNext(object sender, MouseButtonEventArgs e)
        {
            if (DocType.PDF == CurrentDocType)
            {
                // When the viewer has no next page loaded, another page is converted instead and
                // the counter is not moved in this call.
                if (PdfViewer.CanGoToNextPage)
                {
                    CurrentDocPage = CurrentDocPage + 1;
                    ResetProgressAndSetAmount(CurrentDocPage);

                    PdfViewer.GoToPage(CurrentDocPage);
                }
                else
                {
                    // Appends the next unconverted page to xpsSeqDoc; PdfViewer_ScrollChanged then
                    // updates the counter when the view moves.
                    GetMorePdfPage();
                }
            }
        }

        #endregion
        #region public void Increase(object sender, MouseButtonEventArgs e)

        /// <summary>
        /// increase the pdf&word picture's zoom
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IncreaseZoom(object sender, MouseButtonEventArgs e)
        {
            // Each type has its own zoom rule: Office and text zoom in steps of 50, PDF uses the
            // viewer's own steps, and images use the scale transform.
            switch (CurrentDocType)
            {
                case DocType.OFFICE:
                    // Grows by 50 while under 5000. For example, 4990 becomes 5040, and after that
                    // no further increase is made.
                    if (OfficeViewer.Zoom < 5000)
                    {
                        OfficeViewer.Zoom += 50;
                    }
                    break;
                case DocType.PDF:
                    if (PdfViewer.CanIncreaseZoom)
                        PdfViewer.IncreaseZoom();
                    break;
                case DocType.TXT:
                    // Text zoom stops at the first value reached that is 500 or above. For
                    // example, from 100 the steps go 150, 200, and so on up to 500.
                    if (txtViewer.Zoom < 500) 
                    {
                        txtViewer.Zoom += 50;
                    }
                    break;
                case DocType.IMAGE:
                case DocType.DIMAGE:
                    // Both still and animated images share the scale-based zoom.
                    ZoomInOut(true);
                    break;
            }
        }

        /// <summary>
        /// True for still images and PDFs; animated images, text, XML and Office give false.
        /// </summary>
        private bool IsCurrentImage()
        {
            if (DocType.IMAGE == CurrentDocType || DocType.PDF == CurrentDocType)
                return true;
            return false;
        }

        #endregion

        #region public void reduce(object sender, MouseButtonEventArgs e)

        //reduce the pdf&xps picture's zoom 
        private void reduce(object sender, MouseButtonEventArgs e)
        {
            // This mirrors IncreaseZoom. Office and text zoom shrink by 50 only while above 50, so
            // neither can go below 50.
            switch (CurrentDocType)
            {

                case DocType.OFFICE:
                    if (OfficeViewer.Zoom > 50)
                    {
                        OfficeViewer.Zoom -= 50;
                    }
                    break;

                case DocType.PDF:
                    if (PdfViewer.CanDecreaseZoom)
                        PdfViewer.DecreaseZoom();
                    break;
                case DocType.TXT:
                    if (txtViewer.Zoom > 50)
                    {
                        txtViewer.Zoom -= 50;
                    }
                    break;
                case DocType.IMAGE:
                case DocType.DIMAGE:
                    ZoomInOut(false);
                    break;
            }

        }

        //testing whether the img can be zoomed out
        private bool TestZoomOut()
        {
            //only for img and gifimg
            if (DocType.IMAGE != CurrentDocType && DocType.DIMAGE != CurrentDocType)
            {
                // Other types have no image transform to inspect.
                return false;
            }

            var scale = new ScaleTransform();
            FrameworkElement temp = null;
            if (DocType.IMAGE == CurrentDocType)
            {
                temp = imageViewer;
            }

            if (DocType.DIMAGE == CurrentDocType)
            {
                temp = gifimageViewer;
            }

            // The scale is taken from child 0 if that child is a ScaleTransform, and otherwise
            // from child 1. The render transform must be a TransformGroup with at least two
            // children for this to work.
            if ((((TransformGroup)temp.RenderTransform).Children[0]).GetType().Equals(scale.GetType()))
            {
                scale = (ScaleTransform)(((TransformGroup)temp.RenderTransform).Children[0]);
            }
            else
            {
                scale = (ScaleTransform)(((TransformGroup)temp.RenderTransform).Children[1]);
            }

            // Zooming out is refused once either axis is at 0.4 or less. Together with the 0.2
            // floor in ZoomInOut, this stops shrinking near 0.4.
            if (scale.ScaleX <= 0.4 || scale.ScaleY <= 0.4)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region i think this is unuseful,it's  can be deleted

        private void PdfTextSearchStarted(object sender, RoutedEventArgs e)
        {
        }

        private void PdfTextSearchCompleted(object sender, RoutedEventArgs e)
        {
        }

        private void PdfTextSearchResultFound(object sender, RoutedEventArgs e)
        {
        }

        private void PdfTextSearchCurrentPlaceChanged(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Text is used to Pageuncahnge

        // event handler for user input page value
        private void Text_OnPageUnChanged(object sender, KeyEventArgs e)
        {
            // Only Enter applies the typed page; other keys just edit the box.
            if (e.Key == Key.Return)
            {
                int curPage = 0;

                // The box may still hold "current/total". For example, "3/10" gives "3", while a
                // bare "7" is used as it stands.
                int index = pageBox.Text.IndexOf("/");

                string cut2 = pageBox.Text;
                if (!(-1 == index))
                    cut2 = pageBox.Text.Substring(0, index);

                // Text that does not parse leaves curPage at 0, which the next check treats as
                // invalid.
                int.TryParse(cut2, out curPage);

                // Zero or a page beyond TotalPages puts the current page back in the box, so bad
                // input is simply undone.
                if (curPage == 0 || curPage > TotalPages)
                {
                    curPage = CurrentDocPage;
                }
                else if (curPage != CurrentDocPage)
                {
                    // Because TotalPages is 1 for every type but PDF, only a PDF can reach this
                    // branch.
                    if (curPage <= TotalPages && curPage > 0)
                    {
                        // pages are converted as they are reached, so those up to the typed one are added first
                        while (xpsSeqDoc.References.Count < curPage)
                            GetMorePdfPage();
                        PdfViewer.GoToPage(curPage);
                    }
                }

                //update curpage
                ResetProgressAndSetAmount(curPage);

            }
        }

        /// <summary>
        /// just for 0-9
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageTextChanged(object sender, TextCompositionEventArgs e)
        {
            // Marking non-digit input as handled stops it from reaching the box. For example,
            // typing "/" or "a" is dropped, while text set from code, such as "3/10", is
            // unaffected.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private bool IsTextAllowed(string text)
        {
            // Matches any run of non-digits, so the input is allowed only when it has no such
            // characters.
            var regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        #endregion
        #region mainwindows keydown && keyup && windowsStateUp to make turn off the progress bar



        /// <summary>
        /// to handle ctrl event for the data,
        /// the keydown event and keyup event is corresponding
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocketViewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key turns on wheel zoom; the right Ctrl key does not.
            if (e.Key == Key.LeftCtrl)
            {
                _mouseWheelCtrl = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape only restores a maximized window; in the normal state it does nothing.
                if (WindowState == WindowState.Maximized)
                {
                    My_Button_Clicked(null, null);
                }
            }

            
        }

        private void LocketViewer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                _mouseWheelCtrl = false;
            }
        }


        #endregion

        #region pdfdoc mvc funtions
        /// <summary>
        /// open pdf file by page
        /// </summary>
        /// <param name="e"></param>
        private void InitPdfDoc(string e)
        {
                // Loads only the first page up front; later pages are converted on demand by
                // GetMorePdfPage.
                FileStream fs = new FileStream(e, FileMode.Open, FileAccess.Read);
                document = new Document(fs);
                // TotalPages comes from the whole PDF, even though only one page is converted
                // here, so paging and the deletion rule know the real length.
                TotalPages = document.Pages.Count;

                var renderSettings = new RenderSettings();
                // Each conversion has its own render settings, so the font mapping handler is
                // attached every time a conversion runs.
                renderSettings.TextSettings.ResolveFont += TextSettings_ResolveFont;

                // The start is 0 and the end is at most 1, which gives a single first chunk.
                // Math.Min keeps the end within TotalPages.
                var xpsDocument = document.ConvertToWpf(renderSettings, new ConvertToWpfOptions(), 0, Math.Min(1, TotalPages), new Summary());
                // The stream is closed after conversion, and GetMorePdfPage later reopens the same
                // path.
                fs.Close();

                // convert the pdf to fixeddocuments

                var tempReference = new DocumentReference();
                tempReference.SetDocument(xpsDocument);

                // add the reference of the xpsdocument
                xpsSeqDoc.References.Add(tempReference);
                // The viewer shows the growing sequence, so references added later appear without
                // assigning the document again.
                PdfViewer.Document = xpsSeqDoc;
        }

        /// <summary>
        /// pdf doc page change  handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PdfViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling updates the page box from the page the viewer reports as current.
            ResetProgressAndSetAmount(PdfViewer.MasterPageNumber);

            var scrollViewer = (ScrollViewer)sender;
            // With nothing to scroll, the offset and the scrollable height are both 0 and would
            // pass as the bottom, so this guard stops a page load when nothing has been scrolled.
            if (0 == scrollViewer.ScrollableHeight)
            {
                return;
            }

            // Reaching the very bottom while pages remain converts the next page, which produces
            // endless scrolling through the PDF.
            if (scrollViewer.VerticalOffset == scrollViewer.ScrollableHeight
                && CurrentDocPage < TotalPages)
            {
                GetMorePdfPage();
            }
        }

        /// <summary>
        /// get more better pdf worker
        /// </summary>
        private void GetMorePdfPage()
        {

            // The viewer is disabled while converting, so further scroll or page input cannot
            // start an overlapping conversion.
            IsLoading = true;
            PdfViewer.IsEnabled = false;
            // Remembers the page the viewer showed before the new page was added.
            CurrentDocMasterPage = PdfViewer.MasterPageNumber;
            FileStream fs = new FileStream(_oFilePath, FileMode.Open, FileAccess.Read);
            document = new Document(fs);

            var renderSettings = new RenderSettings();
            renderSettings.TextSettings.ResolveFont += TextSettings_ResolveFont;

            // each reference holds one converted page, so the next page follows the last one converted
            var currentPage = xpsSeqDoc.References.Count;
            // Converts at most one more page and never passes the end. For example, with 3
            // references and 5 pages the range is 3 to 4; with 5 of 5 nothing is added.
            var toPage = Math.Min(currentPage + 1, TotalPages);

            if (toPage > currentPage)
            {
                // This uses the same settings and font handler as InitPdfDoc, so later pages
                // resolve fonts the same way as the first.
                var xpsDocument = document.ConvertToWpf(renderSettings, new ConvertToWpfOptions(), currentPage, toPage, new Summary());

                var tempReference = new DocumentReference();
                tempReference.SetDocument(xpsDocument);
                xpsSeqDoc.References.Add(tempReference);
            }

            // The stream is closed whether or not a page was added, and then the viewer is enabled
            // again.
            fs.Close();
            PdfViewer.IsEnabled = true;
            IsLoading = false;
        }

        #endregion fonts
        #region resource required ,do not remove

        //deal with the fonts resulotion
        private void TextSettings_ResolveFont(TextRenderSettings settings, ResolveFontEventArgs args)
        {
            // Writes each requested font to the trace output, which shows what fonts a PDF asks
            // for.
            Trace.WriteLine(string.Format("font ({0}, {1}, {2})", args.PdfFontName, args.SystemFontName, args.FontPath));
            // Fonts with a custom location are left exactly as the library resolved them.
            if (args.FontLocation != FontLocation.Custom)
            {
                string lowerPdfFontName = args.PdfFontName.ToLower();
                string pdffontName;

                // A style suffix is stripped and turned into a flag. For example, "Helvetica-Bold"
                // ends in "-bold", loses 5 characters to become "Helvetica", and sets Bold, which
                // the switch below maps to Arial.
                if (lowerPdfFontName.EndsWith("bold"))
                {
                    if (lowerPdfFontName.EndsWith("-bold") || lowerPdfFontName.EndsWith(",bold"))
                    {
                        // The check uses the lower-case copy, but the characters are removed from
                        // the original name, so its casing is kept for the lookup.
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 5);
                    }
                    else
                    {
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 4);
                    }

                    args.Bold = true;
                }
                else if (lowerPdfFontName.EndsWith("italic"))
                {
                    if (lowerPdfFontName.EndsWith("-italic") || lowerPdfFontName.EndsWith(",italic"))
                    {
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 7);
                    }
                    else
                    {
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 6);
                    }

                    // Italic is handled like bold: "Name-Italic" and "Name,Italic" lose 7
                    // characters, and "NameItalic" loses 6.
                    args.Italic = true;
                }
                else if (lowerPdfFontName.EndsWith("regular"))
                {
                    // Regular only trims the suffix and sets no style flag.
                    if (lowerPdfFontName.EndsWith("-regular") || lowerPdfFontName.EndsWith(",regular"))
                    {
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 8);
                    }
                    else
                    {
                        pdffontName = args.PdfFontName.Remove(lowerPdfFontName.Length - 7);
                    }
                }
                else
                {
                    pdffontName = args.PdfFontName;
                }

                // translation between pdf fonts and .net fonts
                switch (pdffontName)
                {
                    // non-embedded fonts           
                    case "TimesNewRoman":
                        args.SystemFontName = "Times New Roman";
                        break;
                    case "LucidaConsole":
                        args.SystemFontName = "Lucida Console";
                        break;
                    case "Univers-Condensed":
                        args.SystemFontName = "Univers Condensed Medium";
                        break;
                    case "GillSansMT-Schlbk":
                        args.SystemFontName = "Gill Sans MT";
                        break;
                    case "GillSansMT-SchlbkBold":
                        args.SystemFontName = "Gill Sans MT Bold";
                        break;
                    case "GillSansMT-SchlbkItalic":
                        args.SystemFontName = "Gill Sans MT Italic";
                        break;
                    // Any name not listed falls here, whatever its place in the switch. An
                    // embedded font keeps its PDF name, and any other font uses Arial Unicode MS.
                    default:
                        if (args.Embedded)
                        {
                            args.SystemFontName = args.PdfFontName;
                        }
                        else
                        {
                            args.SystemFontName = "Arial Unicode MS";
                        }
                        break;
                    case "Courier":
                        args.SystemFontName = "Courier New";
                        break;
                    case "Times-Roman":
                        args.SystemFontName = "Times New Roman";
                        break;
                    case "Times":
                        args.SystemFontName = "Times New Roman";
                        break;
                    case "TimesNewRomanPSMT":
                        args.SystemFontName = "Times New Roman";
                        break;
                    case "Helvetica":
                        args.SystemFontName = "Arial";
                        break;
                    case "ArialNarrow":
                        args.SystemFontName = "Arial Narrow";
                        break;
                }
            }
        }

        #endregion

        #region image worker manager
        /// <summary>
        /// open a image and show on the screen
        /// </summary>
        /// <param name="e">image path</param>
        private void InitImgDoc(string e)
        {
            //set it new path 
            var reName = LocketFile.RenameFileWithRandomName(e);
            // If the rename gives no path, the image is shown from its original path instead.
            if (string.IsNullOrEmpty(reName))
                ImageUrl = e;
            else
                ImageUrl = reName;
        }

        private void InitGifDoc(string e)
        {
            // The same fallback as for still images: an empty result from the rename means the
            // original path is used.
            GifImageUrl = LocketFile.RenameFileWithRandomName(e);
            if (string.IsNullOrEmpty(GifImageUrl))
                GifImageUrl = e;

            // read through memory, so the bitmap does not hold the copy open until close deletes it
            gifimageViewer.SetBitMap(new System.Drawing.Bitmap(new MemoryStream(File.ReadAllBytes(GifImageUrl))));
            // The viewer's own animation starts only after its bitmap is set.
            gifimageViewer.StartAnimate();
        }

        /// <summary>
        /// img mouse pointed down event hanlder
        /// </summary>
        /// <param name="sender">img or gif zoom object</param>
        /// <param name="e">mouse event</param>
        private void OnImgMouseLeftBtnDown(object sender, MouseButtonEventArgs e)
        {
            // The viewer and border start as placeholders and are replaced with the real controls
            // for IMAGE or DIMAGE; for other types, the placeholders receive the changes.
            FrameworkElement ImgViewer = new Image();
            Border border = new Border();
            if (DocType.IMAGE == CurrentDocType)
            {
                ImgViewer = imageViewer;
                border = imageBorder;
            }
            else if (DocType.DIMAGE == CurrentDocType)
            {
                ImgViewer = gifimageViewer;
                border = gifimageBorder;
            }
            // Capturing the mouse keeps move events coming to the image even when the pointer
            // leaves it during a drag.
            ImgViewer.Cursor = Cursors.SizeAll;
            ImgViewer.CaptureMouse();

            var tf = new TranslateTransform();
            // The translation is looked up among the first three children of the transform group.
            // If none is a TranslateTransform, a detached one is used, and its zero offset is what
            // gets recorded.
            if ((((TransformGroup)ImgViewer.RenderTransform).Children[0]).GetType().Equals(tf.GetType()))
            {
                tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[0]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[1]).GetType().Equals(tf.GetType()))
            {
                tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[1]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[2]).GetType().Equals(tf.GetType()))
            {
                tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[2]);
            }

            // The drag start is saved in border coordinates, together with the image offset at
            // that moment; OnImgMouseOver measures from both.
            xPoint = e.GetPosition(border);
            xPointImg = new Point(tf.X, tf.Y);

        }

        private void OnImgMouseLeftBtnUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ImgViewer = new Image();
            Border border = new Border();
            if (DocType.IMAGE == CurrentDocType)
            {
                ImgViewer = imageViewer;
                border = imageBorder;
            }
            else if (DocType.DIMAGE == CurrentDocType)
            {
                ImgViewer = gifimageViewer;
                border = gifimageBorder;
            }
            // Ending the drag releases the capture, so later moves no longer pan the image.
            ImgViewer.Cursor = Cursors.Arrow;
            ImgViewer.ReleaseMouseCapture();
        }

        private void OnImgMouseOver(object sender, MouseEventArgs e)
        {
            FrameworkElement ImgViewer = new Image();
            Border border = new Border();
            if (DocType.IMAGE == CurrentDocType)
            {
                ImgViewer = imageViewer;
                border = imageBorder;
            }
            else if (DocType.DIMAGE == CurrentDocType)
            {
                ImgViewer = gifimageViewer;
                border = gifimageBorder;
            }
            // Panning happens only while the capture from OnImgMouseLeftBtnDown is held.
            if (ImgViewer.IsMouseCaptured)
            {
                var tf = new TranslateTransform();
                if ((((TransformGroup)ImgViewer.RenderTransform).Children[0]).GetType().Equals(tf.GetType()))
                {
                    tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[0]);
                }
                else if ((((TransformGroup)ImgViewer.RenderTransform).Children[1]).GetType().Equals(tf.GetType()))
                {
                    tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[1]);
                }
                else if ((((TransformGroup)ImgViewer.RenderTransform).Children[2]).GetType().Equals(tf.GetType()))
                {
                    tf = (TranslateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[2]);
                }
                // The offset is the start offset plus how far the pointer moved. For example, a
                // start at (100,100) with offset (0,0), then the pointer at (130,90), gives a diff
                // of (-30,10) and a new offset of (30,-10).
                var diff = xPoint - e.GetPosition(border);
                tf.X = xPointImg.X - diff.X;
                tf.Y = xPointImg.Y - diff.Y;
            }
        }

        private void OnImgMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without the left Ctrl key the wheel does nothing here, so plain scrolling does not
            // zoom.
            if (!_mouseWheelCtrl)
            {
                return;
            }

            // Positive wheel deltas zoom in, and zero or negative deltas zoom out.
            if (e.Delta > 0)
                ZoomInOut(true);
            else
                ZoomInOut(false);
        }

        private void ZoomInOut(bool IsZoomIn)
        {
            //make sure img can zoom out
            if (!IsZoomIn && !TestZoomOut())
            {
                return;
            }

            // Both viewers are used as Image here; zooming applies only to IMAGE and DIMAGE,
            // because TestZoomOut refuses other types when zooming out.
            Image ImgViewer = new Image();
            Border border = new Border();
            if (DocType.IMAGE == CurrentDocType)
            {
                ImgViewer = imageViewer;
                border = imageBorder;

            }
            else if (DocType.DIMAGE == CurrentDocType)
            {
                ImgViewer = gifimageViewer;
                border = gifimageBorder;
 
            }

            // The scale is looked up among the first three children of the group. If none is a
            // ScaleTransform, the local one is changed and nothing on screen moves.
            var scale = new ScaleTransform();
            if ((((TransformGroup)ImgViewer.RenderTransform).Children[0]).GetType().Equals(scale.GetType()))
            {
                scale = (ScaleTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[0]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[1]).GetType().Equals(scale.GetType()))
            {
                scale = (ScaleTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[1]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[2]).GetType().Equals(scale.GetType()))
            {
                scale = (ScaleTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[2]);
            }

            // Each step changes both axes by 0.2. For example, 1.0 becomes 1.2 when zooming in, or
            // 0.8 when zooming out.
            double deltaD = IsZoomIn ? 0.2 : -0.2;

             // A step that would bring either axis to 0.2 or lower is skipped, so the scale never
             // reaches zero or a negative value, which would flip the image.
             if (deltaD < 0 && (scale.ScaleX + deltaD <= 0.2 || scale.ScaleY + deltaD <= 0.2))
                return;

            scale.ScaleX += deltaD;
            scale.ScaleY += deltaD;
        }

        private void imgLoaded(object sender, RoutedEventArgs e)
        {
            // Once the image element has loaded, the still image's file is removed; animated
            // images are removed on close instead.
            if (DocType.IMAGE == CurrentDocType)
                LocketFile.RemoveFile(ImageUrl);
        }

        private void BorderLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking it handled stops the bubbling event from reaching handlers on outer
            // elements.
            e.Handled = true;
        }

        private void OnImgRotate(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ImgViewer = new Image();
            Border border = new Border();
            if (DocType.IMAGE == CurrentDocType)
            {
                ImgViewer = imageViewer;
                border = imageBorder;
            }
            else if (DocType.DIMAGE == CurrentDocType)
            {
                ImgViewer = gifimageViewer;
                border = gifimageBorder;
            }
            // Rotation uses the same three-child lookup as pan and zoom; if none is a
            // RotateTransform, the change does not show.
            var RotateTransform = new RotateTransform();
            if ((((TransformGroup)ImgViewer.RenderTransform).Children[0]).GetType().Equals(RotateTransform.GetType()))
            {
                RotateTransform = (RotateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[0]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[1]).GetType().Equals(RotateTransform.GetType()))
            {
                RotateTransform = (RotateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[1]);
            }
            else if ((((TransformGroup)ImgViewer.RenderTransform).Children[2]).GetType().Equals(RotateTransform.GetType()))
            {
                RotateTransform = (RotateTransform)(((TransformGroup)ImgViewer.RenderTransform).Children[2]);
            }
            // Each click turns the image a further quarter turn clockwise. The angle keeps
            // growing, for example 90, 180, 270, then 360.
            RotateTransform.Angle += 90;
        }

        #endregion

        #region text and image worker manager

        private void SetTextCategory(string e)
        {
            Paragraph p = new Paragraph();

            // The encoding is guessed from a byte order mark; files without one are read as UTF-8.
            var fEncoding = GetFileEncoding(e);

            // Both fields start at the detected name, for example "utf-8", so EncodingChanged can
            // tell when the user picks a different one.
            _selectedEncoding = _fEncoding = fEncoding.BodyName;
            _fileContent = File.ReadAllText(e, fEncoding);
            // The raw bytes are kept so ChangeEncoding always decodes from the file itself, and
            // repeated switches do not compound.
            _fileBytes = File.ReadAllBytes(e);

            p.Inlines.Add(_fileContent);

            // Invoke runs the delegate on the application dispatcher and waits for it, so the
            // document exists before SetDocument continues.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                              new Action(
                                  () => { TextDocument = new FlowDocument(p); }
                              ));
        }

        /// <summary>
        /// Reads up to 100 bytes and checks the first few against known byte order marks. A file
        /// shorter than the buffer leaves the rest zero, and any file with no recognized mark gets
        /// UTF-8.
        /// </summary>
        public static Encoding GetFileEncoding(string srcFile)
        {
            // *** Default to UTF8
            Encoding enc = Encoding.UTF8;

            // *** Detect byte order mark if any - otherwise assume default
            var buffer = new byte[100];

            // The file is opened only long enough to read the buffer and is closed before the
            // content is read in full.
            var file = new FileStream(srcFile, FileMode.Open);
            file.Read(buffer, 0, 100);
            file.Close();

            // EF BB BF is the UTF-8 byte order mark, which keeps the UTF-8 default.
            if (buffer[0] == 0xef && buffer[1] == 0xbb && buffer[2] == 0xbf)
            {
                enc = Encoding.UTF8;
            }
            else if (buffer[0] == 0xfe && buffer[1] == 0xff)
            {
                enc = Encoding.Unicode;
            }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
            {
                enc = Encoding.UTF32;
            }
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
            {
                enc = Encoding.UTF7;
            }


            // Static and free of instance state, so it works on any path.
            return enc;

        }

        #endregion

        #region notification section

        /// <summary>
        /// select listbox item to modify the encording type
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EncodingChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored unless a ComboBox with a selected item raised the event.
            var box = sender as ComboBox;
            if (box != null && null != box.SelectedItem)
            {
                _selectedEncoding = box.SelectedItem.ToString();

                // A new encoding is applied only to text documents, and only when it differs from
                // the one now shown; reselecting the same item does nothing.
                if (CurrentDocType == DocType.TXT && !_fEncoding.Equals(_selectedEncoding))
                {
                    ChangeEncoding(_fEncoding, _selectedEncoding);
                    // The shown encoding is updated after the decode, so the next selection is
                    // compared with what is on screen.
                    _fEncoding = _selectedEncoding;
                }
            }
        }

        /// <summary>
        /// change current encoding files
        /// </summary>
        /// <param name="fromEn">current encoding</param>
        /// <param name="toEn">target encoding</param>
        private void ChangeEncoding(string fromEn, string toEn)
        {
            // change current encoding content
            var targetEncoding = Encoding.GetEncoding(toEn);

            // the file's bytes are read again with the chosen encoding
            string content = targetEncoding.GetString(_fileBytes);

            var para = new Paragraph();
            para.Inlines.Add(content);
            // The new document replaces the old one through the bound property, so the text viewer
            // refreshes.
            TextDocument = new FlowDocument(para);
        }

        #endregion
        #region open xml document viewer
        private void SetXmlCategory(string e)
        {
            // With the resolver set to null, the loader does not fetch external DTDs or entities
            // that the file refers to.
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            bool isXmlValid = true;
            // Only XmlException is caught, so a file that is not well-formed falls back to text,
            // while other errors, such as a file that cannot be read, still propagate.
            try
            {
                xmlDoc.Load(e);
            }
            catch (XmlException)
            {
                isXmlValid = false;
            }

            if (isXmlValid)
            {
                xmlViewer.xmlDocument = xmlDoc;
            }
            else
            {
                // The user is told the XML is invalid before the same file is shown as plain text.
                Xceed.Wpf.Toolkit.MessageBox.Show(LocketString.LoadLktString("IDR_ERROR_INVALID_XML"));

                // display a .txt file
                CurrentDocType = DocType.TXT;
                // Reloads through SetDocument with the type now TXT, so the text path and its
                // cleanup run for this file; the outer SetDocument call then carries on with its
                // own steps.
                SetDocument(e);
            }
        }
        #endregion

        #region office mvc

        // judge the PC installed office
        public bool HasOffice
        {
            // Bound so the view can react when no Office installation is found; SetOfficeCategory
            // sets it before any conversion.
            get
            {
                return isOfficeInstalled;
            }
            set
            {
                isOfficeInstalled = value;
                OnPropertyChanged("HasOffice");
            }
        }

        private bool isOfficeInstalled = false;//judge the office installed
        // open the origin office file
        private void SetOfficeCategory(string e)
        {
            LocketRegistry locketRegistry = new LocketRegistry();
            var installedVersion = locketRegistry.GetInstalledOfficeVersion();
            // With no Office version registered, the method stops after clearing HasOffice, and no
            // conversion is tried.
            if (OfficeVersion.NONE == installedVersion)
            {

                HasOffice = false;
                return;

            }

            HasOffice = true;
            // The XPS output goes to a random path with a ".xps" extension, apart from the source
            // file.
            var dictPath = LocketFile.GetRandomFilePathWithName();
            dictPath += ".xps";
            LocketOffice office = new LocketOffice();
            // Office converts the file to XPS; the result code decides whether anything is shown.
            OfficeConversionResult result = office.Convert(e, dictPath, OfficeConvertEnum.OFF2XPS);

            switch (result.Result)
            {
                case ConversionResult.OK:
                    // Only a successful conversion opens the XPS and gives its document sequence
                    // to OfficeViewer.
                    xpsdocument = new XpsDocument(dictPath, System.IO.FileAccess.ReadWrite);
                    OfficeViewer.Document = xpsdocument.GetFixedDocumentSequence();
                    break;

                // Every failure code leaves OfficeViewer empty and shows no message.
                case ConversionResult.InvalidFilePath:
                    break;
                case ConversionResult.UnexpectedError:
                    break;
                case ConversionResult.ErrorUnableToInitializeOfficeApp:
                    break;
                case ConversionResult.ErrorUnableToOpenOfficeFile:
                    break;
                case ConversionResult.ErrorUnableToAccessOfficeInterop:
                    break;
                case ConversionResult.ErrorUnableToExportToXps:
                    break;

            }
        }

        #endregion
        // hanlde the office scroll for the progress bar
        #region scroller
        private void ScrollChanged_RefinedViewer(object sender, ScrollChangedEventArgs e)
        {

        }
        #endregion
    }
}
