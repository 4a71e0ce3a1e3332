/*
 * Keeps a desktop websocket to the server open while the user is signed in, and turns incoming
 * messages into application actions. Sign-in calls CreateSocket, which replaces any earlier socket
 * and opens a new one. Every close not caused by sign-out reopens the socket when a server address
 * is available. Received text is decrypted for newer app versions, then dispatched by its type
 * field in ParseMessage, which may show desktop messages, refresh account or cloud state, or sign
 * the user out.
 */
using System;
using System.Collections.Generic;
using WebSocket4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LOCKet
{
    // websocket for desktop
    public class LocketWebSocketClient : LocketMsgEmitter
    {
        private WebSocket m_oWebSocket;
        private bool m_bSignedIn = false;
        /// <summary>
        /// True between a sign-out and the next sign-in; socket_Closed checks it so a deliberate
        /// close does not reconnect.
        /// </summary>
        private bool m_bSignedOut = false;

        public LocketWebSocketClient()
        {
            // Registered as "WEBSOCKET" so the event manager can reach the sign-in and sign-out
            // overrides below.
            LocketDataCenter.Instance.EventMgr.SubscribeEvent("WEBSOCKET", this);
        }

        public override void OnSignedIn()
        {
            // Cleared before connecting so that a later drop of the new socket triggers a
            // reconnect.
            m_bSignedOut = false;
            CreateSocket();
        }

        public override void OnSignedOut()
        {
            // close socket
            m_bSignedOut = true;
            m_bSignedIn = false;
            // Only an open socket is closed. Because m_bSignedOut is already true, the resulting
            // Closed event does not reconnect.
            if (null != m_oWebSocket && m_oWebSocket.State == WebSocketState.Open) m_oWebSocket.Close();
        }

        public override void OnKickOut()
        {
            OnSignedOut();
        }

        public override void OnDistanceSignedIn(string device)
        {
            OnSignedOut();
        }
    #region Private Method
        void socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            string msg = e.Message;
            // decrypt
            string verString = LocketString.LoadLktString("IDR_LOCKET_VERSION");
            verString = verString.Replace(".", "");
            // The version's digits are joined into one number: "1.0.7" gives 107, which is above
            // 106, so the payload is decrypted, while "1.0.6" gives 106 and is parsed as received.
            // Any non-digit character makes Convert.ToInt32 throw.
            if (Convert.ToInt32(verString) > 106)
            {
                // The key is the first 32 characters of GetStrSHA1 applied to the user ID written
                // twice. The decrypted text then passes through ConvertHex2String before parsing.
                string key = LocketCryptor.GetStrSHA1(LocketDataCenter.Instance.AccountInfo.UserID + LocketDataCenter.Instance.AccountInfo.UserID).Substring(0, 32);
                msg = LocketCryptor.AESDecrypt(msg, key, "FEDCBA9876543210");
                msg = LocketCryptor.ConvertHex2String(msg);
            }
            ParseMessage(msg);
        }

        void socket_Closed(object sender, EventArgs e)
        {
            if (m_bSignedOut) return; // user trigger signout

            // Any other close, including a drop by the server, immediately opens a fresh socket.
            CreateSocket();
        }

        void socket_Opened(object sender, EventArgs e)
        {
            if (!m_bSignedIn)
            {
                m_bSignedIn = true;
            }
        }

        /// <summary>
        /// Reads the numeric type field and dispatches on it. Authorization and feedback types and
        /// unknown values are ignored, and several types sign the user out after handling.
        /// </summary>
        private void ParseMessage(string msg)
        {
            Dictionary<string, object> objMsg = LocketString.Convert2Dictionary(msg);
            LocketMsgType msgType = (LocketMsgType)LocketDictionary.GetInt32Value(objMsg, LocketConstant.LKT_WS_TYPE);
            switch (msgType)
            {
                case LocketMsgType.WS_AUTHORIZE:
                case LocketMsgType.WS_RECEIVE_AUTHORIZE:
                case LocketMsgType.WS_APPLY_AUTHORIZE:
                case LocketMsgType.WS_DEAUTHORIZE:
                case LocketMsgType.WS_RECEIVE_DEAUTHORIZE:
                    break;
                case LocketMsgType.WS_RECEIVE_SHARE_FILE: // LOCKet2 fileshare message
                    LocketMessage.ParseShareFileMessage(objMsg);
                    break;
                case LocketMsgType.WS_ALLOW_VIEW: //Accept dialog
                case LocketMsgType.WS_ALLOW_AUTHO_FILE://auth file
                case LocketMsgType.WS_ALLOW_DECRYPT://Auto decrypt dialog
                case LocketMsgType.WS_ALLOW_SHARE://Accept fileshare message
                    {
                        // All four allow types send the same authentication message, carrying the
                        // value under LKT_SERVER_FIELD_ZFID; a missing field throws
                        // KeyNotFoundException.
                        LocketNotification.Instance.SendAuthenticationMsg(objMsg[LocketConstant.LKT_SERVER_FIELD_ZFID].ToString());
                    }
                    break;
                case LocketMsgType.WS_PC_SIGNIN:
                    {
                        LocketMessage.ParsePCSignMessage(objMsg);
                        // A sign-in from another PC is reported and then ends this session.
                        LocketMsgEmitter.SignOut();
                    }
                    break;
                case LocketMsgType.WS_PHONE_SIGNIN:
                    {
                        LocketMessage.ParsePhoneMessage(objMsg, false);
                    }
                    break;
                case LocketMsgType.WS_KICKOUT_BY_PHONE:
                    {
                        LocketMessage.ParsePhoneMessage(objMsg, true);
                        LocketMsgEmitter.SignOut();
                    }
                    break;
                case LocketMsgType.WS_PASSWORD_CHANGED:
                    {
                        string tmpTime = LocketDictionary.GetStringValue(objMsg, LocketConstant.LKT_SERVER_FIELD_TIME);
                        // Indexing "model" directly throws KeyNotFoundException if the message
                        // lacks it, while the time is read through a helper.
                        object tmpModel = objMsg["model"];
                        // The time and model fill the localized prompt, which is shown before the
                        // sign-out.
                        string tmp = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_PWD_CHANGED"), tmpTime, tmpModel);
                        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_PASSWORD, tmp);
                        LocketMsgEmitter.SignOut();
                    }
                    break;
                case LocketMsgType.WS_PASSCODE_CHANGED:
                    {
                        string tmpTime = LocketDictionary.GetStringValue(objMsg, LocketConstant.LKT_SERVER_FIELD_TIME);
                        object tmpModel = objMsg["model"];
                        string tmp = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_PSD_CHANGED"), tmpTime, tmpModel);
                        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_PASSCODE, tmp);
                        LocketMsgEmitter.SignOut();
                    }
                    break;
                case LocketMsgType.WS_ACCOUNT_UPDATE:
                    {
                        LocketDataCenter.Instance.AccountInfo.UpdateAccountFromServer();
                    }
                    break;
                case LocketMsgType.WS_REPLY_FEEDBACK: //do nothing
                    break;
                case LocketMsgType.WS_CLOUD_DISK_CONNECTED:
                    {
                        LocketMsgEmitter.BindCloud();
                    }
                    break;
                case LocketMsgType.WS_CLOUD_DISK_REMOVED:
                    {
                        LocketMsgEmitter.UnBindCloud();
                    }
                    break;
                default:
                    break;
            }
        }

        void CreateSocket()
        {
            string url = LocketDataCenter.Instance.Server.GetUnsUrl();
            // A null or empty address leaves the current socket untouched, and no connection is
            // attempted.
            if (!string.IsNullOrEmpty(url))
            {
                List<KeyValuePair<string, string>> cookie = new List<KeyValuePair<string, string>>();
                cookie.Add(new KeyValuePair<string, string>(LocketConstant.LKT_SERVER_FIELD_COOKIE,
                    LocketDataCenter.Instance.Server.GetSidCookie()));

                List<KeyValuePair<string, string>> header = new List<KeyValuePair<string, string>>();
                header.Add(new KeyValuePair<string, string>("x-zz-app-version",
                    LocketString.LoadLktString("IDR_LOCKET_VERSION")));
                if (null != m_oWebSocket)
                {
                    // Handlers are detached before disposing, so events from the old socket,
                    // including its Closed event, no longer reach this client and cannot start
                    // another reconnect.
                    m_oWebSocket.Opened -= socket_Opened;
                    m_oWebSocket.Closed -= socket_Closed;
                    m_oWebSocket.MessageReceived -= socket_MessageReceived;
                    m_oWebSocket.Dispose();
                }
                if (url.StartsWith("ws", StringComparison.CurrentCultureIgnoreCase))
                    m_oWebSocket = new WebSocket(url, string.Empty, cookie, header, string.Empty, string.Empty, WebSocketVersion.None);
                else
                    m_oWebSocket = new WebSocket("ws://" + url, string.Empty, cookie, header, string.Empty, string.Empty, WebSocketVersion.None);
                m_oWebSocket.Opened += new EventHandler(socket_Opened);
                m_oWebSocket.Closed += new EventHandler(socket_Closed);
                m_oWebSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(socket_MessageReceived);

                m_oWebSocket.Open();
            }
        }
    #endregion
        public void InitWebSocket()
        {
        }
    }
}
