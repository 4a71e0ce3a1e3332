/*
 * Collects a passcode in one of three modes, chosen by calling CreatePasscode, VerifyPasscode or
 * ModifyPasscode before the window is shown; verify is the default. Confirming sends the
 * passcode's SHA-1 to the server through an asynchronous request. OnResponse then updates the
 * account's attempt count and key wrapping, sets HasConfirmed and dismisses the window. The plain
 * passcode is then read back through GetPasscode.
 */
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Input;
using LOCKet.Controls;

namespace LOCKet
{
    /// <summary>
    /// Asks for the passcode and checks it with the server: creates it, verifies it, or changes it.
    /// The private key is kept wrapped with the passcode once one is verified or set.
    /// </summary>
    public partial class LocketPasscodeWindow : LocketBoardlessWindow
    {
        private PasscodeOperation _operation = PasscodeOperation.PasscodeEnter;
        private string _currentPasscode = string.Empty;
        private string _passcode = string.Empty;

        public bool HasConfirmed { get; private set; }

        public LocketPasscodeWindow() : base("LocketPasscodeWindow", true)
        {
            InitializeComponent();
            Loaded += delegate { passcodeBox.Focus(); };
        }

        public LocketPasscodeWindow(string title, string prompt) : this()
        {
            Title = titleText.Text = title;
            promptText.Text = prompt;
        }

        public void CreatePasscode()
        {
            _operation = PasscodeOperation.PasscodeCreate;
            confirmBox.Visibility = Visibility.Visible;
        }

        public void VerifyPasscode()
        {
            _operation = PasscodeOperation.PasscodeEnter;
        }

        /// <summary>
        /// The current passcode is kept in plain text until OnResponse uses it to rewrap the key.
        /// </summary>
        public void ModifyPasscode(string currentPasscode)
        {
            _operation = PasscodeOperation.PasscodeUpdate;
            _currentPasscode = currentPasscode;
            confirmBox.Visibility = Visibility.Visible;
        }

        public string GetPasscode()
        {
            return _passcode;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return goes straight to OnConfirm, with null event args that OnConfirm never reads.
            if (Key.Return == e.Key) OnConfirm(sender, null);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            HasConfirmed = false;
            Dismiss(true);
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            string passcode = passcodeBox.Password;
            // An empty passcode fails in every mode; create and update also need the confirm box
            // to match, since it is only visible in those modes.
            if (string.IsNullOrEmpty(passcode) || (PasscodeOperation.PasscodeEnter != _operation && passcode != confirmBox.Password)) {
                errorText.Text = LocketString.LoadLktString("IDR_STR_ERROR_PASSCODE");
                return;
            }

            IsBusy = okButton.IsEnabled = false;
            // Only the SHA-1 hash goes to the server; the plain passcode is passed as the
            // request's state object and returns as OnResponse's last argument.
            string sha1Code = LocketCryptor.GetStrSHA1(passcode);
            switch (_operation) {
                case PasscodeOperation.PasscodeCreate:
                    LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_NEW_PASSCODE, sha1Code, OnResponse, passcode);
                    break;
                case PasscodeOperation.PasscodeUpdate:
                    Dictionary<string, string> codes = new Dictionary<string, string>();
                    codes.Add(LocketConstant.LKT_RESET_OLD_PWD, LocketCryptor.GetStrSHA1(_currentPasscode));
                    codes.Add(LocketConstant.LKT_RESET_NEW_PWD, sha1Code);
                    LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_MODIFY_PASSCODE, codes, OnResponse, passcode);
                    break;
                default:
                    LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_VERIFY_PASSCODE, sha1Code, OnResponse, passcode);
                    break;
            }
        }

        private void OnResponse(Request_Type type, HttpStatusCode code, Dictionary<string, object> content, object passcode)
        {
            IsBusy = false;
            okButton.IsEnabled = true;
            LocketAccount account = LocketDataCenter.Instance.AccountInfo;
            // Any status outside 200-299 is a failure, for example 401 or 500.
            if (200 > (int)code || 300 <= (int)code) {
                // Only a failed verify uses up an attempt; a failed create or update leaves the
                // count alone.
                if (Request_Type.REQ_VERIFY_PASSCODE == type) account.UpdatePsdCount(account.PasscodeCount - 1);
                errorText.Text = LocketString.LoadLktString("IDR_STR_ERROR_PASSCODE");
                passcodeBox.Clear();
                confirmBox.Clear();
                return;
            }

            _passcode = (string)passcode;
            // A change calls UpdateAccFromPwd2Device with the old passcode, then
            // UpdateAccFromDevice2Passcode with the new one.
            if (Request_Type.REQ_MODIFY_PASSCODE == type) {
                account.UpdateAccFromPwd2Device(_currentPasscode);
                account.UpdateAccFromDevice2Passcode(_passcode);
            } else if (Request_Type.REQ_VERIFY_PASSCODE == type && account.IsDevEncryptedPv) {
                account.UpdateAccFromDevice2Passcode(_passcode);
            }
            // Every success, in any mode, resets the remaining attempts to 5.
            account.UpdatePsdCount(5);
            HasConfirmed = true;
            Dismiss(true);
        }
    }
}
