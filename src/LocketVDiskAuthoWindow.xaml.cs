using System;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using LOCKet.Controls;
using LOCKet.Server;

namespace LOCKet
{
    /// <summary>
    /// Opens the cloud disk's authorization page and takes the authorization code from the
    /// redirect to the program's callback address.
    /// </summary>
    public partial class LocketVDiskAuthoWindow : LocketBoardlessWindow
    {
        public bool BindSucceeded { get; private set; }

        public string AuthoCode { get; private set; }

        public LocketVDiskAuthoWindow() : base("LocketVDiskAuthoWindow", true)
        {
            InitializeComponent();
            AuthoCode = string.Empty;
            browser.Navigate(LocketVDiskHttpServer.GetAuthorizationPageUrl());
        }

        private void OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            e.Cancel = TakeAuthoCode(e.Uri);
        }

        /// <summary>
        /// A redirect that the page answers reaches the callback address without a Navigating event.
        /// </summary>
        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            TakeAuthoCode(e.Uri);
        }

        private bool TakeAuthoCode(Uri uri)
        {
            if (null == uri || !uri.AbsoluteUri.StartsWith(LocketConstant.LKT_VDISK_APPURL, StringComparison.OrdinalIgnoreCase)) return false;

            AuthoCode = HttpUtility.ParseQueryString(uri.Query)[LocketConstant.VDISK_FIELD_AUTHOCODE] ?? string.Empty;
            BindSucceeded = 0 < AuthoCode.Length;
            Dismiss(true);
            return true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Dismiss(true);
        }
    }
}
