/*
 * Holds a user name, a password and a busy flag, each exposed as a property that raises changing
 * and changed notifications around the write. The constructor stores the given name and password
 * through those setters, so notifications fire during construction, and starts IsBusy as false.
 */
namespace LOCKet{
    public class SignInViewModel : ViewModelBase{
        public SignInViewModel(string username, string userpwd){
            LogTool.Logger.LogFunction();

            this.UserName = username;
            this.UserPassword = userpwd;
            this.IsBusy = false;
        }
        public bool IsBusy {
            get {
                return isbusy;
            }
            set	{
                this.RaisePropertyChangingEvent("IsBusy");
                isbusy = value;
                this.RaisePropertyChangedEvent("IsBusy");
            }
        }
        public string UserName {
            get {
                return username;
            }
            set	{
                this.RaisePropertyChangingEvent("UserName");
                username = value;
                this.RaisePropertyChangedEvent("UserName");
            }
        }
        public string UserPassword {
            get {
                return userpwd;
            }
            set	{
                this.RaisePropertyChangingEvent("UserPassword");
                userpwd = value;
                this.RaisePropertyChangedEvent("UserPassword");
            }
        }

        /// <summary>
        /// Backing fields, read and written only through the properties above.
        /// </summary>
        private string username;
        private string userpwd;
        private bool isbusy;
    }

}
