/*
 * Lets the user view and change which contacts may open one encrypted document, and with what
 * permission. LaunchTask opens the window and starts a background worker (BgtaskInit) that
 * resolves the document's file id and key from the server. It then starts a second worker that
 * reads the authorization history and hands each contact to ProgressChanged, which fills
 * FriendList. Searching a phone number, or changing a contact's permission combo, marks that
 * contact selected and records it in authoTaskList, which drives HasChange. ApplyBtn_Click sends
 * the selected contacts to LocketAuthorizationTask, whose per-contact callback clears them again;
 * failures end the task through TaskExit and the TaskCanceled event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LOCKet.Task;
using LOCKet.View;
using LOCKet.ViewModel;
using LOCKet.Files;
using LOCKet.Model;
using LOCKet.Controls;

namespace LOCKet
{
    /// <summary>
    /// Interaction logic for LocketAuthorizationWindow.xaml
    /// </summary>
    public partial class LocketAuthorizationWindow : LocketBoardlessWindow, ILocketTask
    {
        #region variablesv

        /// <summary>
        /// Set in BgtaskInit, either as the out value of the hash lookup or read from the task
        /// file; it is the argument of the history request and of CreateAuthoTask.
        /// </summary>
        private string documentFileId;
        private string _currentFile;

        private string _currentFileName;
        /// <summary>
        /// Passed to CreateAuthoTask together with the user's private key from the task info.
        /// </summary>
        private string documentKey;  //document key for local 
        /// <summary>
        /// Task argument kept from LaunchTask; TaskExit and the Notify methods write status fields
        /// into it before passing it to listeners.
        /// </summary>
        private TaskInfoStruc _taskInfoStruc;

        /// <summary>
        /// Overwritten with the trimmed search text on every search, including empty ones.
        /// </summary>
        public string PhoneNumber;

        private LKTObservableCollection<LocketContact> _friendList; //contacts list
        private LKTObservableCollection<LocketPermissionComboxItem> _comboItems;

        /// <summary>
        /// Contacts with a pending change; AdjustAuthoList adds only when Contains is false, so an
        /// equal contact is never listed twice.
        /// </summary>
        private List<LocketContact> authoTaskList;  // auth task authoTaskList
        private bool _hasChange;
        private bool _isPhoneValide;

        /// <summary>
        /// Defaults to false and is only recomputed on the path without a file hash in BgtaskInit.
        /// </summary>
        bool _supportSpecialPermission;


        #endregion

        #region Public_Variable

        public LocketContact SelectedFriend { get; set; }

        /// <summary>
        /// Setting this also sets CurrentFileName, so bindings get both notifications.
        /// </summary>
        public string CurrentFile
        {
            get { return _currentFile; }
            set
            {
                this._currentFile = value;
                this.CurrentFileName = System.IO.Path.GetFileName(value);
                this.OnPropertyChanged("CurrentFile");
            }
        }

        /// <summary>
        /// Stores only the display form, so the getter never returns the full name when it was
        /// longer than 20 characters.
        /// </summary>
        public string CurrentFileName
        {
            get { return _currentFileName; }
            set
            {
                StringBuilder fullName = new StringBuilder();

                string shortFileName = string.Empty;
                // E.g. "QuarterlyFinanceReportFinal.xlsx" (32 characters) keeps its first 20,
                // "QuarterlyFinanceRepo", then "..." and the extension ".xlsx", giving
                // "QuarterlyFinanceRepo....xlsx"; names of 20 characters or fewer pass through
                // unchanged.
                if (value.Length > 20)
                {
                    shortFileName = value.Substring(0, 20);
                    fullName.AppendFormat(@"{0}...{1}", shortFileName, System.IO.Path.GetExtension(value));
                }
                else
                {
                    fullName.AppendFormat(@"{0}", value);
                }

                _currentFileName = fullName.ToString();
                this.OnPropertyChanged("CurrentFileName");
            }
        }

        public LKTObservableCollection<LocketContact> FriendList
        {
            get { return _friendList; }
            set
            {
                this._friendList = value;
                this.OnPropertyChanged("FriendList");
            }
        }

        public LKTObservableCollection<LocketPermissionComboxItem> ComboItems
        {
            get { return _comboItems; }
            set
            {
                this._comboItems = value;
                this.OnPropertyChanged("ComboItems");
            }
        }

        /// <summary>
        /// True after any contact is added to authoTaskList; only reset once that list becomes
        /// empty again.
        /// </summary>
        public bool HasChange
        {
            get { return _hasChange; }
            set
            {
                _hasChange = value;
                this.OnPropertyChanged("HasChange");
            }

        }

        public bool IsPhoneValide
        {
            get { return _isPhoneValide; }
            set
            {
                _isPhoneValide = value;
                this.OnPropertyChanged("IsPhoneValide");
            }

        }

        public bool SupportSpecialPermission
        {
            get { return _supportSpecialPermission; }
            set
            {
                _supportSpecialPermission = value;
                this.OnPropertyChanged("SupportSpecialPermission");
            }

        }
        #endregion

        #region Private_Methods

        /// <summary>
        /// Adds a contact only if absent and removes it only if present; a null contact is ignored.
        /// Removing does not clear HasChange until the last contact is gone.
        /// </summary>
        private void AdjustAuthoList(LocketContact person, bool needAdd)
        {
            if (person == null) return;

            if (needAdd && !authoTaskList.Contains(person))  //added into list 
            {
                authoTaskList.Add(person);
                HasChange = true;

            }
            else if (!needAdd && authoTaskList.Contains(person))//want to remove from the authorization task
            {
                authoTaskList.Remove(person);
                // ApplyBtn_Click sets IsBusy, and each callback removes one contact, so the busy
                // state ends when the last pending contact is reported back.
                if (0 == authoTaskList.Count)
                {
                    HasChange = false;
                    this.IsBusy = false;
                }

            }
        }

        /// <summary>
        /// Runs on a worker thread. With a file hash, the server returns the key and the file id
        /// together; the id check, key check and type detection below belong only to the path
        /// without a hash.
        /// </summary>
        private void BgtaskInit(object sender, DoWorkEventArgs e)
        {
            this.IsBusy = true;

            if (!String.IsNullOrEmpty(_taskInfoStruc.FileHash))
            {

                documentKey = LocketDataCenter.Instance.Server.GetFileEncryptKeyByHash(_taskInfoStruc.FileHash, out documentFileId);
            }
            else
            {
                documentFileId = LOCKet.Files.LocketFile.GetLocketFileID(_taskInfoStruc.TaskFile);
                if (String.IsNullOrEmpty(documentFileId))
                {
                    // No id could be read from the file, so the task ends with LKT_INVALID_LKT
                    // before any history request is made.
                    TaskExit(LocketMsgType.LKT_INVALID_LKT);
                    return;
                }

                var yourFile = LocketDataCenter.Instance.Server.GetFileKeyWithExtByID(documentFileId, true);
                documentKey = yourFile.EncryptKey;

                if (String.IsNullOrEmpty(documentKey))
                {
                    // An empty key means the current user may not authorize this file: the user is
                    // told, the task is canceled and the window closes.
                    this.SendDesktopMsg(LocketMsgType.LKT_AUTHORIZE, LocketString.LoadLktString("IDR_STR_PROMOT_AUTHORIZE_CONTACT_FILE"));
                    TaskExit(LocketMsgType.LKT_UNAUTHORIZED_AUTHORIZE);
                    this.Dismiss(true);
                    return;
                }


                //try to decide the supported doc
                DocType docType = LocketDataCenter.Instance.FileTypeInfo.GetDocTypeByExtension(yourFile.OrgExt);
                // Drives the default permission for newly found contacts and whether the special
                // combo options are collapsed.
                if (DocType.NONE == docType)//not suported file type, hide special premission
                {
                    this.SupportSpecialPermission = false;
                }
                else
                {
                    this.SupportSpecialPermission = true;
                }

            }


            //init contatcts list.
            BackgroundWorker requestWorker = new BackgroundWorker();

            // Must be true, otherwise ReportProgress in GetAuthoInfo throws
            // InvalidOperationException.
            requestWorker.WorkerReportsProgress = true;
            requestWorker.DoWork += new DoWorkEventHandler(GetAuthoInfo);
            requestWorker.ProgressChanged += new ProgressChangedEventHandler(Request_WorkerReport);
            requestWorker.RunWorkerCompleted += RequestAuthorizationDetailsBgCompleted;
            requestWorker.RunWorkerAsync(documentFileId);
        }

        /// <summary>
        /// Shares Request_WorkerCompleted's error handling with the LaunchTask worker.
        /// </summary>
        private void RequestAuthorizationDetailsBgCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Request_WorkerCompleted(sender, e);
        }
        /// <summary>
        /// Called once per history entry reported by GetAuthoInfo.
        /// </summary>
        private void Request_WorkerReport(object sender, ProgressChangedEventArgs e)
        {
            LocketContact person = e.UserState as LocketContact;
            _friendList.Add(person);
        }

        /// <summary>
        /// Builds one contact per history entry and reports it for the UI to add. The status, name,
        /// phone, id, key and type fields are indexed directly, so a missing key throws, ends the
        /// worker and leads Request_WorkerCompleted to exit with a network error. A missing time
        /// shows the "unauthorized" text instead.
        /// </summary>
        private void GetAuthoInfo(object sender, DoWorkEventArgs e)
        {
            string fileId = e.Argument.ToString();

            List<Dictionary<string, object>> authoInfo = LocketDataCenter.Instance.Server.GetAuthorizeHistory(fileId);

            foreach (Dictionary<string, object> info in authoInfo)
            {
                // The unbox requires the status value to be a boxed bool.
                bool isAuthorized = (bool)info[LocketConstant.LKT_SERVER_STATUS_AUTHO];

                object authoTime;
                info.TryGetValue(LocketConstant.LKT_SERVER_FIELD_TIME, out authoTime);

                LocketContact friend = new LocketContact()
                {
                    Name = info[LocketConstant.LKT_SERVER_FIELD_USERNAME].ToString(),
                    Phone = info[LocketConstant.LKT_SERVER_FIELD_PHONE].ToString(),
                    FriendId = info[LocketConstant.LKT_SERVER_FIELD_ID].ToString(),
                    PublicKey = info[LocketConstant.LKT_SERVER_FIELD_PK].ToString(),
                    AuthoTime = authoTime == null ? LocketString.LoadLktString("IDR_STR_TP_UNAUTHO") : authoTime.ToString(),

                    Permission = Convert.ToInt32(info[LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE].ToString()),
                    IsAuthorized = isAuthorized,
                };

                ResetPermissionByDoc(friend.Phone, friend.Name);
                // Unauthorized entries always show the unauthorized permission, whatever type the
                // server sent.
                if (false == isAuthorized)
                {
                    friend.IsAuthorized = false;
                    friend.Permission = (int)ContactPermission.LKT_CONTACT_PERMISSION_UNAUTHO;
                }
                (sender as BackgroundWorker).ReportProgress(1, friend);
                // Pauses 200 ms after each report; 10 entries take at least two seconds to load.
                System.Threading.Thread.Sleep(200);

            }
            this.IsBusy = false;

            // Raises TaskStopped with TASK_FINISHED while the window stays open.
            NotifyTaskStopEvent();
        }

        #endregion
        #region Private_Methods_EVENTS
        /// <summary>
        /// Signing out, a sign-in from another device and being kicked out all close the window the
        /// same way.
        /// </summary>
        public override void OnSignedOut()
        {
            this.Dismiss(true);
        }

        public override void OnDistanceSignedIn(string device)
        {

            this.Dismiss(true);
        }

        public override void OnKickOut()
        {
            this.Dismiss(true);
        }

        public override void OnPassAuthentication(string fileid)
        {

        }



        /// <summary>
        /// Callback of the existence lookup started in btnSearch_Click. On OK the found user is
        /// added unauthorized and preselected, and goes into authoTaskList so Apply includes it.
        /// Its default permission is EXCEL when special permissions are supported, else WATCHONLY.
        /// NotFound shows an error; other codes add nothing.
        /// </summary>
        void RequestDetailCompleted(Request_Type type, HttpStatusCode statusCode, Dictionary<string, object> content, object customData)
        {
            switch (statusCode)
            {
                //Search user Successfully
                case HttpStatusCode.OK:
                    {
                        LocketContact friend = new LocketContact()
                        {
                            Name = content[LocketConstant.LKT_SERVER_FIELD_USERNAME].ToString(),
                            Phone = content[LocketConstant.LKT_SERVER_FIELD_PHONE].ToString(),
                            FriendId = content[LocketConstant.LKT_SERVER_FIELD_ID].ToString(),
                            PublicKey = content[LocketConstant.LKT_SERVER_FIELD_PK].ToString(),
                            IsAuthorized = false,
                            Permission = (int)(SupportSpecialPermission ? ContactPermission.LKT_CONTACT_PERMISSION_EXCEL : ContactPermission.LKT_CONTACT_PERMISSION_WATCHONLY)
                        };

                        friend.IsSelected = true;
                        AdjustAuthoList(friend, true);
                        FriendList.Add(friend);

                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        LocketNotification.Instance.SetErrorMsg(LocketMsgType.LKT_NO_FRIEND);
                        break;
                    }
            }

            // Cleared for every status code, ending the busy state set by the search.
            this.IsBusy = false;
        }


        /// <summary>
        /// Callback handed to CreateAuthoTask in ApplyBtn_Click. Updating and selection flags are
        /// always cleared; authorization time and state change only when hasResponse is true, and
        /// errorCode is not read. Removing the contact from authoTaskList lets the last callback
        /// clear HasChange and IsBusy.
        /// </summary>
        private void checkBox_needAuthorize_StateChange(LocketContact person, bool isNeedAuthorize, bool hasResponse, LKT_ERROR errorCode)
        {
            person.IsUpdating = false;
            person.IsSelected = false;

            if (true == hasResponse)
            {
                if (true == isNeedAuthorize)
                {
                    // Records local time in the current culture's default string format.
                    person.AuthoTime = DateTime.Now.ToString();
                    person.IsAuthorized = true;
                }
                else//cancel authorized
                {
                    person.AuthoTime = LocketString.LoadLktString("IDR_STR_TP_UNAUTHO");
                    person.IsAuthorized = false;
                }
            }
            AdjustAuthoList(person, false);
        }

        /// <summary>
        /// Serves both workers: a run without an exception returns at once, and any exception shows
        /// a network error and cancels the task. TaskExit called inside BgtaskInit returns
        /// normally, so it does not trigger this path a second time.
        /// </summary>
        private void Request_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null == e.Error) return;
            LocketNotification.Instance.SetErrorMsg(LocketMsgType.LKT_NETWORK_NOT_AVAILABLE);
            TaskExit(LocketMsgType.LKT_NETWORK_NOT_AVAILABLE);
        }


        /// <summary>
        /// Enter searches only while the add area is enabled; the null sender and args are never
        /// read by btnSearch_Click.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (this.addBorder.IsEnabled)
                    btnSearch_Click(null, null);
            }
        }

        /// <summary>
        /// An empty box does nothing, the user's own number shows an error, a number already listed
        /// is selected in the list, and only an unknown number is looked up on the server.
        /// </summary>
        private void btnSearch_Click(object sender, MouseButtonEventArgs e)
        {
            //chech empty
            PhoneNumber = this.PhoneBox.Text.Trim();

            if (0 == PhoneNumber.Length)
            {
                return;
            }

            if (LocketDataCenter.Instance.AccountInfo.PhoneNumber.Equals(PhoneNumber))
            {
                SendDesktopMsg(LocketMsgType.LKT_AUTHORIZE, LocketString.LoadLktString("IDR_STR_ERROR_AUTHO_SELF"));
                return;

            }

            //if there is already in the Authorization list.
            LocketContact[] copyList = new LocketContact[FriendList.Count];
            // Iterates an array snapshot, so changes to FriendList during the loop cannot break
            // the enumeration.
            FriendList.CopyTo(copyList, 0);

            foreach (LocketContact Friend in copyList)
            {
                if (PhoneNumber.ToUpper().Equals(Friend.Phone.ToUpper()))
                {
                    //Locate the current friend.
                    for (int i = 0; i < FriendListBox.Items.Count; i++)
                    {
                        // ContainerFromIndex returns null for items whose container has not been
                        // generated, such as virtualized rows, so those rows are skipped.
                        ListBoxItem currentFriend = (ListBoxItem)FriendListBox.ItemContainerGenerator.ContainerFromIndex(i);
                        if (null == currentFriend)
                        {
                            continue;
                        }
                        string currentFriendPhone = ((LocketContact)currentFriend.DataContext).Phone;
                        if (PhoneNumber.ToUpper().Equals(currentFriendPhone.ToUpper()))
                        {
                            FriendListBox.SelectedIndex = i;
                            FriendListBox.UpdateLayout();
                            return;
                        }
                    }
                    // Returns even when no container matched, so a number already in the list
                    // never triggers a server lookup.
                    return;
                }// end compare the phone number
            }
            // Stays busy until RequestDetailCompleted runs.
            this.IsBusy = true;
            // An authorization needs a registered user with a public key, so no one is invited here.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add(LocketConstant.LKT_SERVER_FIELD_PHONE, PhoneNumber);
            // The lookup is sent with invite set to false.
            dic.Add(LocketConstant.LKT_SERVER_FIELD_INVITE, false);
            LocketDataCenter.Instance.AsynServer.CreateRequest(Request_Type.REQ_CHK_USER_EXISTANCE, dic, RequestDetailCompleted, null);
        }





        /// <summary>
        /// Walks up the visual tree, at most 1000 parents, to the ListBoxItem holding the element
        /// and returns its bound contact.
        /// </summary>
        private LocketContact GetRelativeContactFromCombo(UIElement uie)
        {


            // find the container which owns the combobox
            ListBoxItem container = null;
            DependencyObject obj = uie;
            int i = 0;
            while (!(obj is ListBoxItem) && i < 1000) // 1000 is a safe limit
            {
                obj = VisualTreeHelper.GetParent(obj);
                ++i;
            }
            container = obj as ListBoxItem;
            return (LocketContact)container.DataContext;
        }


        /// <summary>
        /// User's selction changed. All events are dealed with at here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PermissionCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //firstly check the document type to rediect invisible combo options.
            if (false == this.SupportSpecialPermission)
            {
                // Collapses the options at indexes 0 and 2 on every selection change; the casts
                // require both entries to be ComboBoxItem.
                ComboBoxItem cbi = (ComboBoxItem)((ComboBox)sender).Items[0];
                cbi.Visibility = Visibility.Collapsed;

                ComboBoxItem cbi2 = (ComboBoxItem)((ComboBox)sender).Items[2];
                cbi2.Visibility = Visibility.Collapsed;
            }

            // The first selection made by binding has no removed item, so only a change from an
            // existing value marks the contact as pending.
            if (e.RemovedItems.Count > 0) //only one combo selection event
            {
                ComboBox currentCombo = ((ComboBox)sender);
                LocketContact contact = GetRelativeContactFromCombo(currentCombo);

                //check the check box (UI avaliable)
                contact.IsSelected = true;
                AdjustAuthoList(contact, true);
            }
        }

        #endregion

        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops it from routing further.
            e.Handled = true;
        }

        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }






        /// <summary>
        /// The permission list gets two entries, full and watch-only, cast from
        /// DesktopPermissionType to AuthoTypeEnum. DataContext is set last, so XAML bindings
        /// resolve against this window's properties after they exist.
        /// </summary>
        public LocketAuthorizationWindow() : base("LocketAuthorizationWindow", false)
        {
            InitializeComponent();
            FriendList = new LKTObservableCollection<LocketContact>();

            authoTaskList = new List<LocketContact>();

            this.authoPanel.Visibility = Visibility.Visible;

            //init comboItems
            this._comboItems = new LKTObservableCollection<LocketPermissionComboxItem>();
            _comboItems.Add(new LocketPermissionComboxItem() { PermissionName = LocketString.LoadLktString("IDR_STR_TP_FULL_PERMISSION"), PermissionCode = (AuthoTypeEnum)DesktopPermissionType.LKT_DESKTOP_PERMISSION_ALL, IsActived = false });
            _comboItems.Add(new LocketPermissionComboxItem() { PermissionName = LocketString.LoadLktString("IDR_STR_TP_WATCH_ONLY"), PermissionCode = (AuthoTypeEnum)DesktopPermissionType.LKT_DESKTOP_PERMISSION_WATCH, IsActived = false });


            this.DataContext = this;

        }


        #region ILocketTask member

        /// <summary>
        /// Clears contacts from any earlier launch, opens the window, then resolves the document on
        /// a worker so the UI thread is not blocked by server calls.
        /// </summary>
        public virtual void LaunchTask(TaskInfoStruc taskArg)
        {
            this.CurrentFile = taskArg.TaskFile;
            _taskInfoStruc = taskArg;

            //reset the friend list
            FriendList.Clear();
            this.Open();


            BackgroundWorker bgworker = new BackgroundWorker();
            bgworker.DoWork += new DoWorkEventHandler(BgtaskInit);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Request_WorkerCompleted);
            bgworker.RunWorkerAsync();

        }




        public virtual void StopTask(TaskInfoStruc taskArg)
        {
        }



        public virtual void CancelTask(TaskInfoStruc taskArg)
        {
        }

        public virtual void OnValidatedPasscode(bool isValid)
        {
        }

        public virtual void OnRetrievedPV(string pv)
        {
        }


        #region Task state change event notification.
        /// <summary>
        /// The specific reason is kept only in TaskType, because NotifyTaskCancelEvent then
        /// overwrites ErrorCode with LKT_CANCEL.
        /// </summary>
        private void TaskExit(LocketMsgType errorCode)
        {
            _taskInfoStruc.TaskType = errorCode;
            IsBusy = false;

            this.NotifyTaskCancelEvent();
        }
        /// <summary>
        /// Private delegate behind TaskCanceled so the Notify method can invoke it.
        /// </summary>
        event Action<TaskInfoStruc> _taskCanceled;

        public event Action<TaskInfoStruc> TaskCanceled
        {
            add { _taskCanceled += value; }
            remove { _taskCanceled -= value; }
        }

        event Action<TaskInfoStruc> _taskStoped;

        public event Action<TaskInfoStruc> TaskStopped
        {
            add { _taskStoped += value; }
            remove { _taskStoped -= value; }
        }


        /// <summary>
        /// With no subscriber the status fields stay unchanged.
        /// </summary>
        protected void NotifyTaskCancelEvent()
        {
            if (null != _taskCanceled)
            {
                _taskInfoStruc.TaskStatus = TaskStatus.TASK_CANCELED;
                _taskInfoStruc.ErrorCode = LocketMsgType.LKT_CANCEL;
                _taskCanceled(_taskInfoStruc);
            }
        }

        /// <summary>
        /// Sets only the status; ErrorCode keeps whatever value it had.
        /// </summary>
        protected void NotifyTaskStopEvent()
        {
            if (null != _taskStoped)
            {
                _taskInfoStruc.TaskStatus = TaskStatus.TASK_FINISHED;
                _taskStoped(_taskInfoStruc);
            }
        }
        #endregion
        #endregion


        #region Utiliy tools
        private void item_Exit_Click(object sender, RoutedEventArgs e)
        {
            Dismiss(true);
        }

        void HandlePreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects any typed text that LocketValidation.onlyNumeric does not accept, so the
            // phone box takes digits only.
            e.Handled = !LocketValidation.onlyNumeric(e.Text);
        }


        private void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast assumes the sender is a WatermarkTextBox; IsPhoneValide follows each edit
            // of its text.
            var source = sender as Xceed.Wpf.Toolkit.WatermarkTextBox;
            if (LocketValidation.IsTelephone(source.Text))
                IsPhoneValide = true;
            else
                IsPhoneValide = false;
        }
        #endregion 

        /// <summary>
        /// Sends every contact with IsSelected set in FriendList, not the contents of
        /// authoTaskList, along with the file id, the user's private key and the document key.
        /// IsBusy stays set until the callbacks have emptied authoTaskList.
        /// </summary>
        private void ApplyBtn_Click(object sender, MouseButtonEventArgs e)
        {
            this.IsBusy = true;


            LocketAuthorizationTask authoTaskInstance = new LocketAuthorizationTask();
            List<LocketContact> needToSync = new List<LocketContact>();

            foreach (LocketContact item in FriendList)
            {
                if (item.IsSelected)
                    needToSync.Add(item);
            }
            authoTaskInstance.CreateAuthoTask(documentFileId, needToSync, this.checkBox_needAuthorize_StateChange, _taskInfoStruc.UserPrivateKey, documentKey);
        }










        #region Level 2 task
        private void ResetPermissionByDoc(string phone, string contactName)
        {
        }


        #endregion
    }
}
