/*
 * Turns server message dictionaries into file-event entries for the message list and into desktop
 * prompts about device sign-ins and received shares. ParseFileMessage reads the sender, file and
 * contact fields and compares the sender with the signed-in account to decide whether the event is
 * the user's own. It then builds and shortens a one-line detail text. The phone, PC and share
 * parsers read their fields through LocketDictionary, pick a localized template and hand the
 * finished text to LocketMsgEmitter. Several members read the current account from
 * LocketDataCenter, so an account must be loaded before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using LOCKet.Model;
using System.Windows;

namespace LOCKet
{
    public class LocketMessage : ViewModelBase
    {
        public LocketMessage()
        {
        }


        /// <summary>
        /// Picks a localized status text for the event type and stores it in EventString. Paired
        /// types, such as an authorization and its received form, share one text, and types not
        /// listed leave EventString as it was.
        /// </summary>
        void MessageBuilder(LocketMsgType msgType)
        {
            switch (msgType)
            {
                case LocketMsgType.WS_AUTHORIZE:
                case LocketMsgType.WS_RECEIVE_AUTHORIZE:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_AUTHORIZED");
                    break;
                case LocketMsgType.WS_DEAUTHORIZE:
                case LocketMsgType.WS_RECEIVE_DEAUTHORIZE:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_DEAUTHORIZED");
                    break;
                case LocketMsgType.WS_ENCRYPT:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_ENCRYPT");
                    break;
                case LocketMsgType.WS_DECRYPT_OWN:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_DECRYPT");
                    break;
                case LocketMsgType.WS_VIEW_OWN:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_OPEN");
                    break;
                case LocketMsgType.WS_APPLY_AUTHORIZE:
                    EventString = LocketString.LoadLktString("IDR_STR_STATUS_REQUEST");
                    break;
            }
        }

        public LOCKet.OSTypeEnum OsType { get; set; }
        public LOCKet.LocketMsgType EventType { get; set; }

        bool isMe;
        public bool IsMe
        {
            get
            {
                return isMe;
            }
            // Setting true replaces InitialName with the upper-cased first letter of the signed-in
            // account's user name, and Substring(0, 1) throws if that name is empty. Setting false
            // keeps whatever InitialName already holds.
            set
            {
                isMe = value;
                if (value)
                {
                    InitialName = LocketDataCenter.Instance.AccountInfo.UserName.Substring(0, 1).ToUpper();
                }
            }
        }

        public string FileOwner { get; set; }
        public string InitialName { get; set; }

        string contact;
        public string Contact
        {
            get
            {
                return contact;
            }
            // InitialName depends on IsMe at the moment Contact is set, so IsMe must be assigned
            // first, as ParseFileMessage's initializer does. For other people, "bob" gives "B",
            // and an empty or null contact leaves InitialName unchanged.
            set
            {
                contact = value;
                if (IsMe)
                {
                    InitialName = LocketDataCenter.Instance.AccountInfo.UserName.Substring(0, 1).ToUpper();
                }
                else if (!string.IsNullOrEmpty(value))
                    InitialName = value.Substring(0, 1).ToUpper();
            }
        }
        /// <summary>
        /// 文件已被对方授权
        /// </summary>
        bool hasAuthorized;
        public bool HasAuthorized
        {
            get { return hasAuthorized; }
            set
            {
                hasAuthorized = value;
                RaisePropertyChangedEvent("HasAuthorized");
            }
        }
        public string MsgDate { get; set; }

        public string MsgDetail { get; set; }

        /// <summary>
        /// 文件操作事件
        /// </summary>
        public string EventString { get; set; }

        public string FileName { get; set; }
        public string FullFileName { get; set;}

        public string FileID { get; set; }
        public string ContactID { get; set; }

        /// <summary>
        /// Builds a list entry from one file-event dictionary. The sender decides the direction,
        /// the event type picks the verb text, and the pieces are joined without separators into
        /// MsgDetail.
        /// </summary>
        public static LocketMessage ParseFileMessage(Dictionary<string, object> msgDic)
        {
            // The type is read with the dictionary indexer, so a message without that key throws
            // KeyNotFoundException. Convert.ToInt32 accepts values such as a boxed long or a
            // numeric string.
            LocketMsgType eventType = (LocketMsgType)Convert.ToInt32(msgDic[LocketConstant.LKT_WS_TYPE]);

            bool isMe = false;
            string from = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_SERVER_FIELD_ZFROM);
            // The event counts as the user's own only when the sender ID equals the account's
            // UserID exactly, compared ordinally and case-sensitively.
            if (LocketDataCenter.Instance.AccountInfo.UserID.Equals(from))
                isMe = true;
            string fileID = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_WS_FIELD_ZFID);

            string fileName = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_WS_FIELD_FILENAME);

            string contact = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_WS_FIELD_CONTACT);
            string time = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_WS_FIELD_TIME);
            string contactID = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_WS_FIELD_CONTACTID);

            string detailMsg = string.Empty;
            string eventString = string.Empty;
            // Event types not matched here leave eventString empty, so the detail is just the
            // contact followed by the file name.
            switch (eventType)
            {
                case LocketMsgType.WS_AUTHORIZE:
                case LocketMsgType.WS_RECEIVE_AUTHORIZE:
                    eventString = LocketString.LoadLktString("IDR_STR_STATUS_AUTHORIZE");
                    break;
                case LocketMsgType.WS_DEAUTHORIZE:
                case LocketMsgType.WS_RECEIVE_DEAUTHORIZE:
                    eventString = LocketString.LoadLktString("IDR_STR_STATUS_DEAUTHORIZE");
                    break;
                case LocketMsgType.WS_VIEW_OWN:
                case LocketMsgType.WS_VIEW_AUTHORIZED:
                    eventString = LocketString.LoadLktString("IDR_STR_STATUS_VIEW");
                    break;
                case LocketMsgType.WS_ENCRYPT:
                    eventString = LocketString.LoadLktString("IDR_STR_STATUS_ENCRYPT");
                    break;
                case LocketMsgType.WS_DECRYPT_OWN:
                    eventString = LocketString.LoadLktString("IDR_STR_STATUS_DECRYPT");
                    break;
                case LocketMsgType.WS_APPLY_AUTHORIZE:
                    // An access request reads by direction: the user's own request uses the
                    // "request to" text, and one from someone else uses the plain request text.
                    if (isMe)
                        eventString = LocketString.LoadLktString("IDR_STR_PROMOT_VIEW_REQUEST_TO");
                    else
                        eventString = LocketString.LoadLktString("IDR_STR_PROMOT_VIEW_REQUEST");
            
                     break;
            }

            // Word order follows direction: other people's events read contact, verb, file, while
            // the user's own read verb, contact, file.
            if (!isMe)
            {
                detailMsg = contact + eventString + fileName;
            }
            else
            {
                detailMsg = eventString + contact + fileName; 
            }

            string displayMsg = detailMsg;
            StringBuilder sb = new StringBuilder();
            string detail = string.Empty;
            // Text over 60 characters keeps its first 60, then "...", then its last 10. A
            // 100-character text becomes 73 characters with characters 60 to 89 dropped, so the
            // end of the file name stays visible.
            if (displayMsg.Length > 60)
            {
                 detail = displayMsg.Substring(0,60);
                 sb.AppendFormat("{0}...{1}",detail,displayMsg.Substring(displayMsg.Length - 10));
            }
            else 
            {
                detail = displayMsg;
                sb.AppendFormat("{0}",detail);
            }

            return new LocketMessage()
            {
                EventType = eventType,
                MsgDate = time,
                MsgDetail = sb.ToString(),
                FileName = fileName,
                IsMe = isMe,
                Contact = contact,
                FileID = fileID,
                ContactID = contactID
            };
        }

        /// <summary>
        /// Announces a phone going online or being removed, and sends nothing unless both the model
        /// and OS keys are present. kickout picks the removal template, otherwise the online one,
        /// and each takes the model as {0}.
        /// </summary>
        public static void ParsePhoneMessage(Dictionary<string, object> msgDic, bool kickout)
        {
            if (!msgDic.ContainsKey(LocketConstant.LKT_SERVER_FIELD_DEV_MODEL)
                || !msgDic.ContainsKey(LocketConstant.LKT_SERVER_FIELD_DEV_OS))
                return;

            string model = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_SERVER_FIELD_DEV_MODEL);

            string os = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_SERVER_FIELD_DEV_OS);

            string promoteMsg = string.Empty;
            if (kickout)
                promoteMsg = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_PHONE_REMOVE"), model);
            else
                promoteMsg = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_PHONE_ONLINE"), model);

            // The OS is matched by prefix, ignoring case, against the Android constant and then
            // the iPhone constant. Any other OS, or a null one, sends no prompt even though the
            // text was built.
            if (os != null && os.StartsWith(LocketConstant.LKT_WS_EVENT_OS_ANDROID, StringComparison.OrdinalIgnoreCase))
            {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SIGN_ANDROID, promoteMsg);
            }
            else if (os != null && os.StartsWith(LocketConstant.LKT_WS_EVENT_OS_IPHONE, StringComparison.OrdinalIgnoreCase))
            {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SIGN_IPHONE, promoteMsg);
            }
        }

        /// <summary>
        /// Announces a PC sign-in, and sends nothing without the model key. Otherwise the model
        /// fills the online template and goes out as a sign-in desktop message.
        /// </summary>
        public static void ParsePCSignMessage(Dictionary<string, object> msgDic)
        {
            if (!msgDic.ContainsKey(LocketConstant.LKT_SERVER_FIELD_DEV_MODEL))
                return;

            string model = LocketDictionary.GetStringValue(msgDic, LocketConstant.LKT_SERVER_FIELD_DEV_MODEL);

            string promoteMsg = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_PC_ONLINE"), model);

            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SIGNIN, promoteMsg);
        }

        /// <summary>
        /// Builds a share event from a server item and notifies only when someone other than the
        /// signed-in user shared the file.
        /// </summary>
        public static void ParseShareFileMessage(Dictionary<string, object> item)
        {
            LocketShareEvent shareEvt =  new LocketShareEvent(){
                OwnerID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_ZFROM),
                FromID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_ZFROM),
                ToID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_ZTO),
                ContactID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_CONTACT_ID),
                FileID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_ZFID),
                FileName = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_FNAME),
                ContactName = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_CONTACT),
                AuthoType = (AuthoTypeEnum)LocketDictionary.GetInt32Value(item, LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE),
                Comment = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_COMMENT),
                CopyRef = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_COPYREF),
                PairID = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_PAIRID),
                ShareDate = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_TIME),
                FileTotalSize = LocketDictionary.GetInt64Value(item, LocketConstant.LKT_SERVER_FIELD_FSIZE),
                IsPrivateShare = LocketDictionary.GetBoolValue(item, LocketConstant.LKT_SERVER_FIELD_ISPRIVATE),
                AccessCode = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_ACCESSCODE)
            };

            // Shares sent by the signed-in user produce no notification or prompt. Other shares go
            // to LocketNotification first and then to a desktop prompt.
            if (!shareEvt.FromID.Equals(LocketDataCenter.Instance.AccountInfo.UserID))
            {
                LocketNotification.Instance.SendShareFileMessage(shareEvt);

                // The prompt's parameter is the value stored under the literal key "contact".
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_RECEIVE_FILE,
                    LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_RECEIVE_SHARE",
                    LocketDictionary.GetStringValue(item, "contact")));
            }
        }

    }
}
