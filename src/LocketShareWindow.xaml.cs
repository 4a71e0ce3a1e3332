/*
 * Shares the file handed to it as a task with chosen contacts, with full or read-only rights.
 * LaunchTask stores the task argument and opens the window only for a non-link file of at most 50
 * MiB. On load, a worker thread fetches contacts through the dispatcher, and typed phone numbers
 * are checked with the server and added at the top. Share binds cloud storage, then encrypts a new
 * file or fetches an existing file's metadata and deselects contacts who already hold the same
 * rights. The file, comment and remaining contacts then go to the share center window, which
 * closes this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LOCKet.Controls;
using LOCKet.Files;
using LOCKet.Task;
using LOCKet.ViewModel;
using Xceed.Wpf.Toolkit;

namespace LOCKet
{
    public partial class LocketShareWindow : LocketBoardlessWindow , ILocketTask
    {
        /// <summary>
        /// Set by LaunchTask; its TaskFile and UserPrivateKey are read throughout the share path,
        /// so LaunchTask must run before any share click.
        /// </summary>
        TaskInfoStruc mTaskArg;
        bool isPhoneValide;
        bool hasContacts;
        LKTObservableCollection<LocketContact> contacts;
        string comments;
        string fileName;
        bool needBindCloud;
        bool hasSelected;

        /// <summary>
        /// Each setter raises change notification by a literal name, so a renamed property needs
        /// its string changed too or XAML bindings stop updating.
        /// </summary>
        public bool IsPhoneValide
        {
            get { return this.isPhoneValide; }
            set 
            { 
                this.isPhoneValide = value;
                this.OnPropertyChanged("IsPhoneValide");
            }
        }
        /// <summary>
        /// After construction this file only ever sets it to true, once a contact is loaded or
        /// added.
        /// </summary>
        public bool HasContacts
        {
            get { return this.hasContacts; }
            set
            {
                this.hasContacts = value;
                this.OnPropertyChanged("HasContacts");
            }
        }

        public LKTObservableCollection<LocketContact> Contacts
        {
            get { return this.contacts;}
            set 
            {
                this.contacts = value;
                this.OnPropertyChanged("Contacts");
            }
        }

        public string Comment
        {
            get { return this.comments; }
            set { this.comments = value; this.OnPropertyChanged("Comment"); }
        }
        public bool NeedBindCloud
        {
            get { return this.needBindCloud; }
            set { this.needBindCloud = value; this.OnPropertyChanged("NeedBindCloud"); }
        }
        public bool HasSelected
        {
            get { return this.hasSelected; }
            set { this.hasSelected = value; this.OnPropertyChanged("HasSelected"); }
        }
        public string FileName
        {
            get { return this.fileName; }
            set 
            {
                this.fileName = value;
                this.OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// With DataContext set to the window itself, XAML bindings resolve against the properties
        /// above; initial values go through the setters so bindings see them.
        /// </summary>
        public LocketShareWindow() : base("LocketShareWindow", false)
        {
            InitializeComponent();
            this.DataContext = this;
            this.NeedBindCloud = false;
            this.IsPhoneValide = false;
            this.HasContacts = false;
            this.HasSelected = false;
            this.Comment = string.Empty;
            this.Contacts = new LKTObservableCollection<LocketContact>();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Dismiss(true);
        }

        /// <summary>
        /// Selection only enables sharing here; OnShareClick still rechecks the selected count
        /// before acting.
        /// </summary>
        private void OnContactSelected(object sender, RoutedEventArgs e)
        {
            this.HasSelected = true;
            this.shareBtn.IsEnabled = true;
        }

        /// <summary>
        /// Contacts load off the UI thread; as a background thread it will not keep the process
        /// alive if the app exits mid-load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Thread loadThread = new Thread(this.LoadUserContactProc);
            loadThread.IsBackground = true;
            loadThread.Start();
        }

        /// <summary>
        /// Setting Handled to true drops the typed text, so only input that onlyNumeric accepts
        /// reaches the box.
        /// </summary>
        private void OnPhonePreviewKeyDown(object sender, TextCompositionEventArgs e)
        {
            //numerial only input allowed
            e.Handled = !LocketValidation.onlyNumeric(e.Text);
        }

        private void OnPhoneTextChanged(object sender, TextChangedEventArgs e)
        {
            //telephone format validation
            WatermarkTextBox tb = (WatermarkTextBox)sender;
            // Recomputed on every change, so IsPhoneValide always tracks the current text rather
            // than the last valid entry.
            if (LocketValidation.IsTelephone(tb.Text))
                IsPhoneValide = true;
            else
                IsPhoneValide = false;
        }

        private void OnCommentPreviewKeyDown(object sender, TextCompositionEventArgs e)
        {
            // The length is checked before the new text is inserted: at 70 characters further
            // input is dropped, but 69 characters plus a 3-character composition would reach 72.
            e.Handled = this.commentbox.Text.Length >= 70;
        }

        private void OnAddContactClick(object sender, MouseButtonEventArgs e)
        {
            string text = this.PhoneBox.Text.Trim();

            // Input that is empty after trimming is ignored without a message.
            if (0 == text.Length) return;

            //Phone number is from self, disallowed
            if (LocketDataCenter.Instance.AccountInfo.PhoneNumber.Equals(text))
            {
                // Exact comparison with the signed-in account's number; adding oneself is refused.
                this.SendDesktopMsg(LocketMsgType.LKT_AUTHORIZE, LocketString.LoadLktString("IDR_STR_ERROR_AUTHO_SELF"));
                return;
            }

            //the first time , disallowed duplicating
            LocketContact[] array = new LocketContact[this.Contacts.Count];
            // Matches are searched in a snapshot array, not in the live collection.
            this.Contacts.CopyTo(array, 0);
            foreach (LocketContact c in array)
			{
                // A match means the number is already listed, so the existing row is selected
                // instead of sending a second server request.
                if (text.ToUpper().Equals(c.Phone.ToUpper()))
                {
                    for (int i = 0; i < this.ContactsListBox.Items.Count; i++)
				    {
                         ListBoxItem listitem =  (ListBoxItem)this.ContactsListBox.ItemContainerGenerator.ContainerFromIndex(i);
                         // Containers can be null for rows not yet generated; those are skipped,
                         // so an off-screen duplicate may end up unselected.
                         if (null == listitem) continue;
                         string phone = ((LocketContact)listitem.DataContext).Phone;
                         if (text.ToUpper().Equals(phone.ToUpper()))
                         {
                             this.ContactsListBox.SelectedIndex = i;
                             this.ContactsListBox.UpdateLayout();
                             break;
                         }
				    }
                    // Returns on any duplicate, whether or not its row could be selected.
                    return;
                }
		    }
     
            // Stays busy until ParseResponse clears the flag after the server replies.
            this.IsBusy = true;           

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add(LocketConstant.LKT_SERVER_FIELD_PHONE, text);
            dic.Add(LocketConstant.LKT_SERVER_FIELD_INVITE,true);
            // The request carries the phone and an invite flag; the reply is handled
            // asynchronously by ParseResponse.
            LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_CHK_USER_EXISTANCE, dic, this.ParseResponse, null);
        }

        private void OnShareClick(object sender, RoutedEventArgs e)
        {
            if (0 != this.GetSelectedContacts().Count)
            {
                AuthoTypeEnum autho = AuthoTypeEnum.None;
                // A checked fullCB gives Full, anything else ReadOnly; None is never passed on.
                if (this.fullCB.IsChecked.Value)
                    autho = AuthoTypeEnum.Full;
                else
                    autho = AuthoTypeEnum.ReadOnly;

                this.ImportFile(autho);
            }
            else
                this.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_NO_CONTACTS_TO_SHARE"));
        }

        /// <summary>
        /// Invoke runs synchronously on the application dispatcher, so the worker waits for each
        /// add and contacts keep server order in the bound collection.
        /// </summary>
        void AddContactItem(LocketContact contact)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
               delegate()
               {
                   this.Contacts.Add(contact);
               }
                            ));
        }

        private List<LocketContact> GetSelectedContacts()
        {
            List<LocketContact> users = new List<LocketContact>();
            foreach (LocketContact item in this.Contacts)
            {
                if (item.IsSelected)
                {
                    users.Add(item);
                }
            }
            return users;
        }

        /// <summary>
        /// Same walk as GetSelectedContacts, returning only the FriendId values.
        /// </summary>
        private List<string> GetSelectedContactsID()
        {
            List<string> list = new List<string>();
            foreach (LocketContact item in this.Contacts)
            {
                if (item.IsSelected)
                {
                    list.Add(item.FriendId);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the file's share history synchronously from the server. Each record whose contact
        /// is selected and whose auth type equals the requested one triggers a reshare notice, and
        /// that contact is deselected. Returns true when no selected contact is left. Example: A
        /// and B selected, history holds A with ReadOnly and ReadOnly is requested; A is
        /// deselected, B remains, so it returns false.
        /// </summary>
        private bool ProceedExistingShares(LocketFile file, AuthoTypeEnum autho)
        {
            List<LocketContact> friends = this.GetSelectedContacts();
            // Built once before the loop, so a friend listed twice in history gets two notices but
            // is removed only once.
            List<string> existFriendIds = this.GetSelectedContactsID();

            string history = LocketDataCenter.Instance.Server.GetFileShareHistoryByID(file.FileId);
            Dictionary<string,object> dic = LocketString.Convert2Dictionary(history);
            List<Dictionary<string,object>> list = LocketString.Convert2List<Dictionary<string, object>>(LocketDictionary.GetStringValue(dic, LocketConstant.LKT_SERVER_FIELD_HISTORY));
            foreach (Dictionary<string, object> item in list)
            {
                string friendId = LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_CONTACT_ID);
                if (existFriendIds.Contains(friendId))
                {
                    if (LocketDictionary.GetInt32Value(item, LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE) == (int)autho)
                    {
                        this.SendDesktopMsg(LocketMsgType.LKT_SHARE, string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_RESHARE"), Path.GetFileName(this.mTaskArg.TaskFile), LocketDictionary.GetStringValue(item, LocketConstant.LKT_SERVER_FIELD_CONTACT)));
                        foreach (LocketContact c in friends)
                        {
                            if (c.FriendId == friendId)
                            {
                                // Breaking right after Remove keeps the foreach from continuing
                                // over the modified list.
                                friends.Remove(c);
                                c.IsSelected = false;
                                break;
                            }
                        }
                    }
                }
            }
            return 0 == friends.Count;
        }

        private void UploadFileToCloud()
        {

        }

        /// <summary>
        /// Path for a file without a Locket ID: it is encrypted into a copy named after the task
        /// file plus ".lkt" (report.docx becomes report.docx.lkt), then sent to Msg4Share.
        /// </summary>
        private void ImportFile(string path, AuthoTypeEnum autho)
        {
            LocketFile file = LocketProgressTask.EncryptFile(path, Path.GetFileName(this.mTaskArg.TaskFile) + ".lkt");

            Msg4Share(file, autho);

        }


        /// <summary>
        /// Path for a file that already has a Locket ID: metadata and key are fetched, and only the
        /// owner may share it.
        /// </summary>
        private void GetFileMetaAndInitUpload(string fileID, AuthoTypeEnum autho)
        {
            LocketFile file = LocketDataCenter.Instance.Server.GetFileKeyWithExtByID(fileID, false);
            file.DeFilePath = this.mTaskArg.TaskFile;
            if (!file.IsMine)
            {
                this.SendDesktopMsg (LocketMsgType.LKT_GENERAL, LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_SHARE_NOT_ALLOWED", file.OwnerName));
                
                // Clears busy here because this early return skips Msg4Share.
                this.IsBusy = false;
                return;
            }
            
            // If selected contacts remain, the task file itself serves as the encrypted file. If
            // none remain, EnFilePath stays unset, but Msg4Share then returns before using it.
            if (!this.ProceedExistingShares(file, autho))
                file.EnFilePath = this.mTaskArg.TaskFile;

            this.Msg4Share (file, autho);
        }

        /// <summary>
        /// Runs on the UI thread because it reads commentbox and closes the window. It re-reads the
        /// selection so contacts deselected by ProceedExistingShares are left out; with none left
        /// it returns and the window stays open.
        /// </summary>
        private void Msg4Share(LocketFile file, AuthoTypeEnum autho)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
              delegate()
              {
                  List<LocketContact> friends = this.GetSelectedContacts();
                  if (0 == friends.Count) return;

                  try
                  {
                      // Copies the encrypted file into the per-file local share cache under the
                      // decrypted file's name, overwriting any earlier copy; a failed copy is
                      // swallowed and sharing continues.
                      File.Copy(file.EnFilePath, Path.Combine (LocketCacheManager.GetLktLocalShareDirectory(file.FileId), Path.GetFileName(file.DeFilePath)), true);
                  }
                  catch { }

                  // The file key is decrypted with the user's private key before the item is
                  // handed over, so the share center receives the raw key.
                  file.RawFileKey = LocketCryptor.RSADecryptFileKeyWithPrivateKey(file.EncryptKey, this.mTaskArg.UserPrivateKey);

                  LocketDataCenter.Instance.ShareCenterWindow.AddUploadItem(file, 
                                                                            this.commentbox.Text, 
                                                                            autho,
                                                                            friends); 

                  this.Close();
              }
                       ));         
        }

        /// <summary>
        /// Runs on the worker thread started by OnLoaded; each contact is added through the
        /// dispatcher via AddContactItem.
        /// </summary>
        private void LoadUserContactProc()
        {
            this.IsBusy = true;
            

            List<LocketContact> contacts = LocketDataCenter.Instance.Server.GetContacts();
            if (contacts.Count > 0)
                this.HasContacts = true;
            foreach (LocketContact contact in contacts)
            {
                this.AddContactItem(contact);
            }

            this.IsBusy = false;
            
        }

        /// <summary>
        /// Runs on a worker thread. If the cloud account is unbound, authorization is attempted and
        /// the binding is checked again. If it is still unbound, nothing is shared and only the
        /// busy flag is cleared.
        /// </summary>
        private void ImportFile(AuthoTypeEnum autho)
        {
            new Thread(
                delegate()
                {
                    this.IsBusy = true;
                
                    if (!LocketDataCenter.Instance.VDiskServer.CheckVDiskBindStatus())
                    {
                        LocketDataCenter.Instance.VDiskServer.VDiskAutho();
                    }

                    if (LocketDataCenter.Instance.VDiskServer.CheckVDiskBindStatus())
                    {
                        // An empty ID marks a plain file to encrypt; otherwise the file is already
                        // known to the server.
                        string fileID = LocketFile.GetLocketFileID(this.mTaskArg.TaskFile);
                        if (string.IsNullOrEmpty(fileID))
                            this.ImportFile(this.mTaskArg.TaskFile, autho);
                        else
                            this.GetFileMetaAndInitUpload(fileID, autho);

                    }

                    this.IsBusy = false;
                }) { IsBackground = true }.Start(); 
        }

        #region LocketTaskInterface
        /// <summary>
        /// Links get a notice but neither open nor dismiss the window. Files over 50 * 1024 * 1024
        /// = 52,428,800 bytes get a notice and a dismiss. Only the remaining files open the window.
        /// </summary>
        public virtual void LaunchTask(TaskInfoStruc taskArg)
        {
            this.mTaskArg = taskArg;

            this.FileName = Path.GetFileName(this.mTaskArg.TaskFile);
            FileInfo fileInfo = new FileInfo(this.mTaskArg.TaskFile);
            if (LocketFile.IsLink(this.mTaskArg.TaskFile))
            {
                this.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_LINK_FORBIDEEN"));
            }
            else if (fileInfo.Length > 50 * 1024 * 1024)
            {
                this.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_FILE_OVER_50M"));
                this.Dismiss(true);
            }
            else
                this.Open();
            // Raised straight after the checks in every branch, not when sharing finishes or the
            // window closes.
            this.NotifyTaskStopEvent();
        }

        public virtual void StopTask(TaskInfoStruc taskArg)
        {
        }

        public virtual void CancelTask(TaskInfoStruc taskArg)
        {
        }
        public event Action<TaskInfoStruc> TaskCanceled;
        protected void NotifyTaskCancelEvent()
        {
        }

        public event Action<TaskInfoStruc> TaskStopped;
        /// <summary>
        /// Status is set to TASK_FINISHED only when a handler is attached; with no subscribers the
        /// task argument is left unchanged.
        /// </summary>
        protected void NotifyTaskStopEvent()
        {
            if (null != TaskStopped)
            {
                this.mTaskArg.TaskStatus = TaskStatus.TASK_FINISHED;
                this.TaskStopped(this.mTaskArg);
            }
        }

        public virtual void OnValidatedPasscode(bool isValid)
        {
        }

        public virtual void OnRetrievedPV(string pv)
        {
        }

        #endregion

        private void SendDesktopMsg(LocketMsgType type)
        {
        }


        /// <summary>
        /// For OK, all existing contacts are deselected and the new one is inserted at the top,
        /// selected, so a share acts on it alone unless others are picked again. Temporary users
        /// are named by their phone number. NotFound posts a no-friend notice; other codes only
        /// clear busy.
        /// </summary>
        private void ParseResponse(Request_Type type, HttpStatusCode code, Dictionary<string, object> content,object ext)
        {
            switch (code)
            {
                case HttpStatusCode.OK:
                    LocketContact[] array = new LocketContact[this.Contacts.Count];
                    this.Contacts.CopyTo(array, 0);
                    foreach (LocketContact c in array)
                    {
                        c.IsSelected = false;
                    }

                    LocketContact contact = new LocketContact()
                        {
                            Name = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_USERNAME),
                            Phone = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PHONE),
                            FriendId = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_ID),
                            PublicKey = LocketDictionary.GetStringValue(content, LocketConstant.LKT_SERVER_FIELD_PK),
                            IsAuthorized = false,
                            IsSelected = true,
                            IsTemp = LocketDictionary.GetBoolValue(content, LocketConstant.LKT_SERVER_FIELD_ISTEMP)
                        };

                    if (contact.IsTemp)
                    {
                        contact.Name = contact.Phone;
                        this.SendDesktopMsg(LocketMsgType.LKT_USERS, LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_TEMP_USER", contact.Phone));
                    }

                    this.Contacts.Insert(0, contact);
                    this.HasContacts = true;
                    this.HasSelected = true;
                    this.shareBtn.IsEnabled = true;
                    break;
                case HttpStatusCode.NotFound:
                    LocketNotification.Instance.SetErrorMsg(LocketMsgType.LKT_NO_FRIEND);
                    break;
            }

            // Cleared for every status code, ending the busy state begun in OnAddContactClick.
            this.IsBusy = false;
        }
    }
}
