/*
 * Keeps a per-account cache of sent shares in the Outbox table, in the same local SQLite database
 * the inbox uses. AddItem stores an event after LocketShareEvent.EncryptShareEvent and skips any
 * owner and PAIRID pair already present. RemoveItem, UpdateLocalFilePath and UpdateFilePermission
 * change rows in place, and LoadSentItemsFromCache reads the account's rows back through
 * DecryptShareEvent. GetTimeCursor gives the newest SHAREDATE. Each public method opens and closes
 * its own connection while holding this instance's writer lock, so calls on one instance never
 * overlap.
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
    /// <summary>
    /// Unlike the inbox table, rows here carry LOCALPATH and have no read flag, privacy flag or
    /// access code.
    /// </summary>
    public class LocketOutboxTable
    {
        /// <summary>
        /// Names are spliced into SQL through string.Format, while values go in as parameters.
        /// </summary>
        private readonly string OutboxTableName = "Outbox";

        /// <summary>
        /// UID here holds the recipient contact, while OWNERID holds the sending account.
        /// </summary>
        private readonly string colContactId = "UID";
        private readonly string colContactName = "UNAME";
        private readonly string colFileId = "FILEID";
        private readonly string colShareDate = "SHAREDATE";
        private readonly string colFileName = "FILENAME";
        private readonly string colFileSize = "FILESIZE";
        /// <summary>
        /// SHARETYPE stores the AuthoType value as an integer, and UpdateFilePermission overwrites
        /// it.
        /// </summary>
        private readonly string colAuthoType = "SHARETYPE";
        private readonly string colShareComment = "COMMENT";
        private readonly string colShareId = "SHAREID";
        private readonly string colCopyRef = "COPYREF";
        /// <summary>
        /// PAIRID is the key for duplicate checks, deletion and local-path updates, compared in the
        /// form EncryptShareEvent produces.
        /// </summary>
        private readonly string colPairID = "PAIRID";
        private readonly string colFileHash = "FILEHASH";
        /// <summary>
        /// LOCALPATH is the one column this table has that the inbox table lacks.
        /// </summary>
        private readonly string colLocalPath = "LOCALPATH";
        private readonly string colOwnerId = "OWNERID";


        /// <summary>
        /// Orders calls on this instance only. Reads also take the writer side, so no two methods
        /// of one instance run at once.
        /// </summary>
        private ReaderWriterLock locker = new ReaderWriterLock();

        /// <summary>
        /// Creates the Outbox table each time an instance is built. Unlike the inbox, there is no
        /// ALTER step for later columns.
        /// </summary>
        public LocketOutboxTable()
        {
            //Build Outbox Cache Table
            using (SQLiteConnection con = new SQLiteConnection(@"data source=" + LocketCacheManager.GetLktTempDatabasePath()))
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = con;
                    con.Open();

                    SQLiteHelper sh = new SQLiteHelper(cmd);
                    SQLiteTable newTable = new SQLiteTable(OutboxTableName);
                    newTable.Columns.Add(new SQLiteColumn(colContactId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colShareDate, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileName, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colFileSize, ColType.Integer));
                    newTable.Columns.Add(new SQLiteColumn(colAuthoType, ColType.Integer));
                    newTable.Columns.Add(new SQLiteColumn(colShareComment, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colShareId, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colContactName, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colCopyRef, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colPairID, ColType.Text, true, false, true, string.Empty));
                    newTable.Columns.Add(new SQLiteColumn(colFileHash, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colLocalPath, ColType.Text));
                    newTable.Columns.Add(new SQLiteColumn(colOwnerId, ColType.Text));

                    sh.CreateTable(newTable);

                    con.Close();
                }
            }


        }

        public void AddItem(LocketShareEvent rawShare)
        {
            Dictionary<string, object> dictItem = new Dictionary<string, object>();

            // Every stored value, LOCALPATH included, is taken from the encrypted copy of the
            // event.
            LocketShareEvent share = LocketShareEvent.EncryptShareEvent(rawShare);

            dictItem.Add(colContactId, share.ContactID);
            dictItem.Add(colContactName, share.ContactName);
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
            dictItem.Add(colLocalPath, share.LocalFilePath);
            // The row belongs to the signed-in account, not to any owner field on the event.
            dictItem.Add(colOwnerId, LocketDataCenter.Instance.AccountInfo.UserID);

            // This waits up to 24 minutes. If the lock isn't granted, ApplicationException is
            // thrown before the try, so the finally doesn't release a lock it doesn't hold.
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
                        // The check and the insert share one lock hold. Example: adding the same
                        // event twice on one instance stores one row, and the second call finds
                        // that row and returns without writing or raising an error. Only the row
                        // count matters.
                        DataTable dtCheckExist = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@ownerId and {2}=@pairId order by {3} desc limit 0,1",
                            OutboxTableName, colOwnerId, colPairID, colShareDate), dictParams);
                        if (0 == dtCheckExist.Rows.Count)
                        {
                            sh.Insert(OutboxTableName, dictItem);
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
        /// Deletes every row with the event's encrypted PAIRID, whatever its OWNERID. A PAIRID that
        /// isn't present changes nothing and raises no error.
        /// </summary>
        public void RemoveItem(LocketShareEvent rawShare)
        {
            LocketShareEvent share = LocketShareEvent.EncryptShareEvent(rawShare);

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
                        // The command is used directly here instead of SQLiteHelper, with
                        // parameters cleared before and after, as SelectWithParameters does.
                        cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1}=@pairId;", OutboxTableName, colPairID);
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@pairId", share.PairID);
                        cmd.ExecuteNonQuery();
                        cmd.Parameters.Clear();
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
        /// Sets SHARETYPE to permission on every row with the given SHAREID. shareid is used as
        /// passed, not run through EncryptShareEvent, so it must already match the stored form; no
        /// match means no change.
        /// </summary>
        public void UpdateFilePermission(string shareid, int permission)
        {
            Dictionary<string, object> dictItem = new Dictionary<string, object>();
            dictItem.Add(colAuthoType, permission);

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
                        dictCondition[colShareId] = shareid;

                        sh.Update(OutboxTableName, dictItem, dictCondition);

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
        /// Writes localPath as passed to the rows matching the event's encrypted PAIRID, whereas
        /// AddItem takes LOCALPATH from the EncryptShareEvent result.
        /// </summary>
        public void UpdateLocalFilePath(LocketShareEvent share, string localPath)
        {
            Dictionary<string, object> dictItem = new Dictionary<string, object>();
            dictItem.Add(colLocalPath, localPath);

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
                        dictCondition[colPairID] = LocketShareEvent.EncryptShareEvent(share).PairID;

                        sh.Update(OutboxTableName, dictItem, dictCondition);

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
        /// Returns all sent shares of the current account, oldest first by SHAREDATE text order, or
        /// an empty list.
        /// </summary>
        public List<LocketShareEvent> LoadSentItemsFromCache()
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
                        dictParams["@ownerId"] = LocketDataCenter.Instance.AccountInfo.UserID;
                        DataTable dt = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@ownerId order by {2} asc",
                            OutboxTableName, colOwnerId, colShareDate), dictParams);

                        foreach (DataRow dr in dt.Rows)
                        {
                            // Built from the stored, encrypted row. OwnerID is set to the current
                            // account, and IsNew and IsMine are fixed at false and true for every
                            // outbox row. FileTotalSize unboxes to long because System.Data.SQLite
                            // returns INTEGER as Int64, so a NULL there throws
                            // InvalidCastException. AuthoType is parsed from text before the enum
                            // cast.
                            LocketShareEvent rawshare = new LocketShareEvent()
                            {
                                ContactID = dr[colContactId].ToString(),
                                ContactName = dr[colContactName].ToString(),
                                OwnerID = LocketDataCenter.Instance.AccountInfo.UserID,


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
                                LocalFilePath = dr[colLocalPath].ToString(),
                                IsNew = false,
                                IsMine = true
                            };

                            // Each row is decrypted as a whole after the raw event is built, and
                            // the list keeps query order.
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
        /// Returns the newest SHAREDATE across all contacts for the current account, as stored, or
        /// an empty string. Unlike the inbox version, it takes no contact filter.
        /// </summary>
        public string GetTimeCursor()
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
                        DataTable dt = SelectWithParameters(cmd, string.Format("select * from {0} where {1}=@ownerId order by {2} desc limit 0,1",
                            OutboxTableName, colOwnerId, colShareDate), dictParams);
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

        /// <summary>
        /// Binds the parameters on the caller's open command, fills a DataTable with every row,
        /// then clears the parameters so the command can be reused on the same connection.
        /// </summary>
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
