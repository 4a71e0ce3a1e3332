/*
 * Represents one shared file as a bindable record and moves that file to and from cloud storage.
 * Setting FilePath derives FileName, which derives FileType and OpenTooltip; setting FileTotalSize
 * derives the formatted FileSize; setting AuthoType derives AuthoTypeString. UploadFile sends the
 * file with an asynchronous PUT, and its completion handler fetches an access code and copy
 * reference, then shares the file key with each stored contact. DownloadFile either reuses a local
 * copy whose SHA-1 matches FileHash or fetches the file on a background thread, and both paths end
 * in OpenOrEncryptDownloadedFile. WebClientObj, IsCanceled, _FilePathTemp, _contacts and _file
 * carry state between a start call, its cancel call and the asynchronous callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LOCKet.Files;
using LOCKet.Server;

namespace LOCKet.Model
{
    /// <summary>
    /// A shared-file entry whose settable properties notify listeners, several of them by cascading
    /// into other properties. EncryptShareEvent and DecryptShareEvent convert its text fields
    /// between plain and AES form on copies.
    /// </summary>
    [Serializable]
    public class LocketShareEvent : ViewModelBase
    {
        public string ShareID
        {
            get;
            set;
        }
        public string OwnerID
        {
            get;
            set;
        }
        public string FromID
        {
            get;
            set;
        }
        public string ToID
        {
            get;
            set;
        }

        public string ContactID
        {
            get;
            set;
        }

        public string PairID
        {
            get;
            set;
        }

        public string FileID
        {
            get;
            set;
        }

        public bool IsMine
        {
            get;
            set;
        }

        public string LocalFilePath
        {
            get;
            set;
        }

        public string OpenTooltip
        {
            get;
            set;
        }

        public bool IsCanceled
        {
            get;
            set;
        }
        private string _FileName;
        /// <summary>
        /// A non-empty name sets FileType from FileTypeReference, and an OFFICE result is refined
        /// by GetDetailOfficeType into a more specific type. An empty or null name leaves FileType
        /// as it was. OpenTooltip is rebuilt in every case as the localized prefix followed by the
        /// name.
        /// </summary>
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
                if (!String.IsNullOrEmpty(value))
                {
                    FileTypeReference typeReference = new FileTypeReference();
                    DocType docType = typeReference.GetDocType(FileName);
                    if (DocType.OFFICE == docType)
                        docType = typeReference.GetDetailOfficeType(FileName);
                    FileType = docType;
                }
                OpenTooltip = LocketString.LoadLktString("IDR_TP_OPEN_BY_CLICK") + FileName;
                RaisePropertyChangedEvent("FileName");
            }
        }

        private string _FilePath;
        /// <summary>
        /// A non-empty path also sets FileName, which in turn sets FileType and OpenTooltip. For
        /// example, "C:\docs\a.pdf" gives FileName "a.pdf". An empty path keeps the previous
        /// FileName.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
                if (!String.IsNullOrEmpty(value))
                    FileName = Path.GetFileName(value);
                RaisePropertyChangedEvent("FilePath");
            }
        }

        private string _ContactName;
        public string ContactName
        {
            get
            {
                return _ContactName;
            }
            set
            {
                _ContactName = value;
                RaisePropertyChangedEvent("ContactName");
            }
        }
        private AuthoTypeEnum _AuthoType;
        /// <summary>
        /// Each assignment refreshes AuthoTypeString with a localized label. Full, ReadOnly and
        /// ReadOnce each have their own label, and any other value maps to the none label.
        /// </summary>
        public AuthoTypeEnum AuthoType
        {
            get
            {
                return _AuthoType;
            }
            set
            {
                _AuthoType = value;
                switch (value)
                {
                    case AuthoTypeEnum.Full:
                        {
                            AuthoTypeString = LocketString.LoadLktString("IDR_STR_LABEL_FULL");
                            break;
                        }
                    case AuthoTypeEnum.ReadOnly:
                        {
                            AuthoTypeString = LocketString.LoadLktString("IDR_STR_LABEL_READONLY");
                            break;
                        }
                    case AuthoTypeEnum.ReadOnce:
                        {
                            AuthoTypeString = LocketString.LoadLktString("IDR_STR_LABEL_SNAPREAD");
                            break;
                        }
                    default:
                        {
                            AuthoTypeString = LocketString.LoadLktString("IDR_STR_LABEL_NONE");
                            break;
                        }
                }
            }
        }

        public string AuthoTypeString
        {
            get;
            set;
        }

        public string CopyRef
        {
            get;
            set;
        }

        public string AccessCode
        {
            get;
            set;
        }

        public bool IsPrivateShare
        {
            get;
            set;
        }

        public string FileHash
        {
            get;
            set;
        }

        private string _Comment;
        /// <summary>
        /// A blank or whitespace-only value is replaced by the IDR_STR_LABEL_WU label, so Comment
        /// is never blank after a set. The value must not be null, because Trim is called on it.
        /// </summary>
        public string Comment
        {
            get
            {
                return _Comment;
            }
            set
            {
                _Comment = value;
                if (String.IsNullOrEmpty(_Comment.Trim()))
                    _Comment = LocketString.LoadLktString("IDR_STR_LABEL_WU");
                RaisePropertyChangedEvent("Comment");
            }
        }

        public string ShareDate
        {
            get;
            set;
        }

        private string _FileSize;
        public string FileSize
        {
            get
            {
                return _FileSize;
            }
            set
            {
                _FileSize = value;
                RaisePropertyChangedEvent("FileSize");
            }
        }
        private long _FileTotalSize;
        /// <summary>
        /// Also replaces FileSize with the formatted byte count, so FileSize tracks the total
        /// unless a later assignment overwrites it.
        /// </summary>
        public long FileTotalSize
        {
            get
            {
                return _FileTotalSize;
            }
            set
            {
                _FileTotalSize = value;
                FileSize = LocketFormater.FormatBytes(value);
                RaisePropertyChangedEvent("FileTotalSize");
            }
        }
        private long _FileProgSize;
        public long FileProgSize
        {
            get
            {
                return _FileProgSize;
            }
            set
            {
                _FileProgSize = value;
                RaisePropertyChangedEvent("FileProgSize");
            }
        }

        private bool _IsTransforming;
        public bool IsTransforming
        {
            get
            {
                return _IsTransforming;
            }
            set
            {
                _IsTransforming = value;
                RaisePropertyChangedEvent("IsTransforming");
            }
        }

        private bool _IsUploading;
        public bool IsUploading
        {
            get
            {
                return _IsUploading;
            }
            set
            {
                _IsUploading = value;
                RaisePropertyChangedEvent("IsUploading");
            }
        }

        private bool _IsDownloading;
        public bool IsDownloading
        {
            get
            {
                return _IsDownloading;
            }
            set
            {
                _IsDownloading = value;
                RaisePropertyChangedEvent("IsDownloading");
            }
        }
        private DocType _FileType;
        public DocType FileType
        {
            get
            {
                return _FileType;
            }
            set
            {
                _FileType = value;
                RaisePropertyChangedEvent("FileType");
            }
        }

        private bool _IsNew;
        public bool IsNew
        {
            get
            {
                return _IsNew;
            }
            set
            {
                _IsNew = value;
                RaisePropertyChangedEvent("IsNew");
            }
        }
        /// <summary>
        /// The local target path of the current download, chosen in DownloadFile and read by the
        /// download thread, the hash check and OpenOrEncryptDownloadedFile.
        /// </summary>
        private string _FilePathTemp;
        /// <summary>
        /// Decides whether a finished download is queued as an open task or only announced in a
        /// message; it starts as true.
        /// </summary>
        private bool _NeedOpen;
        private bool _HasComment;
        public bool HasComment
        {
            get
            {
                return _HasComment;
            }
            set
            {
                _HasComment = value;
                RaisePropertyChangedEvent("HasComment");
            }
        }
        /// <summary>
        /// The client of the current upload or download, replaced on each transfer; both cancel
        /// methods call CancelAsync on it when it exists.
        /// </summary>
        private WebClient WebClientObj;

        /// <summary>
        /// _contacts and _file are captured by UploadFile and read after the asynchronous upload
        /// completes, when the file key is shared with each contact.
        /// </summary>
        private List<LocketContact> _contacts;
        private LocketFile _file;
        /// <summary>
        /// Comment is assigned through its setter, so a new entry starts with the default label and
        /// raises the same notification as later edits.
        /// </summary>
        public LocketShareEvent()
        {
            _FilePathTemp = string.Empty;
            _NeedOpen = true;
            _HasComment = false;
            IsMine = false;
            IsTransforming = false;
            IsDownloading = false;
            IsUploading = false;
            this.Comment = LocketString.LoadLktString("IDR_STR_LABEL_WU");
        }

        /// <summary>
        /// Copies values through the property setters, so their side effects rerun on the copy.
        /// Because FileTotalSize is assigned after FileSize, the copy's FileSize ends up as the
        /// formatted total. AuthoTypeString is assigned after AuthoType, so the copy keeps the
        /// source's label text. _contacts and _file are shared references. IsCanceled, the upload
        /// and download flags, HasComment and WebClientObj keep their constructor defaults.
        /// </summary>
        public LocketShareEvent DeepCopy()
        {
            LocketShareEvent enShare = new LocketShareEvent();
            enShare.AuthoType = AuthoType;
            enShare.AuthoTypeString = AuthoTypeString;
            enShare.Comment = Comment;
            enShare.ContactID = ContactID;
            enShare.ContactName = ContactName;
            enShare.CopyRef = CopyRef;
            enShare.DisplayName = DisplayName;
            enShare._FilePathTemp = _FilePathTemp;
            enShare.FileHash = FileHash;
            enShare.FileID = FileID;
            enShare.FilePath = FilePath;
            enShare.FileName = FileName;
            enShare.FileProgSize = FileProgSize;
            enShare.FileSize = FileSize;
            enShare.FileTotalSize = FileTotalSize;
            enShare.FileType = FileType;
            enShare.FromID = FromID;
            enShare.IsMine = IsMine;
            enShare.IsNew = IsNew;
            enShare.IsTransforming = IsTransforming;
            enShare.LocalFilePath = LocalFilePath;
            enShare._NeedOpen = _NeedOpen;
            enShare.OpenTooltip = OpenTooltip;
            enShare.OwnerID = OwnerID;
            enShare.PairID = PairID;
            enShare.ShareDate = ShareDate;
            enShare._file = _file;
            enShare.ShareID = ShareID;
            enShare._contacts = _contacts;
            enShare.ToID = ToID;
            enShare.IsPrivateShare = IsPrivateShare;
            enShare.AccessCode = AccessCode;

            return enShare;
        }

        /// <summary>
        /// Works on a copy, so rawShare is unchanged. Eight text fields are AES-encrypted with the
        /// same key and LKT_SHARE_FIELD_IV, and every other field stays as it is. Comment is
        /// encrypted only when it is non-blank after trimming.
        /// </summary>
        public static LocketShareEvent EncryptShareEvent(LocketShareEvent rawShare)
        {
            LocketShareEvent enShare = rawShare.DeepCopy();
            string key = "YOUR_SHARE_FIELD_KEY";
            enShare.FileName = LocketCryptor.AESEncrypt(enShare.FileName, key, LocketConstant.LKT_SHARE_FIELD_IV);
            if (!String.IsNullOrEmpty(enShare.Comment.Trim()))
                enShare.Comment = LocketCryptor.AESEncrypt(enShare.Comment, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.ContactName = LocketCryptor.AESEncrypt(enShare.ContactName, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.ShareID = LocketCryptor.AESEncrypt(enShare.ShareID, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.CopyRef = LocketCryptor.AESEncrypt(enShare.CopyRef, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.FileHash = LocketCryptor.AESEncrypt(enShare.FileHash, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.PairID = LocketCryptor.AESEncrypt(enShare.PairID, key, LocketConstant.LKT_SHARE_FIELD_IV);
            enShare.AccessCode = LocketCryptor.AESEncrypt(enShare.AccessCode, key, LocketConstant.LKT_SHARE_FIELD_IV);
            return enShare;
        }
        /// <summary>
        /// Mirrors EncryptShareEvent on a copy and must use the same key and IV. Each AESDecrypt
        /// result is passed through ConvertHex2String to get the text back. Comment is decrypted
        /// only when it is non-blank, matching the rule used when encrypting.
        /// </summary>
        public static LocketShareEvent DecryptShareEvent(LocketShareEvent enShare)
        {
            LocketShareEvent deShare = enShare.DeepCopy();
            string key = "YOUR_SHARE_FIELD_KEY";


            deShare.FileName = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.FileName, key, LocketConstant.LKT_SHARE_FIELD_IV));
            if (!String.IsNullOrEmpty(deShare.Comment.Trim()))
                deShare.Comment = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.Comment, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.ContactName = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.ContactName, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.ShareID = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.ShareID, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.CopyRef = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.CopyRef, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.FileHash = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.FileHash, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.PairID = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.PairID, key, LocketConstant.LKT_SHARE_FIELD_IV));
            deShare.AccessCode = LocketCryptor.ConvertHex2String(LocketCryptor.AESDecrypt(deShare.AccessCode, key, LocketConstant.LKT_SHARE_FIELD_IV));
            return deShare;
        }

        /// <summary>
        /// Returns without changing any state when file is null or contacts is null or empty. The
        /// SHA-1 and size are computed from FilePath, not from the file argument. The upload URL is
        /// the upload base plus the file name, with the access token, overwrite=false, sha1 and
        /// size added as query parameters. outTable is passed as the user token of the asynchronous
        /// call.
        /// </summary>
        public void UploadFile(LocketFile file, List<LocketContact> contacts, Database.LocketOutboxTable outTable)
        {
            if (contacts == null || contacts.Count == 0 || null == file)
                return;
            IsTransforming = true;
            IsUploading = true;
            _contacts = contacts;
            _file = file;
            this.FileHash = LocketCryptor.GetFileSHA1(FilePath);
            string accessToken = LocketDataCenter.Instance.VDiskServer.GetBackedAccessToken();
            string url = LocketConstant.VDISK_URL_UPLOAD + Path.GetFileName(FilePath);
            url = LocketString.AddQueryParameter(url, LocketConstant.VDISK_FIELD_ACCESSTOKEN, accessToken);
            url = LocketString.AddQueryParameter(url, "overwrite", "false");
            url = LocketString.AddQueryParameter(url, "sha1", FileHash);
            url = LocketString.AddQueryParameter(url, "size", LocketFile.GetFileSize(FilePath).ToString());
            // This check runs only after the hash has been computed and the URL built. When the
            // upload is skipped because of an earlier cancel or an empty token, IsCanceled is
            // cleared as well, so the next call starts fresh.
            if (!IsCanceled && !String.IsNullOrEmpty(accessToken))
            {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_UPLOAD, LocketString.LoadLktString("IDR_STR_PROMOT_SECURE_UPLOAD"));
                WebClientObj = new WebClient();
                WebClientObj.UploadProgressChanged += new UploadProgressChangedEventHandler(client_UploadProgressChanged);
                WebClientObj.UploadFileCompleted += new UploadFileCompletedEventHandler(CompletedUploadFile);
                WebClientObj.UploadFileAsync(new Uri(url), "PUT", FilePath, outTable);
            }
            else { IsTransforming = IsUploading = IsCanceled = false; }

        }

        /// <summary>
        /// IsCanceled is set before CancelAsync, so the completion callback that follows the cancel
        /// returns early and clears the flag.
        /// </summary>
        public void CancelUpload()
        {
            IsCanceled = true;
            IsUploading = false;
            IsTransforming = false;
            FileProgSize = 0;
            if (null != WebClientObj)
                WebClientObj.CancelAsync();
        }

        /// <summary>
        /// Runs when the asynchronous PUT ends, whether it succeeded, failed or was canceled. On
        /// cancel it only resets IsUploading and IsCanceled, because CancelUpload has already
        /// cleared the other flags.
        /// </summary>
        private void CompletedUploadFile(Object sender, UploadFileCompletedEventArgs e)
        {
            if (IsCanceled || e.Cancelled)
            {
                IsUploading = false;
                IsCanceled = false;
                return;
            }
            // Response result.
            Dictionary<string, Object> result = new Dictionary<string, object>();
            // Reading e.Result throws when the upload failed, and an unparsable body also throws.
            // Both are caught here, which leaves result empty and sends the flow to the no-error
            // branch.
            try
            {
                result = LocketString.Convert2Dictionary(Encoding.UTF8.GetString(e.Result));
            }
            catch (Exception)
            {
            }
            if (result.ContainsKey("error_detail_code"))
            {
                int errorNumber = LocketDictionary.GetInt32Value(result, "error_detail_code");
                // ERROR_VDISK_MAX_FILE_NO and unlisted codes produce no message. Insufficient
                // storage raises a cloud-storage message. In every non-cancel case the transfer
                // flags are cleared afterwards.
                switch ((VDiskErrorEnum)errorNumber)
                {
                    case VDiskErrorEnum.ERROR_VDISK_MAX_FILE_NO:
                        {
                            break;
                        }
                    // no volume error.
                    case VDiskErrorEnum.ERROR_VDISK_INCIFICENT_STORAGE:
                        {
                            var msg = LocketString.LoadLktString("IDR_STR_ERROR_V_INIFICIENT_STORAGE");
                            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, msg);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                string path = LocketDictionary.GetStringValue(result, "path");
                ProcessUploadFileCompleteAndCreateACL(path);

            }

            IsTransforming = false;
            IsUploading = false;
        }

        /// <summary>
        /// Given a non-empty storage path, asks the server for an access code and copy reference.
        /// An empty path leaves the earlier AccessCode and CopyRef in place, and the check below
        /// uses those values. Sharing goes ahead only when both values are non-empty; otherwise a
        /// general storage error message is shown.
        /// </summary>
        private void ProcessUploadFileCompleteAndCreateACL(string vdiskFilePath)
        {
            if (!string.IsNullOrEmpty(vdiskFilePath))
            {
                string authenticationCode, copyRef;
                LocketDataCenter.Instance.VDiskServer.GetPShareAccessCode(vdiskFilePath, out authenticationCode, out copyRef);
                this.AccessCode = authenticationCode;
                this.CopyRef = copyRef;
            }

            if (!string.IsNullOrEmpty(this.AccessCode) && !string.IsNullOrEmpty(this.CopyRef))
            {
                // For each contact, the raw file key is RSA-encrypted with that contact's public
                // key before ShareFile is called. A success message is shown for each contact that
                // succeeds, and failures produce no message.
                foreach (LocketContact contact in _contacts)
                {
                    string relatedKey = LocketCryptor.RSAEncryptFilekeyWithPublicKey(_file.RawFileKey, contact.PublicKey);
                    bool succeeded = LocketDataCenter.Instance.Server.ShareFile(FileID,
                    contact.FriendId, relatedKey, this.AuthoType, Comment, AccessCode, CopyRef, PairID);
                    if (succeeded)
                    {
                        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_UPLOAD,
                            LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_UPLOAD_SHARE_FILE_SUCCEEDED", this.FileName));
                    }
                }
                this.FileProgSize = 0;

            }
            else
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_VDISK_ERROR"));
        }
        /// <summary>
        /// FileTotalSize is set first, which formats FileSize from the total. FileSize is then
        /// overwritten with the bytes sent, so the display shows progress. For example, with
        /// 1048576 total and 262144 sent, FileSize shows the formatted 262144.
        /// </summary>
        void client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            this.FileTotalSize = e.TotalBytesToSend;
            this.FileProgSize = e.BytesSent;
            this.FileSize = LocketFormater.FormatBytes(this.FileProgSize);
        }

        /// <summary>
        /// savePath must not be null, because it is trimmed. A blank savePath places the file in
        /// the share cache directory for FileID. With Full authorization, ".lkt" is appended, so
        /// "D:\out\a.docx" becomes "D:\out\a.docx.lkt".
        /// </summary>
        public void DownloadFile(string savePath, bool needOpen)
        {
            _NeedOpen = needOpen;
            if (!string.IsNullOrEmpty(savePath.Trim()))
            {
                _FilePathTemp = savePath.Trim();
            }
            else _FilePathTemp = Path.Combine(LocketCacheManager.GetLktLocalShareDirectory(FileID), Path.GetFileName(FileName));

            if (AuthoType == AuthoTypeEnum.Full)
                _FilePathTemp = _FilePathTemp + ".lkt";

            // If a file already at the target path has a SHA-1 equal to FileHash, ignoring case,
            // the network is skipped and the existing copy is used.
            if (File.Exists(_FilePathTemp) && LocketCryptor.GetFileSHA1(_FilePathTemp).Equals(FileHash, StringComparison.CurrentCultureIgnoreCase))
            {
                OpenOrEncryptDownloadedFile();
            }
            else
            {
                // The flags are set before the thread starts, so the UI shows the transfer at
                // once. The address lookup and request then run off the calling thread.
                IsTransforming = true;
                IsDownloading = true;
                Thread t = new Thread(new ThreadStart(DownloadProcess)) { IsBackground = true };
                t.Start();
            }
        }

        /// <summary>
        /// When opening was requested, queues a task under the file path with a new GUID id, the
        /// open-encrypted action, an empty DFILE entry and AuthoType as an int. Otherwise it shows
        /// a message formatted with the file name and then the saved path.
        /// </summary>
        private void OpenOrEncryptDownloadedFile()
        {
            if (this._NeedOpen)
            {
                string taskId = Guid.NewGuid().ToString();

                Dictionary<string, object> taskDictionary = new Dictionary<string, object>();
                taskDictionary.Add(LocketConstant.LKT_TASK_ACTION, LocketMsgType.LKT_OPEN_ENCRYPTED);
                taskDictionary.Add(LocketConstant.LKT_TASK_ID, taskId);
                taskDictionary.Add(LocketConstant.LKT_TASK_EFILE, _FilePathTemp);
                taskDictionary.Add(LocketConstant.LKT_TASK_DFILE, string.Empty);
                taskDictionary.Add(LocketConstant.LKT_TASK_AUTHOTYPE, (int)this.AuthoType);

                LocketDataCenter.Instance.TaskCenter.AddRawTask(_FilePathTemp, taskDictionary);
            }
            else
            {
                string msg = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_DOWNLOADED"), FileName, _FilePathTemp);
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_DOWNLOAD, msg);
            }
        }
        /// <summary>
        /// A cancel only clears IsCanceled, because CancelDownload has already cleared the other
        /// flags. An error resets the flags and progress and shows the general error. A success
        /// announces the file, clears the flags, opens or announces it, and then resets the
        /// progress.
        /// </summary>
        private void CompletedDownloadFile(Object sender, AsyncCompletedEventArgs e)
        {
            if (IsCanceled || e.Cancelled)
            {
                IsCanceled = false;
                return;
            }
            if (null != e.Error)
            {
                IsDownloading = IsTransforming = false;
                this.FileProgSize = 0;
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_VDISK_ERROR"));
                return;
            }
            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_DOWNLOAD,
                LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_DOWNLOAD_SHARE_FILE_SUCCEEDED", this.FileName));

            IsDownloading = IsTransforming = false;

            OpenOrEncryptDownloadedFile();

            this.FileProgSize = 0;
        }

        /// <summary>
        /// IsCanceled is also checked in DownloadProcess, so a cancel that arrives before the
        /// client exists still stops the download there.
        /// </summary>
        public void CancelDownload()
        {
            IsCanceled = true;
            IsTransforming = false;
            IsDownloading = false;
            this.FileProgSize = 0;
            if (null != WebClientObj)
                WebClientObj.CancelAsync();
        }
        /// <summary>
        /// TotalBytesToReceive is -1 when the server sends no length, and that value then flows
        /// into FileTotalSize and its formatted FileSize.
        /// </summary>
        void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.FileTotalSize = e.TotalBytesToReceive;
            this.FileProgSize = e.BytesReceived;
        }
        /// <summary>
        /// Runs on the background thread started by DownloadFile. A public share resolves its
        /// address from CopyRef and FileName, and a private share from AccessCode and CopyRef. An
        /// empty address or a pending cancel resets all flags, including IsCanceled, instead of
        /// starting the download.
        /// </summary>
        private void DownloadProcess()
        {
            string downloadAddr = string.Empty;
            if (!this.IsPrivateShare)
            {
                downloadAddr = LocketDataCenter.Instance.VDiskServer.GetFileShareAddress(this.CopyRef, this.FileName);
            }
            else
            {
                downloadAddr = LocketDataCenter.Instance.VDiskServer.GetPShareDownloadLink(this.AccessCode, this.CopyRef);
            }

            if (!string.IsNullOrEmpty(downloadAddr) && (!IsCanceled))
            {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_DOWNLOAD,
                    LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_DOWNLOAD_SHARE_FILE", Path.GetFileName(_FilePathTemp)));
                WebClientObj = new WebClient();
                Uri url = new Uri(downloadAddr);
                WebClientObj.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChanged);
                WebClientObj.DownloadFileCompleted += new AsyncCompletedEventHandler(CompletedDownloadFile);
                WebClientObj.DownloadFileAsync(url, _FilePathTemp);
            }
            else { IsDownloading = IsTransforming = IsCanceled = false; }
        }
    }
}
