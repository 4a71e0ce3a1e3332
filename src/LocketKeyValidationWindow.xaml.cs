/*
 * Shows a window that, once loaded, asks the server to apply a new device for one file and
 * authentication type, then waits for the base window's authentication callback. When the callback
 * reports the same file id, it sets HasValidateKey and dismisses itself. Closing with the button
 * leaves HasValidateKey false, so callers can read it after the window closes.
 */
using LOCKet.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LOCKet
{
    /// <summary>
    /// Interaction logic for LocketKeyValidationWindow.xaml
    /// </summary>
    public partial class LocketKeyValidationWindow : LocketBoardlessWindow
    {
        private string _fileId;
        private string _fileName;
        private LocketAuthenticationType _authoType;
        private bool _HasValidateKey = false;


        public bool HasValidateKey { get => _HasValidateKey; set => _HasValidateKey = value; }

        public LocketKeyValidationWindow(string fileId, string fileName, LocketAuthenticationType authoType) : base("LocketKeyValidationWindow", true)
        {
            _fileId = fileId;
            _fileName = fileName;
            _authoType = authoType;
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The request is made from Loaded rather than the constructor, so it starts only once
            // the window is shown.
            LocketDataCenter.Instance.Server.ApplyNewDevice(_fileId, _fileName, _authoType);
        }

        public override void OnPassAuthentication(string fileid)
        {
            // Both ids are upper-cased, so "ab12" matches "AB12". Callbacks for any other file id
            // are ignored and the window stays open.
            if (fileid.ToUpper().Equals(_fileId.ToUpper()))
            {
                HasValidateKey = true;
                Dismiss(true);
            }
        }
    }
}
