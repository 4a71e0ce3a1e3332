/*
 * Keeps the user's shared-file history grouped by contact, with a contact list on the left and the
 * selected contact's share events on the right. When the window is activated while _isAppActive is
 * true, a background thread asks the server for the latest shares and builds the contact list in a
 * fixed order: the user's own entry, a separator, then each inbox contact. It then selects the
 * first entry. Selecting a contact shows the events already held in _shareRecord, or loads them
 * from the local inbox/outbox tables and then page by page from the server. Every event reaches
 * the screen through AddShareMessage, which runs on the dispatcher. Server callbacks, upload calls
 * and list-item mouse handlers also feed or trim that same per-owner map.
 */
using LOCKet;
using LOCKet.Controls;
using LOCKet.Database;
using LOCKet.Files;
using LOCKet.Model;
using LOCKet.Task;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LOCKet
{
    /// <summary>
    /// 所有人的分享消息记录存储在此
    /// </summary>
    public partial class LocketShareCenter : LocketBoardlessWindow
    {
        #region Members

        /// <summary>
        /// Page size sent with every history request; LoadShareFromContact and LoadMyShare keep
        /// requesting further pages of this size until the server's reported total is reached.
        /// </summary>
        private const int HISTORY_LOAD_SIZE = 10;

        /// <summary>
        /// Backing field for the right-hand list. It either points at one of the collections stored
        /// in _shareRecord, so in-place edits there show at once, or at a fresh empty placeholder
        /// while a contact is loading.
        /// </summary>
        private ObservableCollection<LocketShareEvent> _messageList;

        private ObservableCollection<LocketContact> _friendsList;

        /// <summary>
        /// Read by FriendSelected, LoadInbox, AddShareMessage and RemoveShareMessage; its setter
        /// raises no change notification.
        /// </summary>
        private LocketContact _selectedFriend;

        /// <summary>
        /// While true, the next Activated event starts a server refresh of the contact list.
        /// OnActive clears it, and OnKickOut sets it back so the list is rebuilt after a new
        /// sign-in.
        /// </summary>
        private bool _isAppActive = true;

        private string _currentFndName;

        /// <summary>
        /// Assigned in btnCancelShare from the passcode the user enters, via
        /// LocketCryptor.GetCompletePv.
        /// </summary>
        private string _masterKey;

        //是否有所有人的分享消息
        private bool _hasShareFiles;

        //是否当前选中对象是自己
        private bool _meSelected;

        /// <summary>
        /// Maps an owner ID to that owner's share events, kept sorted by ShareDate. Each collection
        /// object is created once per owner and afterwards only cleared and refilled, so a
        /// MessageList that points at it stays valid.
        /// </summary>
        private Dictionary<string, ObservableCollection<LocketShareEvent>> _shareRecord;

        /// <summary>
        /// Maps each FriendId already in FriendsList to its insertion position. It is used as the
        /// duplicate check in AddNewFriends and OnReceivedShareFile.
        /// </summary>
        private Dictionary<string, int> _contactsIndex;

        /// <summary>
        /// Next position handed out by AddNewFriends; OnKickOut resets it to zero.
        /// </summary>
        private int _contactsCursor;

        /// <summary>
        /// Held by AddShareMessage while it adds to and re-sorts an owner's collection.
        /// </summary>
        private ReaderWriterLock _mapRwLock;

        /// <summary>
        /// Guards _tabLockerList inside SyncRecordCursor.
        /// </summary>
        private ReaderWriterLock _contactopRWLock;

        /// <summary>
        /// Upper-cased, trimmed contact IDs whose history has already been requested.
        /// SyncRecordCursor tests this list and adds to it.
        /// </summary>
        private List<string> _tabLockerList;

        //收到的消息
        private LocketInboxTable _inboxDb;

        //发送的消息
        private LocketOutboxTable _outboxDb;

        #endregion

        #region

        /// <summary>
        /// Raises PropertyChanged because FriendSelected and AddShareMessage replace the whole
        /// collection instead of editing the old one.
        /// </summary>
        public ObservableCollection<LocketShareEvent> MessageList
        {
            get { return _messageList; }
            set
            {
                _messageList = value;
                OnPropertyChanged("MessageList");
            }
        }

        public ObservableCollection<LocketContact> FriendsList
        {
            get { return _friendsList; }
            set
            {
                _friendsList = value;
                OnPropertyChanged("FriendsList");
            }
        }

        public LocketContact SelectedFriend
        {
            get { return _selectedFriend; }
            set { _selectedFriend = value; }
        }

        public string CurrentFndName
        {
            get { return _currentFndName; }
            set
            {
                _currentFndName = value;
                OnPropertyChanged("CurrentFndName");
            }
        }

        /// <summary>
        /// Set to true by AddShareMessage whenever an event owned by the current user is added. Set
        /// to false by RemoveShareMessage when the user's own list becomes empty.
        /// </summary>
        public bool HasShareFiles
        {
            get { return _hasShareFiles; }
            set
            {
                _hasShareFiles = value;
                OnPropertyChanged("HasShareFiles");
            }
        }

        /// <summary>
        /// Recomputed in FriendSelected: true only when the selected entry's FriendId equals the
        /// signed-in user's ID.
        /// </summary>
        public bool MeSelected
        {
            get { return _meSelected; }
            set
            {
                _meSelected = value;
                OnPropertyChanged("MeSelected");
            }
        }

        #endregion

        /// <summary>
        /// All collections, locks and tables are created before DataContext is set to this window.
        /// OnActive is hooked to Activated, so the first activation triggers the initial server
        /// load.
        /// </summary>
        public LocketShareCenter() : base("LocketShareCenter", false)
        {
            InitializeComponent();
            _shareRecord = new Dictionary<string, ObservableCollection<LocketShareEvent>>();
            _contactsIndex = new Dictionary<string, int>();
            _mapRwLock = new ReaderWriterLock();
            _contactopRWLock = new ReaderWriterLock();
            _tabLockerList = new List<string>();
            _inboxDb = new LocketInboxTable();
            _outboxDb = new LocketOutboxTable();
            FriendsList = new ObservableCollection<LocketContact>();
            MessageList = new ObservableCollection<LocketShareEvent>();
            DataContext = this;
            Activated += OnActive;
        }

        #region Server Callbacks

        /// <summary>
        /// The reset runs synchronously on the UI thread through Invoke, so the lists and maps are
        /// empty before Dismiss runs. _isAppActive goes back to true so the next activation
        /// rebuilds the contact list from the server.
        /// </summary>
        public override void OnKickOut()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                _isAppActive = true;

                MessageList.Clear();
                FriendsList.Clear();
                _shareRecord.Clear();
                _contactsIndex.Clear();

                _contactsCursor = 0;
            }));

            Dismiss(false);
        }

        public override void OnSignedOut()
        {
            OnKickOut();
        }

        /// <summary>
        /// Capital uses PadRight(1) so Substring(0, 1) never throws on an empty name: "bob" gives
        /// "B", and "" gives " ". The event is marked new before anything is shown.
        /// </summary>
        public override void OnReceivedShareFile(LocketShareEvent item)
        {
            item.IsNew = true;

            LocketContact temp = new LocketContact
            {
                Name = item.ContactName,
                
                Capital = item.ContactName.PadRight(1).Substring(0, 1).ToUpper(),

                FileName = item.FileName,

                FriendId = item.ContactID,

                UnreadCount = 1
            };

            // For a contact not yet in the list, only the contact entry (with UnreadCount 1) is
            // added and the event itself is not stored in _shareRecord. The event is stored only
            // when the contact is already known.
            if (!_contactsIndex.ContainsKey(temp.FriendId))
            {
                AddNewFriends(temp);
            }
            else
            {
                AddShareMessage(item);
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// 对于独立的个体，需要维护记录游标
        /// </summary>
        private bool SyncRecordCursor(string item)
        {
            // Test-and-set on _tabLockerList. It returns true if the contact was already
            // registered; otherwise it registers the contact and returns false. IDs are normalised
            // first, so " ab " and "AB" count as the same contact. AcquireWriterLock throws
            // ApplicationException if the lock is not granted within 60 seconds.
            bool retVal = false;
            string user = item.ToUpper().Trim();

            _contactopRWLock.AcquireWriterLock(60000);

            if (_tabLockerList.Contains(user))
            {
                retVal = true;
            }
            else
            {
                retVal = false;
                _tabLockerList.Add(user);
            }

            _contactopRWLock.ReleaseWriterLock();

            return retVal;
        }

        public void AddUploadItem(LocketFile file, string comment, AuthoTypeEnum autho, List<LocketContact> contacts)
        {
            // A null or empty contact list starts no thread and shows nothing.
            if (null == contacts || 0 == contacts.Count)
            {
                return;
            }

            //开启新线程开始分享和加密流程
            new Thread(new ThreadStart(delegate
            {
                LocketShareEvent shareEvent = new LocketShareEvent();

                shareEvent.OwnerID = LocketDataCenter.Instance.AccountInfo.UserID;

                shareEvent.FromID = LocketDataCenter.Instance.AccountInfo.UserID;

                shareEvent.FileID = file.FileId;

                shareEvent.FilePath = file.EnFilePath;

                shareEvent.AuthoType = autho;

                shareEvent.Comment = comment;

                // ShareDate is later sorted and compared as a string. This zero-padded format runs
                // from year down to second, so values in this format order chronologically as
                // text.
                shareEvent.ShareDate = DateTime.Now.ToString("yyyy/MM/dd/ HH:mm:ss");

                #region 私聊模式

                // Only the first contact supplies the event's contact name and ID, while
                // UploadFile below receives the full contacts list.
                shareEvent.ContactName = contacts[0].Name;

                shareEvent.ContactID = contacts[0].FriendId;

                // Guid without dashes, giving 32 hexadecimal characters. btnCancelShare sends
                // PairID together with FileID when cancelling this share.
                shareEvent.PairID = Guid.NewGuid().ToString().Replace("-", "");

                #endregion

                // OwnerID is the user's own ID, so AddShareMessage files this event under the
                // user's own entry and sets HasShareFiles. This is also the list that
                // RemoveShareMessage later edits.
                shareEvent.IsMine = true;

                shareEvent.IsPrivateShare = true;

                if (autho == AuthoTypeEnum.ReadOnly)
                {
                    shareEvent.FileName = LocketFile.RemoveSourceExtension(shareEvent.FileName);
                }

                AddShareMessage(shareEvent);

                //这里确保这项已经添加进去了，否则会出现越界情况
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    // Selects the first contact, which OnActive fills with the user's own entry,
                    // so the pending upload becomes visible.
                    ContactListBox.SelectedIndex = 0;
                }
                ));

                // The upload runs after the event is on screen, still on this background thread,
                // and is given the outbox table.
                shareEvent.UploadFile(file, contacts, _outboxDb);
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The whole body runs synchronously on the dispatcher. Background loaders therefore block
        /// until each event is displayed. Events are not checked for duplicates, so adding the same
        /// event twice lists it twice.
        /// </summary>
        private void AddShareMessage(LocketShareEvent e)
        {
            if (null == e) return;

            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                string owner = e.OwnerID;

                _mapRwLock.AcquireWriterLock(60000);

                // The first event for an owner creates that owner's collection. Later events reuse
                // it.
                if (false == _shareRecord.ContainsKey(owner))
                {
                    _shareRecord.Add(owner, new ObservableCollection<LocketShareEvent>());
                }

                _shareRecord[owner].Add(e);

                // The new event is appended, then the list is re-sorted by ShareDate and written
                // back into the same collection object. OrderBy is stable, so events with equal
                // ShareDate keep their insertion order.
                List<LocketShareEvent> tempList = SortRecords(_shareRecord[owner].ToList<LocketShareEvent>());

                _shareRecord[owner].Clear();

                foreach (LocketShareEvent item in tempList)
                    _shareRecord[owner].Add(item);

                // Points the visible list at this owner's collection only if that owner is
                // selected. This replaces the empty placeholder that FriendSelected installs.
                if (null != SelectedFriend && SelectedFriend.FriendId == owner)
                    MessageList = _shareRecord[owner];

                if (LocketDataCenter.Instance.AccountInfo.UserID == owner)
                {
                    HasShareFiles = true;
                }

                _mapRwLock.ReleaseWriterLock();
            }));
        }

        /// <summary>
        /// Works only on the user's own list: it requires _shareRecord to hold the current user's
        /// ID and SelectedFriend to be non-null. The event is removed by reference from the
        /// collection and also deleted from the outbox table.
        /// </summary>
        private void RemoveShareMessage(LocketShareEvent e)
        {
            if (null == e) return;

            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                //这里当且仅当是自己才会这样操作
                this._shareRecord[LocketDataCenter.Instance.AccountInfo.UserID].Remove(e);

                _outboxDb.RemoveItem(e);

                if (0 == this._shareRecord[LocketDataCenter.Instance.AccountInfo.UserID].Count)
                {
                    // When the last own share is removed, the selected entry's FileName is blanked
                    // and HasShareFiles is cleared.
                    SelectedFriend.FileName = string.Empty;

                    HasShareFiles = false;
                }
            }));
        }

        /// <summary>
        /// No sorting happens here. Callers sort first with SortRecords, and AddShareMessage
        /// re-sorts the owner's collection once per item. A null list is ignored.
        /// </summary>
        private void SortAndDisplayReceivedRecords(List<LocketShareEvent> rawItemList)
        {
            if (null == rawItemList) return;

            foreach (LocketShareEvent item in rawItemList)
            {
                AddShareMessage(item);
            }
        }

        /// <summary>
        /// Temporary contacts are shown by phone number. A FriendId already in _contactsIndex is
        /// ignored, so repeated server refreshes do not duplicate entries. FriendId must be
        /// non-null because it is used as a dictionary key.
        /// </summary>
        public void AddNewFriends(LocketContact fnd)
        {
            if (null == fnd) return;

            if (fnd.IsTemp) fnd.Name = fnd.Phone;

            if (!_contactsIndex.ContainsKey(fnd.FriendId))
            {
                // The map is updated on the calling thread, and the UI list is then appended on
                // the dispatcher.
                _contactsIndex.Add(fnd.FriendId, _contactsCursor++);

                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    this.FriendsList.Add(fnd);
                }));
            }
        }

        /// <summary>
        /// An empty list is returned as the same instance. Otherwise a new list is ordered by the
        /// ShareDate string using the default string comparer.
        /// </summary>
        private List<LocketShareEvent> SortRecords(List<LocketShareEvent> list)
        {
            if (list.Count > 0)
            {
                //重新对分享消息记录排序
                return new List<LocketShareEvent>(list.OrderBy(e => e.ShareDate));
            }
            else return list;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element, at most 1000 steps, until it reaches
        /// the enclosing ListBoxItem, and returns that item's DataContext. The element must sit
        /// inside a ListBoxItem whose DataContext is a LocketShareEvent, otherwise the return line
        /// throws.
        /// </summary>
        private LocketShareEvent GetShareEvent(UIElement element)
        {
            ListBoxItem item = null;

            DependencyObject obj = element;

            int count = 0;

            //由于基于可视化树未通过Binding设置的内容不会反馈到Model，该可视化树体系下的Model对象即认为是数据源
            while (false == obj is ListBoxItem && count < 1000)
            {
                //向上遍历
                obj = VisualTreeHelper.GetParent(obj);

                count++;
            }

            item = obj as ListBoxItem;

            //未添加Binding的数据模型对象
            return (LocketShareEvent)item.DataContext;
        }

        private void btnDismiss_Click(object sender, EventArgs e)
        {
            Dismiss(false);
        }

        /// <summary>
        /// The flag is cleared on the UI thread right after the worker starts, so activations
        /// during the load do not start a second worker.
        /// </summary>
        private void OnActive(object sender, System.EventArgs e)
        {
            //被激活的时候先刷新界面
            if (_isAppActive)
            {
                new Thread(new ThreadStart(delegate
                {
                    IsBusy = true;

                    string request = LocketDataCenter.Instance.Server.GetLatestShare();

                    Dictionary<string, Dictionary<string, object>> data = LocketString.Convert2Dictionary<Dictionary<string, object>>(request);

                    // The outbox section holds an event serialised as a string, which is parsed a
                    // second time to read the file name shown on the user's own entry.
                    Dictionary<string, object> outbox = data.GetValueOrDefault<Dictionary<string, object>>(LocketConstant.LKT_SERVER_FIELD_OUT);

                    Dictionary<string, object> outEvent = LocketString.Convert2Dictionary(outbox.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENT));

                    string fileName = outEvent.GetStringValue(LocketConstant.LKT_SERVER_FIELD_FNAME);

                    // The user's own entry is added first and the separator second, so they take
                    // list positions 0 and 1 ahead of any inbox contact.
                    AddNewFriends(new LocketContact
                    {
                        Name = LocketString.LoadLktString("IDR_STR_LABEL_MY_SHARE"),

                        Capital = LocketString.LoadLktString("IDR_STR_LABEL_MY_CAPITAL"),

                        FileName = fileName,

                        FriendId = LocketDataCenter.Instance.AccountInfo.UserID
                    });

                    //添加分割线      
                    AddNewFriends(new LocketContact
                    {
                        IsSeparator = true,

                        FriendId = "I'm just a separator"
                    });

                    // Only inbox parsing is guarded. A failure here posts a network error to the
                    // desktop, and any contacts added before the failure remain in the list.
                    try
                    {
                        Dictionary<string, object> inbox = data.GetValueOrDefault<Dictionary<string, object>>(LocketConstant.LKT_SERVER_FIELD_IN);

                        List<Dictionary<string, object>> eventList = LocketString.Convert2List<Dictionary<string, object>>(inbox.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENTS));

                        foreach (Dictionary<string, object> item in eventList)
                        {
                            LocketContact temp = new LocketContact
                                {
                                    Name = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_CONTACT),

                                    Capital = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_CONTACT).PadRight(1).Substring(0, 1).ToUpper(),

                                    FileName = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_FNAME),

                                    FriendId = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_CONTACT_ID),

                                    UnreadCount = item.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_UNREAD),

                                    IsTemp = item.GetBoolValue(LocketConstant.LKT_SERVER_FIELD_ISTEMP)
                                };

                            // A ReadOnly share has its source extension stripped and a Full share
                            // has its LKT extension stripped. Any other type keeps the file name
                            // as sent.
                            AuthoTypeEnum autho = (AuthoTypeEnum)item.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE);

                            if (autho == AuthoTypeEnum.ReadOnly)
                            {
                                temp.FileName = LocketFile.RemoveSourceExtension(temp.FileName);
                            }
                            else if (autho == AuthoTypeEnum.Full)
                            {
                                temp.FileName = LocketFile.RemoveLKTExtension(temp.FileName);
                            }

                            AddNewFriends(temp);
                        }
                    }
                    catch
                    {
                        SendDesktopMsg(LocketMsgType.LKT_NETWORK_NOT_AVAILABLE, LocketString.LoadLktString("IDR_STR_ERROR_SERVER"));
                    }

                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        // Runs after the contact list is built, so index 0 (the user's own entry)
                        // exists when it is selected.
                        ContactListBox.SelectedIndex = 0;
                    }
                    ));

                    IsBusy = false;
                })) { IsBackground = true }.Start();

                _isAppActive = false;
            }
        }

        /// <summary>
        /// IsBusy is raised on the caller's thread and cleared by the worker when it finishes. For
        /// the user's own ID, cached sent items are shown before the server's sent history. For
        /// anyone else, cached received items are shown before that contact's server history. In
        /// both cases the contact is then registered with SyncRecordCursor.
        /// </summary>
        private void LoadInbox(string contact)
        {
            IsBusy = true;

            new Thread(new ThreadStart(delegate
            {
                if (contact == LocketDataCenter.Instance.AccountInfo.UserID)
                {
                    LoadSentBox();

                    LoadMyShare();
                }
                else
                {
                    // The server is told about the contact's messages only when the entry still
                    // carries the unread flag. The flag is cleared locally first, so a second
                    // selection does not repeat the call.
                    if (SelectedFriend.HasUnreadMsg)
                    {
                        SelectedFriend.HasUnreadMsg = false;

                        LocketDataCenter.Instance.Server.MarkContactShareMessage(contact);
                    }

                    LoadReceivedBox(contact);

                    LoadShareFromContact(contact);
                }

                SyncRecordCursor(contact);

                IsBusy = false;
            })) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Shows what the local inbox table already holds for this contact, before any server
        /// request.
        /// </summary>
        private void LoadReceivedBox(string contact)
        {
            List<LocketShareEvent> myShareEvents = _inboxDb.LoadReceivedItems(contact);

            SortAndDisplayReceivedRecords(SortRecords(myShareEvents));
        }

        /// <summary>
        /// Fetches the contact's history in pages of HISTORY_LOAD_SIZE, starting from the time
        /// cursor stored in the inbox table. For example, with a reported total of 25, pages of 10,
        /// 10 and 5 raise receivedCount to 10, 20 and 25, and no request follows the third page.
        /// </summary>
        private void LoadShareFromContact(string contact)
        {
            string timeCursor = _inboxDb.GetTimeCursor(contact);

            int totalNum = 0, receivedCount = 0;

            string request = LocketDataCenter.Instance.Server.GetShareHistoryFromContact(contact, 0, HISTORY_LOAD_SIZE, timeCursor);

            Dictionary<string, object> data = LocketString.Convert2Dictionary(request);

            totalNum = data.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_COUNT);

            List<Dictionary<string, object>> eventList = LocketString.Convert2List<Dictionary<string, object>>(data.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENTS));

            while (eventList.Count > 0)
            {
                receivedCount += eventList.Count;

                List<LocketShareEvent> temp = new List<LocketShareEvent>();

                foreach (Dictionary<string, object> item in eventList)
                {
                    LocketShareEvent entity = new LocketShareEvent
                    {
                        ShareID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ID),

                        OwnerID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_CONTACT_ID),

                        FromID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZFROM),

                        ToID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZTO),

                        ContactID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_CONTACT_ID),

                        FileID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZFID),

                        FileName = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_FNAME),

                        ContactName = LocketDataCenter.Instance.AccountInfo.UserName,

                        AuthoType = (AuthoTypeEnum)item.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE),

                        ShareDate = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_TIME),

                        Comment = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_COMMENT),

                        CopyRef = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_COPYREF),

                        PairID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_PAIRID),

                        FileTotalSize = item.GetInt64Value(LocketConstant.LKT_SERVER_FIELD_FSIZE),

                        IsNew = !item.GetBoolValue(LocketConstant.LKT_SERVER_FIELD_HASREAD),

                        FileHash = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_HASH),

                        IsPrivateShare = item.GetBoolValue(LocketConstant.LKT_SERVER_FIELD_ISPRIVATE),

                        AccessCode = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ACCESSCODE)
                    };

                    // The cursor becomes the largest ShareDate seen, compared as strings. It is
                    // advanced before the state check, so skipped entries also move it forward.
                    if (entity.ShareDate.CompareTo(timeCursor) > 0)
                    {
                        timeCursor = entity.ShareDate;
                    }

                    if (entity.AuthoType == AuthoTypeEnum.ReadOnly)
                    {
                        entity.FileName = LocketFile.RemoveSourceExtension(entity.FileName);
                    }
                    else if (entity.AuthoType == AuthoTypeEnum.Full)
                    {
                        entity.FileName = LocketFile.RemoveLKTExtension(entity.FileName);
                    }

                    // Entries whose upper-cased state is not the OK status are neither stored nor
                    // shown, but they still count toward receivedCount.
                    if (false == item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_STATE).ToUpper().Equals(LocketConstant.LKT_SERVER_STATUS_OK))
                    {
                        continue;
                    }
                    else
                    {
                        _inboxDb.AddItem(entity);

                        temp.Add(entity);
                    }
                }

                // The list is cleared so the loop ends unless the next request below refills it.
                // An empty page from the server also ends the loop.
                eventList.Clear();

                SortAndDisplayReceivedRecords(SortRecords(temp));

                if (receivedCount < totalNum)
                {
                    // Each further page is requested at offset receivedCount with the updated
                    // cursor, and the total is re-read from every response.
                    request = LocketDataCenter.Instance.Server.GetShareHistoryFromContact(contact, receivedCount, HISTORY_LOAD_SIZE, timeCursor);

                    data = LocketString.Convert2Dictionary(request);

                    totalNum = data.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_COUNT);

                    eventList = LocketString.Convert2List<Dictionary<string, object>>(data.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENTS));
                }
            }
        }

        /// <summary>
        /// Shows sent items from the outbox cache before LoadMyShare asks the server.
        /// </summary>
        private void LoadSentBox()
        {
            List<LocketShareEvent> myShareEvents = _outboxDb.LoadSentItemsFromCache();

            SortAndDisplayReceivedRecords(SortRecords(myShareEvents));
        }

        /// <summary>
        /// Pages through the user's sent history in the same way as LoadShareFromContact, but
        /// stores results in the outbox table. OwnerID comes from the UID field, and every entry is
        /// marked as the user's own and not new.
        /// </summary>
        private void LoadMyShare()
        {
            string timeCursor = _outboxDb.GetTimeCursor();

            string request = LocketDataCenter.Instance.Server.GetSentShareHistory(0, LocketShareCenter.HISTORY_LOAD_SIZE, timeCursor);

            int totalNum = 0, receivedCount = 0;

            Dictionary<string, object> data = LocketString.Convert2Dictionary(request);

            totalNum = data.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_COUNT);

            List<Dictionary<string, object>> eventList = LocketString.Convert2List<Dictionary<string, object>>(data.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENTS));

            while (eventList.Count > 0)
            {
                receivedCount += eventList.Count;

                List<LocketShareEvent> temp = new List<LocketShareEvent>();

                foreach (Dictionary<string, object> item in eventList)
                {
                    LocketShareEvent entity = new LocketShareEvent
                    {
                        ShareID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ID),

                        OwnerID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_UID),

                        FromID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZFROM),

                        ToID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZTO),

                        ContactID = item.GetStringValue(LocketConstant.LKT_WS_FIELD_CONTACTID),

                        FileID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_ZFID),

                        FileName = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_FNAME),

                        ContactName = item.GetStringValue(LocketConstant.LKT_WS_FIELD_CONTACT),

                        AuthoType = (AuthoTypeEnum)item.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_AUTHOTYPE),

                        Comment = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_COMMENT),

                        CopyRef = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_COPYREF),

                        PairID = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_PAIRID),

                        ShareDate = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_TIME),

                        FileTotalSize = item.GetInt64Value(LocketConstant.LKT_SERVER_FIELD_FSIZE),

                        IsNew = false,

                        FileHash = item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_HASH),

                        IsMine = true
                    };

                    if (entity.ShareDate.CompareTo(timeCursor) > 0)
                    {
                        timeCursor = entity.ShareDate;
                    }

                    if (entity.AuthoType == AuthoTypeEnum.ReadOnly)
                    {
                        entity.FileName = LocketFile.RemoveSourceExtension(entity.FileName);
                    }
                    else if (entity.AuthoType == AuthoTypeEnum.Full)
                    {
                        entity.FileName = LocketFile.RemoveLKTExtension(entity.FileName);
                    }

                    // Cursor and received count were already updated above, so a skipped entry
                    // still advances both.
                    if ( false == item.GetStringValue(LocketConstant.LKT_SERVER_FIELD_STATE).ToUpper().Equals(LocketConstant.LKT_SERVER_STATUS_OK))
                    {
                        //可能是删除状态
                        continue;
                    }
                    else
                    {
                        //写入本地数据库
                        _outboxDb.AddItem(entity);

                        temp.Add(entity);
                    }
                }

                eventList.Clear();

                SortAndDisplayReceivedRecords(SortRecords(temp));

                if (receivedCount < totalNum)
                {
                    request = LocketDataCenter.Instance.Server.GetSentShareHistory(receivedCount, HISTORY_LOAD_SIZE, timeCursor);

                    data = LocketString.Convert2Dictionary(request);

                    totalNum = data.GetInt32Value(LocketConstant.LKT_SERVER_FIELD_COUNT);

                    eventList = LocketString.Convert2List<Dictionary<string, object>>(data.GetStringValue(LocketConstant.LKT_SERVER_FIELD_EVENTS));
                }
            }
        }

        /// <summary>
        /// Performs the same upward walk as GetShareEvent. It returns null only when the
        /// ListBoxItem it finds has a null DataContext.
        /// </summary>
        private LocketShareEvent TryGetShareEvent(UIElement element)
        {
            ListBoxItem item = null;

            DependencyObject obj = element;

            int count = 0;

            //由于基于可视化树未通过Binding设置的内容不会反馈到Model，该可视化树体系下的Model对象即认为是数据源
            while (false == obj is ListBoxItem && count < 1000)
            {
                //向上遍历
                obj = VisualTreeHelper.GetParent(obj);

                count++;
            }

            item = obj as ListBoxItem;

            //未添加Binding的数据模型对象
            return (LocketShareEvent)item.DataContext;
        }

        /// <summary>
        /// Only events from other people that are still new are changed. The new flag is cleared in
        /// memory and then written to the inbox table.
        /// </summary>
        private void MarkRead(LocketShareEvent shareEvent)
        {
            //如果因分享人是自己，略过
            if (shareEvent.OwnerID != LocketDataCenter.Instance.AccountInfo.UserID
                && shareEvent.IsNew)
            {
                shareEvent.IsNew = false;

                this._inboxDb.UpdateReadStatus(shareEvent, true);
            }
        }
        #endregion

        #region Private Events

        private void SelectItem(object sender, MouseButtonEventArgs e)
        {
            // The sender must be a TextBlock inside a list item, because the cast throws for any
            // other element.
            LocketShareEvent item = GetShareEvent((TextBlock)sender);

            DownloadFile(item);
        }

        private void ThumbClicked(object sender, MouseButtonEventArgs e)
        {
            // A single click is ignored; only a double click on the thumbnail starts the download.
            if (e.ClickCount == 2)
            {
                DownloadFile(GetShareEvent((Border)sender));
            }
        }

        private void LeftClicked(object sender, MouseButtonEventArgs e)
        {
            DownloadFile(GetShareEvent((Border)sender));
        }

        private void btnSaveNew_Click(object sender, MouseButtonEventArgs e)
        {
            // Uses the save dialog without overwrite, unlike DownloadFile which passes true.
            SaveToLocal(GetShareEvent((Border)sender), false);
        }

        private void FriendSelected(object sender, SelectionChangedEventArgs e)
        {
            // Null selections and the separator row leave the right-hand side unchanged.
            if (this.SelectedFriend == null || this.SelectedFriend.IsSeparator) return;

            CurrentFndName = SelectedFriend.Name;

            if (SelectedFriend.FriendId == LocketDataCenter.Instance.AccountInfo.UserID)
                MeSelected = true;
            else
                MeSelected = false;

            //右边区域展示数据
            if (_shareRecord.ContainsKey(SelectedFriend.FriendId) && SyncRecordCursor(SelectedFriend.FriendId))
            {
                MessageList = _shareRecord[SelectedFriend.FriendId];
            }
            else
            {
                // An empty placeholder is shown while loading. AddShareMessage swaps in the real
                // collection when the first event for this contact arrives.
                MessageList = new ObservableCollection<LocketShareEvent>();

                LoadInbox(SelectedFriend.FriendId);
            }

        }

        private void DownloadFile(LocketShareEvent e)
        {
            // Clicks are ignored while a transfer is running. The event is marked read before the
            // download starts.
            if (e != null && !e.IsTransforming)
            {
                MarkRead(e);

                e.DownloadFile(string.Empty, true);
            }
        }

        private void SaveToLocal(LocketShareEvent e, bool overWrite)
        {
            if (e != null && !e.IsTransforming)
            {
                MarkRead(e);

                // AddExtension with DefaultExt "lkt" appends ".lkt" when the chosen name has no
                // extension. A cancelled dialog returns false, or null mapped to false, and
                // nothing is downloaded.
                SaveFileDialog _saveFile = new SaveFileDialog();

                _saveFile.AddExtension = true;

                _saveFile.DefaultExt = "lkt";

                _saveFile.FileName = e.FileName;

                _saveFile.Filter = "Locket File (*.lkt)|*.lkt";

                if (_saveFile.ShowDialog().GetValueOrDefault() == true)
                {
                    e.DownloadFile(_saveFile.FileName, overWrite);
                }
            }
        }

        /// <summary>
        /// The server-side cancel runs only after three steps pass: the user confirms, a non-empty
        /// passcode is entered, and the file's key identity validates. The temporary passcode is
        /// set on the server before CancelFileShare, and the local row is removed last.
        /// </summary>
        private void btnCancelShare(object sender, MouseButtonEventArgs e)
        {
            LocketShareEvent item = TryGetShareEvent((Border)sender);

            if (null == item) return;

            //先问是否要撤销分享
            LocketAlert _locketAlert = new LocketAlert(LocketString.LoadLktString("IDR_STR_LABEL_CANCEL_SHARE"),
                LocketString.LoadLktString("IDR_STR_LABEL_CALCEL_SHARE_NOTIFY"), LocketString.LoadLktString("IDR_STR_STATUS_CONFIRM"));

            _locketAlert.ShowDialog();

            if (_locketAlert.HasConfirmed)
            {
                IsBusy = true;

                string passcode = string.Empty;

                LocketTaskHelper.ValidatePasscode(out passcode);

                if (false == string.IsNullOrEmpty(passcode))
                {
                    _masterKey = LocketCryptor.GetCompletePv(passcode);

                    if (LocketTaskHelper.ValidateKeyIdentity(item.FileID, item.FileName, LocketAuthenticationType.LKT_AUTH))
                    {
                        LocketDataCenter.Instance.Server.SetTempPasscode(passcode);

                        LocketDataCenter.Instance.Server.CancelFileShare(item.FileID, item.PairID);
                        
                        RemoveShareMessage(item);
                    }
                }

                // Cleared on every confirmed path, including when passcode entry or key validation
                // stops the cancel.
                IsBusy = false;
            }
        }

        /// <summary>
        /// The upload is cancelled and its event removed from the user's own list and the outbox
        /// table. Uploads are filed under the user's own ID, which RemoveShareMessage requires.
        /// </summary>
        private void btnCancelUpload(object sender, MouseButtonEventArgs e)
        {
            LocketShareEvent item = TryGetShareEvent((Border)sender);

            if (null == item) return;
           
            item.CancelUpload();

            RemoveShareMessage(item);

            SendDesktopMsg(LocketMsgType.LKT_UPLOAD, LocketString.LoadLktString("IDR_STR_PROMOT_UPLOAD_CANCELED"));
        }

        /// <summary>
        /// Only the transfer stops. The event stays in the list and in the inbox table.
        /// </summary>
        private void btnCancelDownload(object sender, MouseButtonEventArgs e)
        {
            LocketShareEvent item = TryGetShareEvent((Border)sender);

            if (null == item) return;

            item.CancelDownload();
            
            SendDesktopMsg(LocketMsgType.LKT_DOWNLOAD, LocketString.LoadLktString("IDR_STR_PROMOT_DOWNLOAD_CANCELED"));
        }

        #endregion
    }
}
