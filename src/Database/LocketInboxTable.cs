/*
 * Keeps a per-account cache of received shares in the Inbox table of the local SQLite database at
 * LocketCacheManager.GetLktTempDatabasePath. The constructor creates the table and then adds two
 * more columns. AddItem stores a share after running it through
 * LocketShareEvent.EncryptShareEvent, and LoadReceivedItems reads rows back and runs each one
 * through DecryptShareEvent. Every public method opens its own connection and holds this
 * instance's writer lock for the whole round trip, so calls on one instance run one at a time.
 * OWNERID keeps rows per signed-in user, and PAIRID picks out one share for duplicate checks and
 * read-status updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LOCKet.Model;
using System.Data.SQLite;
using System.Data;
using System.Threading;


namespace LOCKet.Database
{
    //struct:
    //UID    UNAME        FILENAME           FILESIZE  SHARETYPE      COMMENT     SHAREID           SHAREDATE       FILEID  COPYREF
    //utext  unvarchar    ntext               int       int             ntext      utext             datetime        utext   utext
    public class LocketInboxTable
    {
        /// <summary>
        /// Table and column names are spliced into SQL with string.Format, so they must stay plain
        /// identifiers; only values go through parameters.
        /// </summary>
        private readonly string InboxTableName = "Inbox";
        /// <summary>
        /// UID holds the contact the share came from, and it is the column LoadReceivedItems and
        /// GetTimeCursor filter on.
        /// </summary>
        private readonly string colUserId = "UID";
        private readonly string colUserName = "UNAME";
        private readonly string colFileId = "FILEID";
        private readonly string colShareDate = "SHAREDATE";
        private readonly string colFileName = "FILENAME";
        private readonly string colFileSize = "FILESIZE";
        /// <summary>
        /// The field name and the column name differ: the column is SHARETYPE, and it stores the
        /// AuthoType value as an integer.
        /// </summary>
        private readonly string colAuthoType = "SHARETYPE";
        private readonly string colShareComment = "COMMENT";
        private readonly string colShareId = "SHAREID";
        private readonly string colCopyRef = "COPYREF";
        /// <summary>
        /// PAIRID is the key that AddItem checks for duplicates and UpdateReadStatus matches on,
        /// compared in the form EncryptShareEvent produces.
        /// </summary>
        private readonly string colPairID = "PAIRID";
        private readonly string colFileHash = "FILEHASH";
        /// <summary>
        /// Despite the name, 1 here means new (unread) and 0 means read; AddItem and
        /// UpdateReadStatus both write it that way.
        /// </summary>
        private readonly string colHasRead = "HASREAD";
        /// <summary>
        /// OWNERID is the signed-in account's UserID, which keeps the rows of several accounts
        /// apart in one table.
        /// </summary>
        private readonly string colOwnerId = "OWNERID";
        /// <summary>
        /// PRIVATE and ACCESSCODE are not in the CreateTable definition; the constructor adds them
        /// with ALTER TABLE.
        /// </summary>
        private readonly string colPrivateShare = "PRIVATE";
        private readonly string colAccessCode = "ACCESSCODE";
        
        

        /// <summary>
        /// There is one lock per instance, so it orders calls on this object only, not on other
        /// instances using the same file; every method, reads included, takes the writer side.
        /// </summary>
        private ReaderWriterLock locker = new ReaderWriterLock();

        /// <summary>
        /// Builds the Inbox table each time an instance is created. The connection is opened before
        /// SQLiteHelper uses the command.
        /// </summary>
        public LocketInboxTable()
        {
            using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = con;
                    con.Open();

                    SQLiteHelper sh = new SQLiteHelper(cmd);
                    SQLiteTable newTable = new SQLiteTable(InboxTableName);
                    newTable.Columns.Add(new SQLiteColumn(colUserId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colShareDate, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileName, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileSize, ColType.Integer));
                    newTable.Columns.Add(new SQLiteColumn(colAuthoType, ColType.Integer));
                    newTable.Columns.Add(new SQLiteColumn(colShareComment, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colShareId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colUserName, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colCopyRef, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colPairID, ColType.Text, true, false, true, string.Empty));
                    newTable.Columns.Add(new SQLiteColumn(colFileHash, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colHasRead, ColType.Integer));
                    newTable.Columns.Add(new SQLiteColumn(colOwnerId, ColType.Text));

                    // This must run before the ALTER statements, which need the table to exist.
                    sh.CreateTable(newTable);

                    // DEFAULT 1 gives older rows PRIVATE = 1, which LoadReceivedItems reads as
                    // IsPrivateShare true. When the column already exists, SQLite rejects the
                    // ALTER, and the empty catch lets construction continue; any other failure is
                    // ignored the same way.
                    try
                    {
                        sh.Execute("ALTER TABLE Inbox ADD COLUMN PRIVATE integer DEFAULT 1");
                    }
                    catch { }

                    // Same pattern for ACCESSCODE, which has no default, so older rows hold NULL
                    // and read back as an empty string.
                    try
                    {
                        sh.Execute("ALTER TABLE Inbox ADD COLUMN ACCESSCODE text");
                    }
                    catch { }

                    con.Close();
                }
            }
        }

        /// <summary>
        /// Stores a received share unless a row with the same owner and PAIRID is already there; a
        /// duplicate is dropped without any signal to the caller.
        /// </summary>
        public void AddItem(LocketShareEvent rawShare)
        {
            Dictionary<string, object> dictItem = new Dictionary<string, object>();

            // Every stored value comes from the encrypted copy, so later lookups must compare
            // against encrypted values too.
            LocketShareEvent share = LocketShareEvent.EncryptShareEvent(rawShare);

            dictItem.Add(colUserId, share.ContactID);
            dictItem.Add(colUserName, share.ContactName);
            dictItem.Add(colFileId, share.FileID);
            dictItem.Add(colShareDate, share.ShareDate);
            dictItem.Add(colFileName, share.FileName);
            dictItem.Add(colFileSize, share.FileTotalSize);
            dictItem.Add(colAuthoType, share.AuthoType);
            dictItem.Add(colShareComment, share.Comment);
            dictItem.Add(colShareId, share.ShareID);
            dictItem.Add(colCopyRef, share.CopyRef);
            dictItem.Add(colPairID, share.PairID);
            dictItem.Add(colFileHash, share.FileHash);
            dictItem.Add(colOwnerId, LocketDataCenter.Instance.AccountInfo.UserID);
            // IsNew true becomes 1 and false becomes 0, the encoding that UpdateReadStatus and
            // LoadReceivedItems rely on.
            dictItem.Add(colHasRead, Convert.ToInt32(share.IsNew));
            dictItem.Add(colPrivateShare, Convert.ToInt32(share.IsPrivateShare));
            dictItem.Add(colAccessCode, share.AccessCode);

            // 1440000 ms is 24 minutes. ReaderWriterLock throws ApplicationException if the lock
            // isn't granted in time, and the try is entered only after the lock is held, so the
            // finally never releases a lock it doesn't hold.
            locker.AcquireWriterLock(1440000);//24 mins

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;
                        con.Open();
                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        Dictionary<string, object> dictParams = new Dictionary<string, object>();
                        dictParams["@ownerId"] = LocketDataCenter.Instance.AccountInfo.UserID;
                        dictParams["@pairId"] = share.PairID;
                        // The check and the insert run under one lock hold, so two AddItem calls
                        // on this instance can't both pass for the same PAIRID. Only the row count
                        // is used; the ORDER BY and LIMIT don't affect the decision.
                        DataTable dtCheckExist = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@ownerId and {2}=@pairId order by {3} desc limit 0,1",
                            InboxTableName, colOwnerId, colPairID, colShareDate), dictParams);
                        if (0 == dtCheckExist.Rows.Count)
                        {
                            sh.Insert(InboxTableName, dictItem);
                        }

                        con.Close();
                    }
                }
            }
            finally
            {
                locker.ReleaseWriterLock();
            }

        }

       




        /// <summary>
        /// Returns the current account's shares from one contact, oldest first by SHAREDATE
        /// compared as text, or an empty list when nothing matches.
        /// </summary>
        public List<LocketShareEvent> LoadReceivedItems(string contactid)
        {
            List<LocketShareEvent> shareList = new List<LocketShareEvent>();

            locker.AcquireWriterLock(1440000);//24 mins

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;
                        con.Open();
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        Dictionary<string, object> dictParams = new Dictionary<string, object>();
                        dictParams["@contactId"] = contactid;
                        dictParams["@ownerId"] = LocketDataCenter.Instance.AccountInfo.UserID;
                        DataTable dt = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@contactId and {2}=@ownerId order by {3} asc", 
                            InboxTableName, colUserId, colOwnerId, colShareDate), dictParams);

                        foreach (DataRow dr in dt.Rows)
                        {
                            // Fields are copied from the stored, encrypted row and decrypted as a
                            // whole below. OwnerID is taken from UID, the contact, not from
                            // OWNERID. FileTotalSize unboxes to long because System.Data.SQLite
                            // returns INTEGER values as Int64. HASREAD 1 gives IsNew true.
                            LocketShareEvent rawshare = new LocketShareEvent()
                            {
                                ContactID = dr[colUserId].ToString(),
                                ContactName = LocketDataCenter.Instance.AccountInfo.UserName,//contact name is random generated, no name, load from account info
                                OwnerID = dr[colUserId].ToString(),
                                FileID = dr[colFileId].ToString(),
                                ShareDate = dr[colShareDate].ToString(),
                                FileName = dr[colFileName].ToString(),
                                FileTotalSize = (long)dr[colFileSize],
                                AuthoType = (AuthoTypeEnum)Convert.ToInt32(dr[colAuthoType].ToString()),
                                Comment = dr[colShareComment].ToString(),
                                ShareID = dr[colShareId].ToString(),
                                CopyRef = dr[colCopyRef].ToString(),
                                PairID = dr[colPairID].ToString(),
                                FileHash = dr[colFileHash].ToString(),
                                IsNew = Convert.ToBoolean(dr[colHasRead]),
                                IsPrivateShare = Convert.ToBoolean(dr[colPrivateShare]),
                                AccessCode = dr[colAccessCode].ToString(),

                            };

                            shareList.Add(LocketShareEvent.DecryptShareEvent(rawshare));
                        }

                        con.Close();
                    }
                }
            }
            finally
            {
                locker.ReleaseWriterLock();
            }

            return shareList;
        }


        /// <summary>
        /// Marks a share read or unread. Example: hasRead true stores !true, that is 0, so the next
        /// LoadReceivedItems gives IsNew false.
        /// </summary>
        public void UpdateReadStatus(LocketShareEvent rawShare, bool hasRead)
        {
            Dictionary<string, object> dictItem = new Dictionary<string, object>();
            dictItem.Add(colHasRead, Convert.ToInt32(!hasRead)); // read:0 unread:1

            locker.AcquireWriterLock(1440000);//24 mins

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;
                        con.Open();
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        Dictionary<string, object> dictCondition = new Dictionary<string, object>();
                        // The share is encrypted only to get its PAIRID in stored form. The
                        // condition has no OWNERID, so it changes rows of every account with that
                        // PAIRID.
                        dictCondition[colPairID] = LocketShareEvent.EncryptShareEvent(rawShare).PairID;

                        sh.Update(InboxTableName, dictItem, dictCondition);

                        con.Close();
                    }
                }
            }
            finally
            {
                locker.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gives the SHAREDATE of the newest row for the current account and this contact, as
        /// stored and not decrypted, or an empty string when there is none.
        /// </summary>
        public string GetTimeCursor(string contactid) //contactid is userid for me.
        {
            string cursor = string.Empty;

            locker.AcquireWriterLock(1440000);//24 mins

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.Connection = con;
                        con.Open();
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        Dictionary<string, object> dictParams = new Dictionary<string, object>();
                        dictParams["@ownerId"] = LocketDataCenter.Instance.AccountInfo.UserID;
                        dictParams["@contactId"] = contactid;
                        DataTable dt = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@ownerId and {2}=@contactId order by {3} desc limit 0,1",
                            InboxTableName, colOwnerId, colUserId, colShareDate), dictParams);
                        if (dt.Rows.Count > 0)
                            cursor = dt.Rows[0][colShareDate].ToString();

                        con.Close();
                    }
                }
            }
            finally
            {
                locker.ReleaseWriterLock();
            }
            return cursor;
        }

        private static DataTable SelectWithParameters(SQLiteCommand cmd, string sql, Dictionary<string, object> parameters)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            foreach (KeyValuePair<string, object> p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value);

            DataTable dt = new DataTable();
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
            {
                da.Fill(dt);
            }

            cmd.Parameters.Clear();
            return dt;
        }

    }
}
