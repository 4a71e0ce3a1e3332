/*
 * Drives the sign-in window. Input is checked, a sign-in request is sent with the password, device
 * address and code hashed, and RequestCB reacts to the returned HTTP status. On success it fills
 * the shared AccountInfo. If the keys are already backed up, it makes the user create a passcode.
 * Otherwise it produces an encrypted private key, uploads it, and continues in BackupKeyCB.
 * UpdateAccInfo then either refreshes from the server on a background thread or updates local data
 * from the password, and starts tasks. isFirstLogin picks that path, isDeviceSend steers the Enter
 * key, and a countdown thread throttles verification-code requests.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Data;
using System.Threading;
using System.Net;
using LOCKet.Controls;

namespace LOCKet
{
    public partial class LocketSignInWindow : LocketBoardlessWindow
    {
        /// <summary>
        /// Callback for REQ_SIGN_IN. wifiEnabled becomes true only on 200 and false for every other
        /// status, including 401. IsBusy is reset at the end for every status, even those with no
        /// case or an empty case.
        /// </summary>
        void RequestCB(Request_Type type, HttpStatusCode statusCode, 
                        Dictionary<string, object> content, object spcParam)
        {
            LocketApp.wifiEnabled = (HttpStatusCode.OK == statusCode);
            switch (statusCode)
            {
                // The first 401 only switches the view model into phone-validation mode. A later
                // 401 while already in that mode is reported as a wrong code.
                case HttpStatusCode.Unauthorized:
                {
                    if (VM.NeedVaildatePhone)
                    {
                        SendDesktopMsg(LocketMsgType.LKT_VERIFY_CODE, LocketString.LoadLktString("IDR_STR_ERROR_PASSCODE"));
                    }

                    VM.NeedVaildatePhone = true;
                }
                break;

                case HttpStatusCode.BadRequest:
                {
                    // The window is opened modally only on the first 400, because the flag is
                    // cleared here. Later 400s just focus the phone box and show the message.
                    if (isFirstLogin)
                    {
                        isFirstLogin = false;
                        ShowDialog();
                    }

                    PhoneTX.Focus();
                    SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_WRONG_PWD"));
            
                }
                break;

                case HttpStatusCode.OK:
                {
                    // Fields are copied into the single shared AccountInfo instance. The service
                    // type arrives as an integer and is cast to AccountServiceType.
                    LocketAccount account = LocketDataCenter.Instance.AccountInfo;
                    account.UserName = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_USERNAME);
                    account.UserID = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_ID);
                    account.PhoneNumber = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PHONE);
                    account.IsKeyBackedUp = LocketDictionary.GetBoolValue(content, LocketConstant.LKT_SERVER_FIELD_PV1_STATUS);
                    account.UsePasscode = LocketDictionary.GetBoolValue(content, LocketConstant.LKT_SERVER_FIELD_ZCODE);
                    account.Status = LocketDictionary.GetBoolValue(content, LocketConstant.LKT_SERVER_FIELD_STATUS);
                    account.AccountType = (AccountServiceType)(LocketDictionary.GetInt32Value(content, LocketConstant.LKT_SERVER_SERVICE_TYPE));
                    account.UseZKey = LocketDictionary.GetBoolValue(content, LocketConstant.LKT_SERVER_FIELD_USEKEY);

                    account.AccountServiceDue = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_SERVICE_DUE);
                    // Only values longer than 8 characters are trimmed, by their last 8. For
                    // example, a 20-character value keeps its first 12.
                    if ((!string.IsNullOrEmpty(account.AccountServiceDue)) &&
                        account.AccountServiceDue.Length > 8)
                    {
                        //skip timezone
                        account.AccountServiceDue = account.AccountServiceDue.Substring(0, account.AccountServiceDue.Length - 8);
                    }

                    //update account infomation in local
                    if (account.IsKeyBackedUp)
                    {         
                        // Keys already backed up on the server are stored as received.
                        account.UserPublicKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PK);
                        account.UserPrivateKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PV);
                        // The passcode-creation dialog reopens until the user confirms it, so
                        // cancelling cannot skip it. The sign-in window is dismissed first on each
                        // pass.
                        while (!account.UsePasscode)
                        {
                            Dismiss(false);
                            LocketPasscodeWindow passcodeWin = new LocketPasscodeWindow();
                            passcodeWin.CreatePasscode();
                            passcodeWin.ShowDialog();
                            if (passcodeWin.HasConfirmed)
                            {
                                account.UsePasscode = true;
                            }
                        }
                        UpdateAccInfo();
                    }
                    else
                    {
                        // If the server holds a private key, all but its last 64 characters are
                        // the ciphertext and the last 64 are the key. For example, a 200-character
                        // value splits into 136 and 64. The value must have at least 64 characters
                        // for Substring to work.
                        string userPvKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PV);
                        string userPbKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PK);
                        if (!string.IsNullOrEmpty(userPvKey))
                        {
                            string pvEncryp = userPvKey.Substring(0, userPvKey.Length - 64);
                            string pvKey = userPvKey.Substring(userPvKey.Length - 64);
                            string pvPhrase = LocketCryptor.AESDecryptWithKeyHex(pvEncryp, pvKey, LocketConstant.LKT_SHARE_CONNECTIONS_IV);
                            // The decrypted phrase is re-encrypted with the user's password, and
                            // that form is stored.
                            string pvPhraseEncryp = LocketCryptor.EncryptUserPrivateKey(pvPhrase, VM.Password);
                            string pvStr = LocketCryptor.DecryptUserPrivateKey(pvPhraseEncryp, VM.Password);
                            //old user
                            LocketDataCenter.Instance.AccountInfo.UserPrivateKey = pvPhraseEncryp;
                            LocketDataCenter.Instance.AccountInfo.UserPublicKey = userPbKey;
                            // The re-encrypted form replaces userPvKey, so that is what gets
                            // uploaded below.
                            userPvKey = pvPhraseEncryp;
                            
                        }
                        else
                        {
                            // With no key on the server, a new RSA pair is generated using the
                            // password.
                            LocketCryptor.GetRSAKeyPair(VM.Password, out userPbKey, out userPvKey);
                            LocketDataCenter.Instance.AccountInfo.UserPrivateKey = userPvKey;
                            LocketDataCenter.Instance.AccountInfo.UserPublicKey = userPbKey;
                        }

                        // Both keys are uploaded. BackupKeyCB continues only once the server
                        // confirms.
                        var paras = new Dictionary<string, string>();
                        paras.Add(LocketConstant.LKT_SERVER_FIELD_PV, userPvKey);
                        paras.Add(LocketConstant.LKT_SERVER_FIELD_PK, userPbKey);
                        LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_BK_KEYS, paras, BackupKeyCB, null);               
                    }
                }
                break;

                case HttpStatusCode.NotFound:
                {
                    SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_ERROR_USER_404"));
                }
                break;

                case HttpStatusCode.PaymentRequired:
                {

                }
                break;

                case HttpStatusCode.Forbidden:
                {

                }
                break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Ignores callbacks for any other request type. Only 204 NoContent is acted on: the window
        /// is dismissed, a passcode is forced, then the account is updated. Other statuses do
        /// nothing here.
        /// </summary>
        void BackupKeyCB(Request_Type type, HttpStatusCode statusCode,
                       Dictionary<string, object> content, object spcParam)
        {
            if (!(type == Request_Type.REQ_BK_KEYS))
                return;

            switch (statusCode)
            {
                case HttpStatusCode.NoContent:
                {
                    Dismiss(false);
                    while (!LocketDataCenter.Instance.AccountInfo.UsePasscode)
                    {
                        LocketPasscodeWindow passcodeWin = new LocketPasscodeWindow();
                        passcodeWin.CreatePasscode();
                        passcodeWin.ShowDialog();
                        if (passcodeWin.HasConfirmed)
                        {
                            LocketDataCenter.Instance.AccountInfo.UsePasscode = true;
                        }
                    }
                    UpdateAccInfo();
                }
                break;
            }
        }

        /// <summary>
        /// True from the constructor. Set false when automatic sign-in fails, on sign-out, and
        /// after the first 400. It decides which path UpdateAccInfo takes.
        /// </summary>
        bool isFirstLogin;
        /// <summary>
        /// The countdown thread. While it is alive, new verification-code requests are refused.
        /// </summary>
        Thread countingThread;

        public LocketSignInWindow() : base("LocketSignInWindow", false)
        {
            InitializeComponent();
            VM = new AccountSignViewModel();
            DataContext = VM;
            isFirstLogin = true;
            // Preview handler sees every command executed in this window before it runs.
            CommandManager.AddPreviewExecutedHandler(this, cmdNoPaste);
        }

        /// <summary>
        /// Clears both the view-model copy and the password box.
        /// </summary>
        void ClearSensitiveInfo()
        {
            VM.Password = string.Empty;
            UserPassword.Password = string.Empty;
        }

        /// <summary>
        /// Leaves phone-validation mode. On first login the server refresh runs off the UI thread.
        /// Otherwise VM.Password updates the device account before ClearSensitiveInfo wipes it, so
        /// that order must stay. The password count is set to 5 and tasks are started.
        /// </summary>
        void UpdateAccInfo()
        {
            VM.NeedVaildatePhone = false;
            if (isFirstLogin)
            {
                new Thread(new ThreadStart(UpdateAccFromServer))
                {
                    IsBackground = true
                }.Start();
            }
            else
            {
                 LocketDataCenter.Instance.AccountInfo.UpdateAccFromPwd2Device(VM.Password);
                 LocketDataCenter.Instance.AccountInfo.UpdatePsdCount(5);
                 LocketDataCenter.Instance.TaskCenter.InitTask();
                 ClearSensitiveInfo();
            }
        }

        /// <summary>
        /// Runs on a background thread. On failure, Open is marshalled to the application
        /// dispatcher so the window is touched from the UI thread. On success, tasks start from
        /// this thread.
        /// </summary>
        void UpdateAccFromServer()
        {
            if (!LocketDataCenter.Instance.AccountInfo.UpdateAccountFromServer())
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate()
                    {
                        Open();
                    }));
            }
            else
            {
                LocketDataCenter.Instance.TaskCenter.InitTask();
            }
        }

        /// <summary>
        /// Returns whether local account data loaded. On success UpdateAccInfo runs with
        /// isFirstLogin unchanged, so right after construction that means a server refresh. On
        /// failure the window opens for manual sign-in.
        /// </summary>
        bool DoAutoSignIn(string account)
        {   
            if (LocketDataCenter.Instance.AccountInfo.LoadLocalAccInfo(account))
            {
                UpdateAccInfo();
                return true;
            }
            else
            {
                isFirstLogin = false;
                Open();
                return false;
            }
        }

        void SignInFirstLogin(string account)
        {
            // A blank phone or password shows a message and clears IsBusy without sending
            // anything.
            if (account.Length == 0 || 0 == VM.Password.Length)
            {
                SendDesktopMsg(LocketMsgType.LKT_SIGNIN, LocketString.LoadLktString("IDR_STR_ERROR_FIELDS_BLANK"));
                IsBusy = false;
            }
            else
            {
                LocketDataCenter.Instance.AccountInfo.PhoneNumber = account;

                var paras = new Dictionary<string, string>();
                paras.Add(LocketConstant.LKT_SERVER_FIELD_LOGIN, account);
                // Password, MAC address, and code plus a constant are all sent as SHA1 hashes,
                // never in plain text.
                paras.Add(LocketConstant.LKT_SERVER_FIELD_PWD, LocketCryptor.GetStrSHA1(VM.Password));
                paras.Add(LocketConstant.LKT_SERVER_FIELD_DEVICEID, LocketCryptor.GetStrSHA1(LocketMac.GetMacAddress()));
                paras.Add(LocketConstant.LKT_SERVER_FIELD_DEV_CODE, LocketCryptor.GetStrSHA1(VM.Code + LocketConstant.LKT_IV_PHONE_CODE));
                
                // The code is cleared right after hashing, so each entered code is sent once.
                VM.Code = string.Empty;

                LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_SIGN_IN, paras, RequestCB, null);
            }
        }
       
        void CheckDefaultAccount()
        {
            // Prefills the phone box from the settings file, trimmed.
            VM.PhoneNumber = LocketDataCenter.Instance.IniReader.GetFieldValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_ACCOUNT).Trim();
        }

        /// <summary>
        /// Reads the same stored phone and tries local sign-in. The window is shown only if that
        /// fails.
        /// </summary>
        public void SignInWithDefaults()
        {
            string phone = LocketDataCenter.Instance.IniReader.GetFieldValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_ACCOUNT).Trim();
            DoAutoSignIn(phone);
        }

        public override void OnSignedIn()
        {
            // Invoke is synchronous, so the code box is cleared before the window is dismissed.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate()
                {
                    this.signinCode.Text = string.Empty;
                }));
            Dismiss(false);
        }

        public override void OnSignedOut()
        {
            // After sign-out the next local update takes the non-first-login path. The window
            // reopens after a 500 ms pause.
            isFirstLogin = false;
            Thread.Sleep(500);
            Open();

        }

        public override void OnKickOut()
        {
            // Shows the kick-out message, then reopens the window.
            SendDesktopMsg(LocketMsgType.LKT_LKT_ACCOUNT, LocketString.LoadLktString("IDR_STR_PROMOT_KICK_OUT"));
            Open();

        }

        public override void OnDistanceSignedIn(string device)
        {
            // The message includes the name of the device that signed in elsewhere.
            SendDesktopMsg(LocketMsgType.LKT_LKT_ACCOUNT, string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_REMOTE_SIGN"), device));
            Open();
        }

        /// <summary>
        /// Raises a change notification so bound UI follows the countdown. It is also set from the
        /// countdown thread.
        /// </summary>
        public bool IsCounting
        {
            get { return isCounting; }
            set
            {
                isCounting = value;
                OnPropertyChanged("IsCounting");
            }
        }
        bool isCounting;
        #region win events handler
        private void OnKeyDown(object sender, KeyEventArgs e)
        {

            // Before a code has been sent, Enter signs in. Afterwards it submits the code, but
            // only when the code is non-empty.
            if (e.Key == Key.Return)
            {
                if (!isDeviceSend)
                    this.OnSignBtnDown(null, null);
                else
                {
                    if (VM.IsCodeValide)
                        this.OnCodeBtnDown(null, null);
                }
            }

        }

        void OnSignBtnDown(object sender, MouseButtonEventArgs e)
        {
            IsBusy = true;

            // The password box is not bound, so its text is copied into the view model before each
            // request.
            VM.Password = UserPassword.Password;
            SignInFirstLogin(VM.PhoneNumber);
        }

        private void OnCodeChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text counts as a valid code.
            VM.Code = ((TextBox)sender).Text;
            if (VM.Code.Length > 0)
                VM.IsCodeValide = true;
            else
                VM.IsCodeValide = false;
        }

        private void OnVeriCodeBtnDown(object sender, MouseButtonEventArgs e)
        {
            // A running countdown blocks another code request and shows a "try later" message.
            if (countingThread != null && countingThread.IsAlive)
            {
                SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_LATER"));
            }
            else
            {
                IsCounting = true;
                 // The code request runs on its own background thread so the UI is not blocked.
                 new Thread(new ThreadStart(delegate()
                      {
                          LocketDataCenter.Instance.Server.GetVerifyCode(VM.PhoneNumber);
                      }))
                {
                    IsBackground = true
                }.Start();

                countingThread = new Thread(new ThreadStart(delegate()
                    {
                        // The label counts 60 down to 0, one step per second, so about 61 seconds
                        // pass before the label and IsCounting are restored.
                        for (int countDown = 60; countDown >= 0; countDown--)
                        {
                            VM.ButtonString = countDown.ToString();
                            System.Threading.Thread.Sleep(1000);
                        }

                        VM.ButtonString = LocketString.LoadLktString("IDR_STR_LABEL_GET_VERIFY_CODE");
                        IsCounting = false;
                    }));


                countingThread.IsBackground = true;
                countingThread.Start();
            }
        }

        void OnCodeBtnDown(object sender, MouseButtonEventArgs e)
        {
            IsBusy = true;
            // Marks that a code was sent, so Enter switches to the code path. The same sign-in
            // request now carries the entered code.
            isDeviceSend = true;
            VM.Password = UserPassword.Password;
            SignInFirstLogin(VM.PhoneNumber);
        }

        void OnAccountChanged(object sender, TextChangedEventArgs e)
        {
            // Validity and the stored number are both recomputed on every edit.
            VM.IsPhoneValide = LocketValidation.IsTelephone(this.PhoneTX.Text);
            VM.PhoneNumber = this.PhoneTX.Text;
        }

        void OnNumericTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that is not numeric is marked handled, so it never reaches the box.
            e.Handled = !LocketValidation.onlyNumeric(e.Text);
        }

        void cmdNoPaste(object sender, ExecutedRoutedEventArgs e)
        {

            // Only Copy is marked handled and suppressed. Other commands pass through.
            if (e.Command == ApplicationCommands.Copy)
            {
                e.Handled = true;
            }


        }

        void OnLoad(object sender, RoutedEventArgs e)
        {
            // Clears the busy state and prefills the stored phone when the window loads.
            VM.IsBusy = false;
            CheckDefaultAccount();
        }

        void OnSignup(object sender, RequestNavigateEventArgs e)
        {
            // Hides this window and opens a new sign-up window.
            Hide();
            LocketSignUpWindow win = new LocketSignUpWindow();
            win.Open();
        }

        #endregion

        #region ui binding
        /// <summary>
        /// The same instance is the DataContext that the XAML binds to.
        /// </summary>
        AccountSignViewModel VM;
        /// <summary>
        /// False until the code button is pressed. It decides what Enter does.
        /// </summary>
        bool isDeviceSend;
        #endregion
    }
}
