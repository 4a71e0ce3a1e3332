/*
 * Holds the state of an entry screen with a phone number, Password, Code and Alise text, a button
 * caption, and flags for busy, phone and code validity, phone validation and code timeout. Every
 * property setter raises a changing notification through the base class, stores the value, then
 * raises a changed notification, so bound views follow each write. The constructor sets the
 * starting state: caption loaded by resource key, all text empty, and every flag false except
 * IsCodeTimeOut. No property reads or updates another; outside callers must set each flag
 * themselves.
 */
namespace LOCKet
{
    public class AccountSignViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields; each is read and written only through its matching property below, so no
        /// write skips the notifications.
        /// </summary>
        private string phoneNumber;
        private string password;
        private string code;
        private bool isphonevalid;
        private string buttonstring;
        private bool isbusy;
        private bool isNeedvalidate;
        private string alise;
        private bool isCodevalid;
        private bool timeout;

        public AccountSignViewModel()
        {
            LogTool.Logger.LogFunction();

            this.IsPhoneValide = false;
            this.ButtonString = LocketString.LoadLktString("IDR_STR_LABEL_GET_VERIFY_CODE");
            this.IsBusy = this.IsPhoneValide = false;
            this.NeedVaildatePhone = false;
            // The chained assignment runs right to left, so the Alise, Code, Password and
            // PhoneNumber setters each run in turn, and each raises its own pair of notifications
            // with an empty, non-null string.
            this.PhoneNumber = this.Password = this.Code = this.Alise = string.Empty;
            // IsCodeTimeOut is the only flag that starts true.
            this.IsCodeTimeOut = true;
        }

        /// <summary>
        /// Like every property here, the setter notifies even when the new value equals the old
        /// one, so listeners get a notification on every assignment.
        /// </summary>
        public bool NeedVaildatePhone
        {
            get {
                return isNeedvalidate; }
            set
            {
                this.RaisePropertyChangingEvent("NeedVaildatePhone");
                isNeedvalidate = value;
                this.RaisePropertyChangedEvent("NeedVaildatePhone");
            }
        }
        public bool IsBusy {
            get {
                return isbusy; }
            set
            {
                this.RaisePropertyChangingEvent("IsBusy");
                isbusy = value;
                this.RaisePropertyChangedEvent("IsBusy");
            }
        }
        public bool IsCodeTimeOut {
            get {
                return timeout; }
            set
            {
                this.RaisePropertyChangingEvent("IsCodeTimeOut");
                timeout = value;
                this.RaisePropertyChangedEvent("IsCodeTimeOut");
            }
        }
        public string ButtonString {
            get {
                return buttonstring; }
            set
            {
                this.RaisePropertyChangingEvent("ButtonString");
                buttonstring = value;
                this.RaisePropertyChangedEvent("ButtonString");
            }
        }
        public bool IsPhoneValide
        {
            get {
                return isphonevalid; }
            set
            {
                this.RaisePropertyChangingEvent("IsPhoneValide");
                isphonevalid = value;
                this.RaisePropertyChangedEvent("IsPhoneValide");
            }
        }
        public string PhoneNumber {
            get {
                return phoneNumber; }
            set
            {
                this.RaisePropertyChangingEvent("PhoneNumber");
                phoneNumber = value;
                this.RaisePropertyChangedEvent("PhoneNumber");
            }
        }
        public string Password {
            get {
                return password;
            }
            set    {
                this.RaisePropertyChangingEvent("Password");
                password = value;
                this.RaisePropertyChangedEvent("Password");
            }
        }
        public string Code {
            get {
                return code;
            }
            set {
                this.RaisePropertyChangingEvent("Code");
                code = value;
                this.RaisePropertyChangedEvent("Code");
            }
        }
        /// <summary>
        /// The constructor never assigns this flag, so it starts at the default false.
        /// </summary>
        public bool IsCodeValide {
            get {
                return isCodevalid;
            }
            set {
                this.RaisePropertyChangingEvent("IsCodeValide");
                isCodevalid = value;
                this.RaisePropertyChangedEvent("IsCodeValide");
            }
        }
        public string Alise {
            get {
                return alise;
            }
            set {
                this.RaisePropertyChangingEvent("Alise");
                alise = value;
                this.RaisePropertyChangedEvent("Alise");
            }
        }
    }
}
