/*
 * Drives a phone-based sign-up in two stages. First the user asks for an SMS code, which also
 * starts a 60-second countdown, and gets the code checked by the server. Then the user enters an
 * alias and password and sends the sign-up request. If the server's reply carries a key pair, its
 * private key is decrypted and re-encrypted with the user's password; otherwise a new RSA pair is
 * made locally. Either way the pair is backed up to the server, and a passcode is then required
 * before tasks start. Worker threads and async callbacks share the view model and
 * `LocketDataCenter.Instance.AccountInfo`, and the plain password stays in `viewModel.Password`
 * until the backup succeeds.
 */
using LOCKet.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace LOCKet
{
    /// <summary>
    /// LocketSignUpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LocketSignUpWindow : LocketBoardlessWindow
    {
        #region Property
        /// <summary>
        /// Bound as the DataContext and shared by UI handlers, worker threads and server callbacks;
        /// it holds the phone number, code and plain password across the whole flow.
        /// </summary>
        private AccountSignViewModel viewModel;
        /// <summary>
        /// The countdown thread; `OnSendCode` checks `IsAlive` so a new code cannot be requested
        /// while the 60-second count is still running.
        /// </summary>
        Thread threadCounter;
        private bool _couldRegister;
        /// <summary>
        /// True only while the verification-code box holds non-whitespace text; set in
        /// `onVerifyCodeChange`.
        /// </summary>
        public bool CouldRegister
        {
            get
            {
                return _couldRegister;
            }


            set
            {
                _couldRegister = value;
                OnPropertyChanged("CouldRegister");
            }
        }
        
        
        private bool _isCounting;
        public bool IsCounting
        {
            get
            {
                return _isCounting;
            }


            set
            {
                _isCounting = value;
                OnPropertyChanged("IsCounting");
            }
        }

        public bool IsPasswordValid { get; set; }
        #endregion

        /// <summary>
        /// Sets `NeedVaildatePhone` so the window starts in the phone-verification stage;
        /// `ResponseVerificationCodeParse` clears it once the code is accepted.
        /// </summary>
        public LocketSignUpWindow() : base("LocketSignUpWindow", false)
        {
            InitializeComponent();
            viewModel = new AccountSignViewModel();
            viewModel.NeedVaildatePhone = true;
            DataContext = viewModel;
            // A preview handler runs before any command executes in this window, so `OnCheckPaste`
            // can mark the Copy command handled and stop it from running.
            CommandManager.AddPreviewExecutedHandler(this, OnCheckPaste);
        }

        #region CallBack
        private void OnCheckPaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy)
            {
                e.Handled = true;
            }
        }

        private void OnVerifyCodePreTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting `Handled` drops the typed text whenever `onlyNumeric` rejects it, so only
            // digits reach the code box.
            e.Handled = !LocketValidation.onlyNumeric(e.Text);
        }

        private void OnSendCode(object sender, MouseButtonEventArgs e)
        {
            if (threadCounter != null && threadCounter.IsAlive)
            {
                SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_LATER"));
                return;
            }
            // `GetSignUpCode` returns the status synchronously, so the call runs on a background
            // thread to keep the UI responsive.
            Thread threadSend = new Thread(ThreadSendVerificationCode);
            threadSend.IsBackground = true;
            threadSend.Start();
        }

        private void StartSendCode()
        {
            threadCounter = new Thread(ThreadCountSending);
            threadCounter.IsBackground = true;
            threadCounter.Start();
        }
        /// <summary>
        /// Checks the SMS code without creating the account. The code plus a constant suffix is
        /// hashed with SHA1, and the reply goes to `ResponseVerificationCodeParse`.
        /// </summary>
        private void onRegister(object sender, RoutedEventArgs e)
        {
            viewModel.IsBusy = true;
            LocketDataCenter.Instance.AccountInfo.PhoneNumber = viewModel.PhoneNumber;
            Dictionary<string, string> dictNoKeys = new Dictionary<string, string>();
            dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_PHONE, viewModel.PhoneNumber);
            dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_DEV_CODE, LocketCryptor.GetStrSHA1(viewModel.Code + LocketConstant.LKT_IV_PHONE_CODE));
            LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_VERIFY_PHONE_CODE, dictNoKeys, ResponseVerificationCodeParse, null);
           
        }

        private void onPhoneNumberChange(object sender, TextChangedEventArgs e)
        {
            viewModel.IsPhoneValide = LocketValidation.IsTelephone(PhoneTX.Text);
            viewModel.PhoneNumber = ((WatermarkTextBox)sender).Text; 
        }
        private void onVerifyCodeChange(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input counts as empty. `viewModel.Code` is updated only for
            // non-empty text, so clearing the box leaves the last code in the view model.
            if (VerifyCodeTx.Text.Trim().Length > 0)
            {
                CouldRegister = true;
                viewModel.Code = VerifyCodeTx.Text;
            }
            else
            {
                CouldRegister = false;
            }
        }

        private void onSendRegisterRequest(object sender, RoutedEventArgs e)
        {

            // Each check runs in order; the first one that fails shows its message and nothing is
            // sent. Only input that passes every check reaches the request below.
            if (!PwdBoxOne.Password.Equals(PwdBoxTwo.Password))
            {
                SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_WRONG_PWD"));
            }
            else if (PwdBoxOne.Password.Length < 8)
            {
                SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_LENGTH"));
            }
            else if (!LocketValidation.IsPasswordValid(PwdBoxOne.Password))
            {
                SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_RULE"));
            }
            else if (viewModel.Alise.Trim().Length == 0)
            {
                SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_ALISE_EMPTY"));
            }
            else if (PwdBoxOne.Password.Length < 8)
            {
                SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_LENGTH"));
            }
            else
            {
                viewModel.IsBusy = true;
                viewModel.Password = PwdBoxOne.Password;
                Dictionary<string, string> dictNoKeys = new Dictionary<string, string>();
                dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_PHONE, viewModel.PhoneNumber);
                dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_USERNAME, viewModel.Alise);
                // Only the SHA1 of the password goes to the server. The plain value stays in
                // `viewModel.Password` because the key handling in `ResponseRSAKeysParse` and
                // `ThreadGenRSAKeys` needs it.
                dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_PWD, LocketCryptor.GetStrSHA1(viewModel.Password));
                // The device identifier sent is the SHA1 of the MAC address string.
                dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_DEVICEID, LocketCryptor.GetStrSHA1(LocketMac.GetMacAddress()));
                dictNoKeys.Add(LocketConstant.LKT_SERVER_FIELD_DEV_CODE, LocketCryptor.GetStrSHA1(viewModel.Code + LocketConstant.LKT_IV_PHONE_CODE));
                // The code is cleared once its hash is in the request, so a later request must use
                // a new code.
                viewModel.Code = string.Empty;
                LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_SIGN_UP, dictNoKeys, ResponseRSAKeysParse, null);
            }
        }
        private void onCheckPolicy(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string url = "https://www.minelin.com/support/policy";
            Process.Start(url);
        }
        #endregion

        #region PrivateMethod

        /// <summary>
        /// Status 409 shows the re-sign-up message and 400 the bad-phone message. Any 2xx starts
        /// the countdown, and any other status shows nothing.
        /// </summary>
        private void ThreadSendVerificationCode()
        {
            LocketDataCenter.Instance.AccountInfo.PhoneNumber = viewModel.PhoneNumber;
            HttpStatusCode code = LocketDataCenter.Instance.Server.GetSignUpCode(viewModel.PhoneNumber);
            if (HttpStatusCode.Conflict == code)
            {
                SendDesktopMsg(LocketMsgType.LKT_GET_PHONE_CODE, LocketString.LoadLktString("IDR_STR_PROMOT_RESIGNUP"));
            }
            else if (HttpStatusCode.BadRequest == code)
            {
                SendDesktopMsg(LocketMsgType.LKT_GET_PHONE_CODE, LocketString.LoadLktString("IDR_STR_ERROR_BAD_PHONE"));
            }
            else if ((int)code >= 200 && (int)code < 300)
                StartSendCode();
        }
        private void ThreadCountSending()
        {
            IsCounting = true;
            viewModel.IsCodeTimeOut = false;
            // Counts from 60 down to 0 inclusive, so the loop runs 61 times: the button shows "60"
            // through "0" over about 61 seconds.
            for (int i = 60; i >= 0; i--)
            {
                viewModel.ButtonString = i.ToString();
                Thread.Sleep(1000);
            }
            viewModel.ButtonString = LocketString.LoadLktString("IDR_STR_LABEL_GET_VERIFY_CODE");
            viewModel.IsBusy = false;
            // `IsCodeTimeOut` goes back to true only after the count ends, together with the
            // default button label.
            viewModel.IsCodeTimeOut = true;
            IsCounting = false;
        }
        private void GenRSAKeys()
        {
            Thread threadGen = new Thread(ThreadGenRSAKeys);
            threadGen.IsBackground = true;
            threadGen.Start();
        }
        /// <summary>
        /// Fallback when the sign-up reply carries no keys. The pair is derived with the plain
        /// password, stored in the account and backed up through `REQ_BK_KEYS`.
        /// </summary>
        private void ThreadGenRSAKeys()
        {
            string strPrivate, strPublic;
            LocketCryptor.GetRSAKeyPair(viewModel.Password, out strPublic, out strPrivate);
            Dictionary<string, string> dictRSAKeys = new Dictionary<string, string>();
            dictRSAKeys.Add(LocketConstant.LKT_SERVER_FIELD_PV, strPrivate);
            dictRSAKeys.Add(LocketConstant.LKT_SERVER_FIELD_PK, strPublic);
            LocketDataCenter.Instance.AccountInfo.UserPrivateKey = strPrivate;
            LocketDataCenter.Instance.AccountInfo.UserPublicKey = strPublic;
            LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_BK_KEYS, dictRSAKeys, BackKeysResponse, null);
        }
        /// <summary>
        /// Handles the sign-up reply. On 200 it fills the account from the response, then either
        /// re-protects the server's keys or falls back to `GenRSAKeys`.
        /// </summary>
        private void ResponseRSAKeysParse(Request_Type type, HttpStatusCode code, Dictionary<string, object> content, object obj)
        {
            if (type != Request_Type.REQ_SIGN_UP)
                return;
            switch (code)
            {
                case HttpStatusCode.OK:
                    LocketAccount account = LocketDataCenter.Instance.AccountInfo;
                    account.UserName = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_USERNAME);
                    account.PhoneNumber = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PHONE);
                    account.UserID = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_ID);
                    string privateTwins = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PV);
                    string publicKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PK);
                    if (!string.IsNullOrEmpty(publicKey) && !string.IsNullOrEmpty(privateTwins))
                    {
                        // The last 64 characters of `privateTwins` are the AES key in hex and the
                        // rest is the ciphertext. For example, a 200-character value gives a
                        // 136-character `aesEnc` and a 64-character `aesKey`.
                        string aesEnc = privateTwins.Substring(0, privateTwins.Length - 64);
                        string aesKey = privateTwins.Substring(privateTwins.Length - 64, 64);
                        string privateKey = LocketCryptor.AESDecryptWithKeyHex(aesEnc, aesKey, LocketConstant.LKT_SHARE_CONNECTIONS_IV);
                        // The decrypted private key is re-encrypted with the user's password. Only
                        // this encrypted form is stored in the account and sent in the backup.
                        string privateEnc = LocketCryptor.EncryptUserPrivateKey(privateKey, viewModel.Password);
                        string privateDec = LocketCryptor.DecryptUserPrivateKey(privateEnc, viewModel.Password);
                        Dictionary<string, string> dictRSAKeysReplace = new Dictionary<string, string>();
                        dictRSAKeysReplace.Add(LocketConstant.LKT_SERVER_FIELD_PV, privateEnc);
                        dictRSAKeysReplace.Add(LocketConstant.LKT_SERVER_FIELD_PK, publicKey);
                        LocketDataCenter.Instance.AccountInfo.UserPrivateKey = privateEnc;
                        LocketDataCenter.Instance.AccountInfo.UserPublicKey = publicKey;
                        LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_BK_KEYS, dictRSAKeysReplace, BackKeysResponse, null);
                    }
                    else
                    {
                        // Either key missing or empty in the reply leads to local key generation
                        // instead.
                        GenRSAKeys();
                    }
                    break;
                // For 400, 401 and any other non-200 status, `IsBusy` is cleared so the user can
                // try again; 400 and 401 also show a message.
                case HttpStatusCode.BadRequest:
                    SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_RESIGNUP"));
                    viewModel.IsBusy = false;
                    break;
                case HttpStatusCode.Unauthorized:
                    SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_INPUT_PSD"));
                    viewModel.IsBusy = false;
                    break;
                default:
                    viewModel.IsBusy = false;
                    break;
            }             
        }

        private void ResponseVerificationCodeParse(Request_Type type, HttpStatusCode code, Dictionary<string, object> content, object obj)
        {
            // `IsBusy` is cleared before the type check, so any reply routed here ends the busy
            // state.
            viewModel.IsBusy = false;
            if (type != Request_Type.REQ_VERIFY_PHONE_CODE)
                return;
            // Only 204 counts as an accepted code and moves the window past phone verification;
            // every other status shows the wrong-code message.
            if (HttpStatusCode.NoContent == code)
                viewModel.NeedVaildatePhone = false;
            else
                SendDesktopMsg(LocketMsgType.LKT_VERIFY_CODE, LocketString.LoadLktString("IDR_STR_ERROR_PASSCODE"));
        }
        /// <summary>
        /// Final step after the keys are backed up. It closes this window, requires a passcode,
        /// updates the account and starts the task center.
        /// </summary>
        private void BackKeysResponse(Request_Type type, HttpStatusCode code, Dictionary<string, object> content, object obj)
        {
            if (type != Request_Type.REQ_BK_KEYS)
                return;
            if (HttpStatusCode.NoContent == code)
            {
                Dismiss(true);
                SendDesktopMsg(LocketMsgType.LKT_SIGNIN, LocketString.LoadLktString("IDR_STR_PROMOT_SIGNUP_DONE"));
                bool flag = false;
                // A passcode window that closes without `HasConfirmed` is followed by a new one,
                // so the flow cannot continue until a passcode is created and confirmed.
                while (!flag)
                {
                    LocketPasscodeWindow lockWin = new LocketPasscodeWindow();
                    lockWin.CreatePasscode();
                    lockWin.ShowDialog();
                    if (lockWin.HasConfirmed)
                    {
                        flag = true;
                    }
                }
                LocketDataCenter.Instance.AccountInfo.UsePasscode = true;
                LocketDataCenter.Instance.AccountInfo.Status = false;
                // The account update uses the plain password, which is cleared from the view model
                // right after.
                LocketDataCenter.Instance.AccountInfo.UpdateAccFromPwd2Device(viewModel.Password);
                LocketDataCenter.Instance.TaskCenter.InitTask();
                viewModel.IsBusy = false;
                viewModel.Password = string.Empty;
            }

        }
        #endregion

    }
}
