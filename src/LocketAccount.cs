using System;
using System.Collections.Generic;
using System.Linq;

namespace LOCKet
{
    /// <summary>
    /// All the properties about the current login account, and some function
    /// about account, like sign out, update account from passcode to device.
    /// Some of the information is stored locally
    /// </summary>
    public class LocketAccount : LocketMsgEmitter
    {
        //ReaderWriter lock for .pb files
        private System.Threading.ReaderWriterLock rwMutxForBufferReadWrite;
        private string userName;// user name
        private string phoneNumber; // phone number as account
        private string userID; //user id which is used in PB
        private string userMail; // user email address
        private string userBackMail;// user email address for receiving back the token
        private bool isKeyBackedUp; //is backup mail has sent by manual
        private string userPublicKey; // public key
        private string userPrivateKey; // private key
        private string sessionID; //session id is used while communicating with backend server
        private bool useZKey; //flag indicating if zkey is used
        private bool usePasscode; //flag indicating if passcode is used
        private bool status; // user staust
        private bool isDevEncryptedPv; //flag indicating if pv is encrypted with the execution machine's key

        private AccountServiceType accountType;
        private string accountServiceDue; // the due date of the service
        private int passcodeCount;

        /// <summary>
        /// .ctor: subscribe notification from account manager
        /// </summary>
        public LocketAccount()
        {
            UsePasscode = true;
            rwMutxForBufferReadWrite = new System.Threading.ReaderWriterLock();
            LocketDataCenter.Instance.EventMgr.SubscribeEvent("AccountManager", this);
        }

        /// <summary>
        /// UserName property
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        /// <summary>
        /// PhoneNumber property
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        /// <summary>
        /// UserID property
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        /// <summary>
        /// UserEmail property
        /// </summary>
        public string UserMail
        {
            get { return userMail; }
            set { userMail = value; }
        }

        /// <summary>
        /// User backup email
        /// </summary>
        public string UserBackMail
        {
            get { return userBackMail; }
            set { userBackMail = value; }
        }


        /// <summary>
        /// IsKeyBackedUp property
        /// </summary>
        public bool IsKeyBackedUp
        {
            get { return isKeyBackedUp; }
            set { isKeyBackedUp = value; }
        }

        /// <summary>
        /// UserPublicKey property
        /// </summary>
        public string UserPublicKey
        {
            get { return userPublicKey; }
            set { userPublicKey = value; }
        }

        /// <summary>
        /// UserPrivateKey property
        /// </summary>
        public string UserPrivateKey
        {
            get { return userPrivateKey; }
            set { userPrivateKey = value; }
        }

        /// <summary>
        /// SessionID property
        /// </summary>
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }

        /// <summary>
        /// UseZKey property
        /// </summary>
        public bool UseZKey
        {
            get { return useZKey; }
            set { useZKey = value; }
        }

        /// <summary>
        /// UsePasscode property
        /// </summary>
        public bool UsePasscode
        {
            get { return usePasscode; }
            set { usePasscode = value; }
        }

        /// <summary>
        /// Status property
        /// </summary>
        public bool Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// IsDevEncryptedPv property
        /// </summary>
        public bool IsDevEncryptedPv
        {
            get { return isDevEncryptedPv; }
            set { isDevEncryptedPv = value; }
        }


        /// <summary>
        /// Account service type property
        /// </summary>
        public AccountServiceType AccountType
        {
            get { return accountType; }
            set { accountType = value; }
        }
        /// <summary>
        /// Account service due time property
        /// </summary>
        public string AccountServiceDue
        {
            get { return accountServiceDue; }
            set { accountServiceDue = value; }
        }
        public int PasscodeCount
        {
            get { return passcodeCount; }
            set { passcodeCount = value; }
        }

        /// <summary>
        /// Sign out from current account
        /// </summary>
        public override void OnSignedOut()
        {
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                return;
            }
            PasscodeCount=0;
            byte[] sUidB = System.Text.Encoding.UTF8.GetBytes(LocketApp.GetConstIvByte());
            byte[] accountIdB = System.Text.Encoding.UTF8.GetBytes(PhoneNumber);

            //for the update va, the input can be empty
            byte[] sidB = System.Text.Encoding.UTF8.GetBytes(" ");
            byte[] pubB = System.Text.Encoding.UTF8.GetBytes(" ");
            byte[] priB = System.Text.Encoding.UTF8.GetBytes(" ");

            rwMutxForBufferReadWrite.AcquireWriterLock(1440000);

            LocketCoreApi.UpdateUserInfo(ref sUidB[0], sUidB.Length, ref accountIdB[0], accountIdB.Length, ref sidB[0], sidB.Length
                                         , ref pubB[0], pubB.Length, ref priB[0], priB.Length, 1, PasscodeCount);

            LocketDataCenter.Instance.IniReader.UpdateFieldBoolValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_AUTOSIGN, false);

            rwMutxForBufferReadWrite.ReleaseWriterLock();
        }

        /// <summary>
        /// Update the account to use device key
        /// </summary>
        /// <param name="password">current passcode</param>
        public void UpdateAccFromPwd2Device(string password)
        {
            IsDevEncryptedPv = true;
            string privateKey = LocketCryptor.DecryptUserPrivateKey(UserPrivateKey, password);
            string deviceEncrypted = LocketCryptor.EncryptUserPrivateKey(privateKey, LocketMac.GetMacAddress());
            
            UserPrivateKey = deviceEncrypted;
            //Update the passcode count
            PasscodeCount = 5;

            UpdateToBuffer(true);
        }

        /// <summary>
        /// Update the account to use passcode's key
        /// </summary>
        /// <param name="passcode">passcode used to update</param> 
        public void UpdateAccFromDevice2Passcode(string passcode)
        {
            string privateKey = LocketCryptor.DecryptUserPrivateKey(UserPrivateKey, LocketMac.GetMacAddress());
            string passcodeEncrypted = LocketCryptor.EncryptUserPrivateKey(privateKey, passcode);
            UserPrivateKey = passcodeEncrypted;

            IsDevEncryptedPv = false;
            UpdateToBuffer(false);
        }

        /// <summary>
        /// Load the user information from disk
        /// </summary>
        /// <param name="phone">phone number of login in user(for storing password)</param>
        /// <returns>success or not</returns>
        public bool LoadLocalAccInfo(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return false;
            }

            PhoneNumber = phone;
            byte[] sUid = System.Text.Encoding.UTF8.GetBytes(LocketApp.GetConstIvByte());
            byte[] accountId = System.Text.Encoding.UTF8.GetBytes(PhoneNumber);

            byte[] sesionIDBuff = new byte[256];
            byte[] publicKeyBuff = new byte[2048];
            byte[] privateKeyBuff = new byte[3096];

            int width = 0;
            int width2 = 0;
            int width3 = 0;
            int dWidth = 0;
            int statusPasscode = 0;

            rwMutxForBufferReadWrite.AcquireReaderLock(1440000);
            LocketCoreApi.GetUserInfo(ref sUid[0], sUid.Length, ref accountId[0], accountId.Length, ref sesionIDBuff[0], ref width
                                , ref publicKeyBuff[0], ref width2, ref privateKeyBuff[0], ref width3, ref dWidth, ref statusPasscode);
            rwMutxForBufferReadWrite.ReleaseReaderLock();

            SessionID = System.Text.Encoding.UTF8.GetString(sesionIDBuff);
            SessionID = SessionID.Remove(width);
            LocketDataCenter.Instance.Server.SetSidCookie(SessionID);
            PasscodeCount = statusPasscode;

            string pubKey = System.Text.Encoding.UTF8.GetString(publicKeyBuff);
            pubKey = pubKey.Remove(width2);
            UserPublicKey = pubKey;

            string priKey = System.Text.Encoding.UTF8.GetString(privateKeyBuff);
            priKey = priKey.Remove(width3);
            UserPrivateKey = priKey;

            if (1 == dWidth)
            {
                IsDevEncryptedPv = true;
            }
            else
            {
                IsDevEncryptedPv = false;
            }

            if ((string.IsNullOrEmpty(SessionID)) || (string.IsNullOrEmpty(UserPublicKey)) || (string.IsNullOrEmpty(UserPrivateKey)))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Update user information to disk
        /// </summary>
        private void UpdateToBuffer(bool storePwd)
        {
            // Store the account info locally in the settings ini
            LocketDataCenter.Instance.IniReader.UpdateFieldValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_ACCOUNT, PhoneNumber);

            string cookie = LocketDataCenter.Instance.Server.GetSidCookie();

            byte[] sUidB = System.Text.Encoding.UTF8.GetBytes(LocketApp.GetConstIvByte());
            byte[] accountIdB = System.Text.Encoding.UTF8.GetBytes(PhoneNumber);
            byte[] sidB = System.Text.Encoding.UTF8.GetBytes(cookie);
            byte[] pubB = System.Text.Encoding.UTF8.GetBytes(UserPublicKey);
            byte[] priB= System.Text.Encoding.UTF8.GetBytes(UserPrivateKey);

            rwMutxForBufferReadWrite.AcquireWriterLock(1440000);
            LocketCoreApi.UpdateUserInfo(ref sUidB[0], sUidB.Length, ref accountIdB[0], accountIdB.Length, ref sidB[0], sidB.Length
                                         , ref pubB[0], pubB.Length, ref priB[0], priB.Length, storePwd == true ? 1 : 0, PasscodeCount);
            rwMutxForBufferReadWrite.ReleaseWriterLock();
        }

        /// <summary>
        /// Update the passcode times
        /// </summary>
        /// <param name="count">passcode count</param>
        public void UpdatePsdCount(int count)
        {
            PasscodeCount = count;
            byte[] sUidB = System.Text.Encoding.UTF8.GetBytes(LocketApp.GetConstIvByte());
            byte[] accountIdB = System.Text.Encoding.UTF8.GetBytes(PhoneNumber);

            rwMutxForBufferReadWrite.AcquireWriterLock(1440000);

            LocketCoreApi.UpdatePsdCount(ref sUidB[0], sUidB.Length, ref accountIdB[0], accountIdB.Length, count);

            rwMutxForBufferReadWrite.ReleaseWriterLock();
        }


        /// <summary>
        /// Update account information from server
        /// </summary>
        /// <returns>success or not</returns>
        public bool UpdateAccountFromServer()
        {
            Dictionary<string, object> accoDict = LocketDataCenter.Instance.Server.GetUserInfo();
            if (0 == accoDict.Count)
            {
                return false;
            }

            UserName = LocketDictionary.GetStringValue(accoDict, LocketConstant.LKT_SERVER_FIELD_USERNAME);
            UserID = LocketDictionary.GetStringValue(accoDict, LocketConstant.LKT_SERVER_FIELD_ID);
            Status= LocketDictionary.GetBoolValue(accoDict, LocketConstant.LKT_SERVER_FIELD_STATUS);
            PhoneNumber = LocketDictionary.GetStringValue(accoDict, LocketConstant.LKT_SERVER_FIELD_PHONE);
            AccountType = (AccountServiceType)LocketDictionary.GetInt32Value(accoDict, LocketConstant.LKT_SERVER_SERVICE_TYPE);
            UseZKey = LocketDictionary.GetBoolValue(accoDict, LocketConstant.LKT_SERVER_FIELD_USEKEY);

            object Due = "";
            if (accoDict.TryGetValue(LocketConstant.LKT_SERVER_SERVICE_DUE, out Due))
            {
                if(null!= Due)
                    AccountServiceDue = Due.ToString();
                else
                    Due = string.Empty;
            }
            
            if (string.IsNullOrEmpty((string)Due))
                AccountServiceDue = "";
            else
                AccountServiceDue = ((string)Due).Substring(0, Due.ToString().Length - 8);

            return true;
        }
    }
}
