/*
 * Serves as one process-wide hub for account, device, sharing and cloud notifications and for
 * pop-up balloons. Callers reach it through Instance. The Send methods raise the matching event
 * only when a handler is attached. The message methods map a message type to a localized text,
 * then show it as a balloon on the UI thread if the user's prompt setting allows. SendSignInMsg
 * links both paths by showing the sign-in balloon before raising its event.
 */
using LOCKet.Model;
using System;

namespace LOCKet
{
    public class LocketNotification
    {
        /// <summary>
        /// Each delegate type backs one event below; those with a parameter hand the file id,
        /// device name or share item to handlers.
        /// </summary>
        public delegate void SignOutDelegate();
        public delegate void SignInDelegate();
        public delegate void ConfirmDeviceDelegate();
        public delegate void ConfirmAuthoDelegate(string fileid);
        public delegate void DistanceSignInDelegate(string device);
        public delegate void KickOutDelegate();
        public delegate void ShareFileDelegate(LocketShareEvent shareItem);
        public delegate void BindCloudDelegate();
        public delegate void RemoveCloudDelegate();

        public event SignOutDelegate SignOutEvent;
        public event SignInDelegate SignInEvent;
        public event ConfirmDeviceDelegate ConfirmDeviceEvent;
        public event ConfirmAuthoDelegate PassAuthenticationEvent;
        public event DistanceSignInDelegate DistanceSignInEvent;
        public event KickOutDelegate KickOutInEvent;
        public event ShareFileDelegate ShareFileEvent;
        public event BindCloudDelegate BindCloudEvent;
        public event RemoveCloudDelegate RemoveCloudEvent;
        /// <summary>
        /// Created once, eagerly; the private constructor keeps other code from making a second
        /// instance, so all subscribers and raisers share these events.
        /// </summary>
        private static readonly LocketNotification _singleInstance = new LocketNotification();
        public static LocketNotification Instance
        {
            get { return _singleInstance; }
        }

        private LocketNotification()
        {
        }

        /// <summary>
        /// Does nothing unless the prompt flag in the settings section of the ini file reads true.
        /// Dispatcher.Invoke runs the block on the application's UI thread, because the panel is a
        /// UI element, and blocks the caller until it finishes. Any error while showing the balloon
        /// is caught and dropped; the balloon slides in and closes after 5000 ms.
        /// </summary>
        private void ShowCustomBalloon(string message, LocketMsgType type)
        {
            if (true != LocketDataCenter.Instance.IniReader.GetFieldBoolValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_PROMPT)) return;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                LocketNotifyPanel pLocketNotify = new LocketNotifyPanel(type);
                pLocketNotify.BalloonText = message;
                try
                {
                    LocketApp.GetNotifyIconSingleInstance().ShowCustomBalloon(pLocketNotify, System.Windows.Controls.Primitives.PopupAnimation.Slide, 5000);
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// Looks up the localized text for each type by resource key, and fills the sign-in text
        /// with the current user name and this machine's name. Types listed with no assignment, and
        /// any type not listed, return an empty string.
        /// </summary>
        private string GetTypeMessage(LocketMsgType type)
        {
            string msg = string.Empty;
            switch (type)
            {
                case LocketMsgType.LKT_REENCRYPT:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_REENCRYPT");
                    break;
                case LocketMsgType.LKT_REDECRYPT:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_REDECRYPT");
                    break;
                case LocketMsgType.LKT_UNAUTHORIZED_DECRYPT:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_UNAUTHORIZE_DECRYPT");
                    break;
                case LocketMsgType.LKT_UNAUTHORIZED_AUTHORIZE:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_UNAUTHORIZE_AUTHORIZE");
                    break;
                case LocketMsgType.LKT_FILE_NOT_EXIST:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_FILE_404");
                    break;
                case LocketMsgType.LKT_INVALID_LKT:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_INVALID_LKT");
                    break;
                case LocketMsgType.LKT_UNAUTHORIZED_ACCESS:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_UNAUTHORIZE_ACCESS");
                    break;
                case LocketMsgType.LKT_SIGNIN:
                    msg = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_SELF_SIGN"),
                                         LocketDataCenter.Instance.AccountInfo.UserName,
                                         Environment.MachineName);
                    break;
                case LocketMsgType.LKT_DECRYPT:
                    msg = LocketString.LoadLktString("IDR_STR_STATUS_DECRYPTED");
                    break;
                case LocketMsgType.LKT_ENCRYPT:
                    msg = LocketString.LoadLktString("IDR_STR_STATUS_ENCRYPTED");
                    break;
                case LocketMsgType.LKT_UPDATE:
                    msg = LocketString.LoadLktString("IDR_STR_STATUS_UPDATED");
                    break;
                case LocketMsgType.LKT_NO_FRIEND:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_USER_404");
                    break;
                case LocketMsgType.LKT_NETWORK:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_NETWORK");
                    break;
                case LocketMsgType.LKT_INVALID_LKT_IMAGE:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_INVALID_LKT_IMAGE");
                    break;
                case LocketMsgType.LKT_NETWORK_NOT_AVAILABLE:
                    msg = LocketString.LoadLktString("IDR_STR_ERROR_SERVER");
                    break;
                case LocketMsgType.LKT_FILE_IN_USE:
                    break;
                case LocketMsgType.LKT_LOCKET_NOT_AVAILABLE:
                    break;
                case LocketMsgType.LKT_SHARE:
                    break;
                case LocketMsgType.LKT_AUTHORIZE:
                    break;
                case LocketMsgType.LKT_VIEW_IMAGE:
                    break;
                case LocketMsgType.LKT_PASSCODE:
                    break;
                case LocketMsgType.LKT_ZKEY_ABSENSE:
                    break;
                case LocketMsgType.LKT_ZKEY_ERROR:
                    break;
                case LocketMsgType.LKT_PASSCODE_ERROR:
                    break;
                case LocketMsgType.LKT_ZKEY_STATUS_NOT_ACTIVE:
                    break;
                case LocketMsgType.LKT_UNAUTHORIZED_OPEN:
                    break;
                case LocketMsgType.LKT_WRITE_FILE_DENIED:
                    break;
            }
            return msg;
        }
        /// <summary>
        /// Passes the looked-up text straight through, so a type with no text still shows a balloon
        /// with empty text.
        /// </summary>
        public void SetErrorMsg(LocketMsgType type)
        {
            ShowCustomBalloon(GetTypeMessage(type), type);
        }
        /// <summary>
        /// Appends only the file name part of the path after a space, so "C:\docs\a.txt" adds
        /// "a.txt". A type whose text is empty or only whitespace shows nothing.
        /// </summary>
        public void SetFileErrorMsg(LocketMsgType type, string file)
        {
            string filename = System.IO.Path.GetFileName(file);
            string errorMsg = GetTypeMessage(type);
            if (0 == errorMsg.Trim().Length) return;
            errorMsg += " ";
            errorMsg += filename;
            if (!string.IsNullOrEmpty(errorMsg))
                ShowCustomBalloon(errorMsg, type);
        }

        /// <summary>
        /// Shows the caller-supplied text as is, and the type is only handed to the panel.
        /// </summary>
        public void SetCustomMsg(LocketMsgType type, string msg)
        {
            ShowCustomBalloon(msg, type);
        }

        /// <summary>
        /// Each Send method checks for a null event first, because raising an event with no
        /// subscribers would throw; handlers run synchronously on the calling thread.
        /// </summary>
        public void SendSignOutMsg()
        {
            if (null == SignOutEvent) return;
            SignOutEvent();
        }
        /// <summary>
        /// Shows the sign-in balloon before raising SignInEvent, so the balloon appears even when
        /// no handler is attached.
        /// </summary>
        public void SendSignInMsg()
        {
            SetErrorMsg(LocketMsgType.LKT_SIGNIN);
            if (null == SignInEvent) return;
            SignInEvent();
        }
        public void SendAuthenticationMsg(string fileid)
        {
            if (null == PassAuthenticationEvent) return;
            PassAuthenticationEvent(fileid);
        }
        public void SendNewDeviceMsg()
        {
            if (null == ConfirmDeviceEvent) return;
            ConfirmDeviceEvent();
        }
        public void SendDistanceSignInMsg(string device)
        {
            if (null == DistanceSignInEvent) return;
            DistanceSignInEvent(device);
        }
        public void SendKickOutMsg()
        {
            if (null == KickOutInEvent) return;
            KickOutInEvent();
        }

        /// <summary>
        /// Written as a positive null check, but it behaves like the other Send methods: with no
        /// handlers, nothing is called.
        /// </summary>
        public void SendShareFileMessage(LocketShareEvent shareItem)
        {
            if (null != ShareFileEvent)
            {
                ShareFileEvent(shareItem);
            }
        }
        public void SendCloudBindMsg()
        {
            if (null == BindCloudEvent) return;
            BindCloudEvent();
        }
        /// <summary>
        /// Raises RemoveCloudEvent, the counterpart of the BindCloudEvent raised by
        /// SendCloudBindMsg.
        /// </summary>
        public void SendCloudUnBindMsg()
        {
            if (null == RemoveCloudEvent) return;
            RemoveCloudEvent();
        }
    };
}
