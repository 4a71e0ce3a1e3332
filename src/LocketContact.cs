/*
 * Keeps one contact's state for a bound view: identity and key fields, authorization and
 * permission values, unread flags and a "name  (phone)" label. Most setters store the value and
 * then raise a change notification under the property's name, so the view can refresh. Name and
 * Phone also rebuild QuotePhone, and UnreadCount can switch HasUnreadMsg on.
 */
namespace LOCKet
{
    public class LocketContact :ViewModelBase
    {
        /// <summary>
        /// A new contact starts not updating, not cancelled, with no unread message and not a
        /// separator. AuthoTime shows the localized unauthorized text until real authorization data
        /// is set, and setting it here already raises its change notification.
        /// </summary>
        public LocketContact()
        {
            IsUpdating = false;
            IsCancelSnap = false;
            HasUnreadMsg = false;
            IsSeparator = false;
            AuthoTime = LocketString.LoadLktString("IDR_STR_TP_UNAUTHO");
        }

        public bool IsTemp
        {
            get;set;
        }
     
        private string nameValue;
        public string Name
        {
            get { return nameValue; }
            // QuotePhone is rebuilt here only if Phone already has text. When Phone is set after
            // Name, the Phone setter builds the label instead, so either order gives the same
            // text.
            set
            {
                nameValue = value;
                if (!string.IsNullOrEmpty(Phone))
                    QuotePhone = value + "  (" + Phone + ")";
            }
        }

        public string Capital
        {
            get;set;
        }

        public string FriendId
        {
            get;set;
        }

        public string PublicKey
        {
            get;set;
        }

        private string phoneValue;
        public string Phone
        {
            get { return phoneValue; }
            set
            {
                // The label puts two spaces before the bracketed phone, so Name "Ann" and Phone
                // "5551234" give "Ann  (5551234)". It is rebuilt whenever Name has text, even if
                // the new phone is empty.
                phoneValue = value;
                if(!string.IsNullOrEmpty(Name))
                    QuotePhone = Name + "  (" + value + ")";
                RaisePropertyChangedEvent("Phone");
            }
        }

        public bool IsCancelSnap
        {
            get;set;
        }

        public bool IsAuthorized
        {
            get;set;
        }

        private string fileNameValue;
        public string FileName
        {
            get { return fileNameValue; }
            set
            {
                fileNameValue = value;
                RaisePropertyChangedEvent("FileName");
            }
        }

        private string authoTimeValue;
        public string AuthoTime
        {
            get { return authoTimeValue; }
            set
            {
                authoTimeValue = value;
                RaisePropertyChangedEvent("AuthoTime");
            }
        }

        private string latestMsgValue;
        public string LatestMsg
        {
            get { return latestMsgValue; }
            set
            {
                latestMsgValue = value;
                RaisePropertyChangedEvent("LatestMsg");
            }
        }

        private int permissionValue;
        public int Permission
        {
            get { return permissionValue; }
            set
            {
                permissionValue = value;
                RaisePropertyChangedEvent("Permission");
            }
        }

        private bool isUpdating;
        public bool IsUpdating
        {
            get { return isUpdating; }
            set
            {
                isUpdating = value;
                RaisePropertyChangedEvent("IsUpdating");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChangedEvent("IsSelected");
            }
        }

        private bool hasUnreadMsg;
        public bool HasUnreadMsg
        {
            get {return hasUnreadMsg;}
            set {
                hasUnreadMsg = value;
                RaisePropertyChangedEvent("HasUnreadMsg");
            }
        }

        private int unreadCount;

        public int UnreadCount
        {
            get { return unreadCount; }
            // A positive count turns HasUnreadMsg on, but zero or a negative count leaves it as it
            // was. Clearing the unread flag therefore takes a separate assignment of HasUnreadMsg.
            set { 
                unreadCount = value;
                if (value > 0)
                    HasUnreadMsg = true;

                RaisePropertyChangedEvent("UnreadCount");
            }
        }

        private bool isSeparator;
        public bool IsSeparator
        {
            get { return isSeparator; }
            set
            {
                isSeparator = value;
                RaisePropertyChangedEvent("IsSeparator");
            }
        }

        /// <summary>
        /// This label is derived from Name and Phone: their setters write it, and it has no source
        /// of its own.
        /// </summary>
        private string quotePhoneValue;
        public string QuotePhone
        {
            get { return quotePhoneValue; }
            set
            {
                quotePhoneValue = value;
                RaisePropertyChangedEvent("QuotePhone");
            }
        }
    }
}
