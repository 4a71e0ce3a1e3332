/*
 * Runs encrypt, decrypt and open jobs for lkt files on a background worker thread, while a second
 * background thread turns the shared progress counters into speed, remaining time and percentage
 * on the progress view model about every 100 ms. A public entry (Decrypt, Encrypt or OpenLktFile)
 * checks that the task file exists, caches its display details and starts the worker. The worker
 * starts the update thread, calls the native core with the progress field passed by ref, then sets
 * doneProcess, joins the update thread and reports through EmitEventMsg. The update loop ends
 * either on doneProcess or when progress.IsCanceled becomes 1, which CancelProcess and
 * EmitEventMsg set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using LOCKet.Files;
using LOCKet.ViewModel;
using Newtonsoft.Json.Linq;

namespace LOCKet.Task
{
  public class LocketProgressTask : LocketMsgEmitter
  {
    /// <summary>
    /// Passed by ref to the native encode, decode and open calls, which write byte counts into it,
    /// while the update thread reads the same field; CancelProcess writes its IsCanceled flag.
    /// </summary>
    private ProgressInfo progress;

    /// <summary>
    /// Set by the worker after the core call so the update loop exits and shows the final full bar.
    /// </summary>
    private bool doneProcess;

    /// <summary>
    /// Display strings cached by SetFileInfo and copied into the view model on every update tick.
    /// </summary>
    private string tagFileName;

    private string tagFileSize;

    private string tagCreationTime;

    private string tagModifyTime;

    /// <summary>
    /// Task description taken from the view model; its TaskType is rewritten on errors before the
    /// result is reported.
    /// </summary>
    private TaskInfoStruc mtInfo;

    /// <summary>
    /// The current update thread; EmitEventMsg checks whether it is still alive to decide if it
    /// must be stopped.
    /// </summary>
    private Thread runningThread;

    private ProgressViewModel viewModel;

    public LocketProgressTask(ProgressViewModel model)
    {
      this.doneProcess = false;
      this.viewModel = model;
      this.mtInfo = this.viewModel.LocketTask;
      // Cleared so that OpenLktFileThread looks the file record up by id, unless
      // OpenEncryptedImage sets it first.
      this.mtInfo.FileInfo = null;
      model.CancelEvent += new Action(this.CancelProcess);
    }

    /// <summary>
    /// Called about every 100 ms; speed is the growth since the last shown value divided by 0.1 s.
    /// While the job runs, only 75% of the real bytes are shown. For example, with total 10000,
    /// real bytes 4000 and last shown 1000: nowSize is 3000, speed (3000-1000)/0.1 = 20000 B/s,
    /// remaining (10000-3000)/20000 = 0.35 s, and the bar shows 30%.
    /// </summary>
    private void UpdateViewerModel(double totalSize, double nowSize, bool isDone)
    {
      if (!isDone)
        nowSize *= 0.75;
      double x = (nowSize - this.viewModel.Progress) / 0.1;
      double remainSeconds = 0.0;
      // With no growth since the last tick, the remaining time stays 0 to avoid dividing by zero
      // or a negative rate.
      if (x > 0.0)
        remainSeconds = (totalSize - nowSize) / x;
      string speed = LocketFormater.FormatBytes((long) x);
      this.viewModel.ProgressRemainTime = LocketFormater.FormatSeconds(remainSeconds);
      this.viewModel.ProgressSpeed = speed + "/s";
      this.viewModel.Progress = nowSize;
      this.viewModel.ProgressMax = totalSize;
      this.viewModel.FileName = this.tagFileName;
      this.viewModel.FileSize = this.tagFileSize;
      this.viewModel.FileCreationDate = this.tagCreationTime;
      this.viewModel.FileModifyDate = this.tagModifyTime;
      // Counts ticks of about 100 ms each; EncryptThread sends this count to the server.
      ++this.viewModel.TimeCost;
      StringBuilder stringBuilder = new StringBuilder("");
      if (totalSize > 0.0)
        stringBuilder.AppendFormat("{0}%", Math.Round(100.0 * (nowSize / totalSize), 0).ToString());
      else
        stringBuilder.Append("0.0%");
      this.viewModel.ProgressPercentage = stringBuilder.ToString();
      // This sleep sets the tick length that the 0.1 divisor above assumes.
      Thread.Sleep(100);
    }

    private Thread StartUpdateThread()
    {
      // Clears the view model's cancel flag for the new job, and stops a previous update thread
      // that is still alive before replacing it.
      this.viewModel.IsCancelled = false;
      Thread thread = new Thread(new ThreadStart(this.UpdateProgressBarThread));
      thread.IsBackground = true;
      if (this.runningThread != null && this.runningThread.IsAlive)
        this.runningThread.Abort();
      this.runningThread = thread;
      thread.Start();
      return thread;
    }

    private void UpdateProgressBarThread()
    {
      // The loop has no sleep of its own and relies on the one inside UpdateViewerModel.
      while (!this.doneProcess && 1 != this.progress.IsCanceled)
      {
        this.UpdateViewerModel(this.progress.TotalBytes, this.progress.InproBytes, false);
      }
      // The final call passes total as the current size with isDone true, so the bar ends at 100%
      // even after a cancel.
      this.UpdateViewerModel(this.progress.TotalBytes, this.progress.TotalBytes, true);
    }

    private void SetFileInfo()
    {
      FileInfo fileInfo = new FileInfo(this.mtInfo.TaskFile);
      this.tagFileName = fileInfo.Name;
      this.tagFileSize = LocketFormater.FormatBytes(fileInfo.Length);
      this.tagCreationTime = fileInfo.CreationTime.ToString();
      this.tagModifyTime = fileInfo.LastWriteTime.ToString();
      // When the creation time is later than the last write time, the creation time is also shown
      // as the modify time.
      if (fileInfo.CreationTime > fileInfo.LastWriteTime)
        this.tagModifyTime = this.tagCreationTime;
    }

    /// <summary>
    /// Reports one file's result: it stops a still running update thread (as on early error
    /// returns, where doneProcess was never set), and sends {file: error code} to the pipe when a
    /// pipe name is set. It maps cancel and network errors to task types and leaves other codes
    /// with the TaskType the caller chose, then completes the view model.
    /// </summary>
    private void EmitEventMsg(string tagFile, LKT_ERROR rst)
    {
      this.mtInfo.TaskFile = tagFile;
      if (this.runningThread != null && this.runningThread.IsAlive)
      {
        this.CancelProcess();
      }
      Dictionary<string, int> dictionary = new Dictionary<string, int>();
      dictionary.Add(tagFile, (int) rst);
      if (!string.IsNullOrEmpty(this.mtInfo.PipeName))
      {
        LocketApp.ReturnToPipe(this.mtInfo.PipeName, dictionary);
      }
      if (rst == LKT_ERROR.E_CANCEL)
        this.mtInfo.TaskType = LocketMsgType.LKT_CANCEL;
      else if (rst == LKT_ERROR.E_NETWORK_NOT_AVAILABLE)
        this.mtInfo.TaskType = LocketMsgType.LKT_NETWORK_NOT_AVAILABLE;
      this.viewModel.Complete(this.mtInfo);
    }

    /// <summary>
    /// Subscribed to the view model's CancelEvent; it only raises the flag in the shared progress
    /// field.
    /// </summary>
    private void CancelProcess()
    {
      this.progress.IsCanceled = 1;
    }

    /// <summary>
    /// Synchronous decode with a local progress value and no view model updates; the plain file is
    /// written only when the core returns E_OK, and nothing is returned to the caller.
    /// </summary>
    public static void DecryptFile(LocketFile lktInfo, string lktPath, string plainPath, string rawpv)
    {
      LKT_ERROR error = LKT_ERROR.E_OK;
      string lktTempFilePath = LocketFile.GetLocketTempFilePath(Path.GetFileName(plainPath));
      LocketCryptor.GetFileSHA1(lktPath);
      byte[] bytes1 = Encoding.Default.GetBytes(lktPath);
      byte[] bytes2 = Encoding.Default.GetBytes(lktTempFilePath);
      byte[] bytes3 = Encoding.Default.GetBytes(lktInfo.EncryptKey);
      byte[] bytes4 = Encoding.Default.GetBytes(rawpv);
      ProgressInfo progress = default(ProgressInfo);
      // Each buffer goes to the core as a ref to its first byte plus its length, so an empty
      // string in any argument throws IndexOutOfRangeException before the call.
      error = LocketCoreApi.DecodeFile(ref bytes4[0], bytes4.Length, ref bytes1[0], bytes1.Length, ref bytes2[0], bytes2.Length, ref bytes3[0], bytes3.Length, ref progress);
      if (LKT_ERROR.E_OK == error)
        LocketFile.SafeCopyFile(lktTempFilePath, plainPath, false);
    }

    /// <summary>
    /// Always returns true; when the file is missing it only writes a trace line, and no result is
    /// emitted.
    /// </summary>
    public bool Decrypt()
    {
      this.doneProcess = false;
      if (File.Exists(this.mtInfo.TaskFile))
      {
        this.SetFileInfo();
        new Thread(new ThreadStart(this.DecryptThread))
        {
          IsBackground = true
        }.Start();
      }
      else
        Trace.Write("LOCKET - FILE NOT EXIST: " + this.mtInfo.TaskFile);
      return true;
    }

    /// <summary>
    /// Only the owner may decrypt: the header must give an id, the server record must be IsMine,
    /// and the file's SHA1 must match the stored hash (case-insensitive).
    /// </summary>
    private void DecryptThread()
    {
      Thread thread = this.StartUpdateThread();
      LKT_ERROR error = LKT_ERROR.E_OK;
      string taskFile = this.mtInfo.TaskFile;
      string lktFileId;
      if (!LocketFile.ValidateLocketFile(taskFile, out lktFileId))
      {
        this.mtInfo.TaskType = LocketMsgType.LKT_INVALID_LKT;
        this.EmitEventMsg(taskFile, LKT_ERROR.E_INVALID_LKT);
      }
      else
      {
        LocketFile fileKeyWithExtById = LocketDataCenter.Instance.Server.GetFileKeyWithExtByID(lktFileId, false);
        if (!fileKeyWithExtById.IsMine)
        {
          this.mtInfo.TaskType = LocketMsgType.LKT_UNAUTHORIZED_DECRYPT;
          this.EmitEventMsg(taskFile, LKT_ERROR.E_UNAUTHORIZED_DECRYPT);
        }
        else
        {
          string fileSha1 = LocketCryptor.GetFileSHA1(this.mtInfo.TaskFile);
          if (!fileSha1.Equals(fileKeyWithExtById.FileHash, StringComparison.CurrentCultureIgnoreCase))
          {
            this.mtInfo.TaskType = LocketMsgType.LKT_INVALID_LKT;
            this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
          }
          else
          {
            // Polls without a time limit until a private key has been supplied to the task.
            while (string.IsNullOrEmpty(this.mtInfo.UserPrivateKey))
              Thread.Sleep(100);
            string plainFilePath = LocketFile.GetPlainFilePath(taskFile, fileKeyWithExtById.OrgExt);
            string lktTempFilePath = LocketFile.GetLocketTempFilePath(Path.GetFileName(plainFilePath));
            byte[] bytes1 = Encoding.Default.GetBytes(taskFile);
            byte[] bytes2 = Encoding.Default.GetBytes(lktTempFilePath);
            byte[] bytes3 = Encoding.Default.GetBytes(fileKeyWithExtById.EncryptKey);
            byte[] bytes4 = Encoding.Default.GetBytes(this.mtInfo.UserPrivateKey);
            error = LocketCoreApi.DecodeFile(ref bytes4[0], bytes4.Length, ref bytes1[0], bytes1.Length, ref bytes2[0], bytes2.Length, ref bytes3[0], bytes3.Length, ref this.progress);
            if (LKT_ERROR.E_OK == error)
            {
              // The encrypted original is deleted only after the decrypted temp copy reaches its
              // final path.
              if (FileActionStatusEnum.F_OK == LocketFile.SafeCopyFile(lktTempFilePath, plainFilePath, false))
                LocketFile.RemoveFile(taskFile);
            }
            else
              LocketFile.RemoveFile(lktTempFilePath);
            this.doneProcess = true;
            // Waits for the final 100% update before reporting, so the view model is complete
            // before Complete runs.
            thread.Join();
            this.EmitEventMsg(taskFile, error);
          }
        }
      }
    }

    /// <summary>
    /// Returns without any result or event when the task file does not exist.
    /// </summary>
    public void Encrypt()
    {
      this.doneProcess = false;
      if (!File.Exists(this.mtInfo.TaskFile))
        return;
      this.SetFileInfo();
      new Thread(new ThreadStart(this.EncryptThread))
      {
        IsBackground = true
      }.Start();
    }

    /// <summary>
    /// Synchronous encrypt into the lkt temp directory; it returns the file record with its id and
    /// key, or null when encoding or the key upload to the server fails.
    /// </summary>
    public static LocketFile EncryptFile(string filePath, string encryptedName)
    {
      LocketFile locketFile = new LocketFile();
      LKT_ERROR error = LKT_ERROR.E_OK;
      string encryptedPath = Path.Combine(LocketCacheManager.GetLktTempDirectory(), encryptedName);
      locketFile.DeFilePath = filePath;
      locketFile.EnFilePath = encryptedPath;
      // A single space, rather than an empty string, keeps bytes3 non-empty so bytes3[0] can be
      // passed to the core.
      string pThumb = " ";
      try
      {
        Image image1 = Image.FromFile(filePath);
        double aspectRatio = (double) image1.Width / (double) image1.Height;
        // Thumbnail is 50 px wide, with height scaled by aspect ratio: a 400x300 image gives
        // 50/1.333 = 37 px. Non-image files throw at FromFile and fall back to the space.
        Image image2 = image1.GetThumbnailImage(50, (int) (50.0 / aspectRatio), null, IntPtr.Zero);
        image1.Dispose();
        pThumb = Path.Combine(LocketCacheManager.GetLktThumbDirectory(), Path.GetFileName(filePath));
        image2.Save(pThumb);
        image2.Dispose();
      }
      catch
      {
        pThumb = " ";
      }
      byte[] bytes1 = Encoding.Default.GetBytes(encryptedPath);
      byte[] bytes2 = Encoding.Default.GetBytes(filePath);
      byte[] bytes3 = Encoding.Default.GetBytes(pThumb);
      // Output buffers that the core fills with id, key and hash, sized from the constants.
      StringBuilder id = new StringBuilder((int) LocketConstant.LKT_HEADER_UUID_LENGTH);
      StringBuilder key = new StringBuilder((int) LocketConstant.LKT_ENCRYPT_KEY_LENGTH);
      StringBuilder hash = new StringBuilder((int) LocketConstant.LKT_FILE_HASH_LENGTH);
      byte[] bytes4 = Encoding.Default.GetBytes(LocketDataCenter.Instance.AccountInfo.UserPublicKey);
      ProgressInfo progress = default(ProgressInfo);
      error = LocketCoreApi.EncodeFile(ref bytes4[0], bytes4.Length, ref bytes1[0], bytes1.Length, ref bytes2[0], bytes2.Length, ref bytes3[0], bytes3.Length, id, key, hash, ref progress);
      bool flag = LKT_ERROR.E_OK == error;
      if (flag)
      {
        FileInfo fileInfo = new FileInfo(filePath);
        long length = fileInfo.Length;
        // A zero-byte source is reported to the server as length 1.
        if (0L == length)
          length = 1L;
        flag = LocketDataCenter.Instance.Server.BackEncryptKey(Path.GetFileName(filePath), id.ToString(), key.ToString(), hash.ToString(), length, 1000.0);
        if (!flag)
          error = LKT_ERROR.E_NETWORK_NOT_AVAILABLE;
        locketFile.FileId = id.ToString();
        locketFile.EncryptKey = key.ToString();
      }
      if (!flag)
        locketFile = null;
      LocketFile.RemoveFile(pThumb);
      return locketFile;
    }

    /// <summary>
    /// Refuses links, reports re-encryption when a plain encrypt meets a file that already has an
    /// lkt id, and otherwise encodes into a temp file named after the cipher file. It uploads the
    /// key, copies the result to CipherFile and, for a plain encrypt only, deletes the source.
    /// </summary>
    private void EncryptThread()
    {
      Thread thread = this.StartUpdateThread();
      LKT_ERROR msg = LKT_ERROR.E_OK;
      string taskFile = this.mtInfo.TaskFile;
      string cipherFile = this.mtInfo.CipherFile;
      string lktTempFilePath = LocketFile.GetLocketTempFilePath(Path.GetFileName(cipherFile));
      if (LocketFile.IsLink(taskFile))
      {
        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_PROMOT_LINK_FORBIDEEN"));
        // E_CANCEL makes EmitEventMsg set the task type to LKT_CANCEL and stop the running update
        // thread.
        this.EmitEventMsg(taskFile, LKT_ERROR.E_CANCEL);
        return;
      }
      if (LocketMsgType.LKT_ENCRYPT == this.mtInfo.TaskType && !string.IsNullOrEmpty(LocketFile.GetLocketFileID(taskFile)))
      {
        this.mtInfo.TaskType = LocketMsgType.LKT_REENCRYPT;
        this.EmitEventMsg(taskFile, LKT_ERROR.E_REENCRYPT);
      }
      else
      {
        string pThumb = " ";
        try
        {
          Image image1 = Image.FromFile(taskFile);
          double aspectRatio = (double) image1.Width / (double) image1.Height;
          Image image2 = image1.GetThumbnailImage(50, (int) (50.0 / aspectRatio), null, IntPtr.Zero);
          image1.Dispose();
          pThumb = Path.Combine(LocketCacheManager.GetLktThumbDirectory(), Path.GetFileName(taskFile));
          image2.Save(pThumb);
          image2.Dispose();
        }
        catch
        {
          pThumb = " ";
        }
        byte[] bytes1 = Encoding.Default.GetBytes(lktTempFilePath);
        byte[] bytes2 = Encoding.Default.GetBytes(taskFile);
        byte[] bytes3 = Encoding.Default.GetBytes(pThumb);
        StringBuilder id = new StringBuilder((int) LocketConstant.LKT_HEADER_UUID_LENGTH);
        StringBuilder key = new StringBuilder((int) LocketConstant.LKT_ENCRYPT_KEY_LENGTH);
        StringBuilder hash = new StringBuilder((int) LocketConstant.LKT_FILE_HASH_LENGTH);
        byte[] bytes4 = Encoding.Default.GetBytes(LocketDataCenter.Instance.AccountInfo.UserPublicKey);
        msg = LocketCoreApi.EncodeFile(ref bytes4[0], bytes4.Length, ref bytes1[0], bytes1.Length, ref bytes2[0], bytes2.Length, ref bytes3[0], bytes3.Length, id, key, hash, ref this.progress);
        bool flag = LKT_ERROR.E_OK == msg;
        if (flag)
        {
          FileInfo fileInfo = new FileInfo(this.mtInfo.TaskFile);
          long length = fileInfo.Length;
          if (0L == length)
            length = 1L;
          flag = LocketDataCenter.Instance.Server.BackEncryptKey(Path.GetFileName(taskFile), id.ToString(), key.ToString(), hash.ToString(), length, this.viewModel.TimeCost);
          if (!flag)
            msg = LKT_ERROR.E_NETWORK_NOT_AVAILABLE;
        }
        if (flag)
        {
          // The third argument is true for any task type other than LKT_ENCRYPT. A failed copy is
          // reported as E_UNAUTHORIZED_AUTHORIZE.
          FileActionStatusEnum actionStatusEnum = LocketFile.SafeCopyFile(lktTempFilePath, cipherFile, !(LocketMsgType.LKT_ENCRYPT == this.mtInfo.TaskType));
          if (FileActionStatusEnum.F_OK == actionStatusEnum)
          {
            if (LocketMsgType.LKT_ENCRYPT == this.mtInfo.TaskType)
              LocketFile.RemoveFile(taskFile);
          }
          else
            msg = LKT_ERROR.E_UNAUTHORIZED_AUTHORIZE;
        }
        // Temp and thumbnail files are removed whether or not encoding, upload or copy worked.
        LocketFile.RemoveFile(lktTempFilePath);
        LocketFile.RemoveFile(pThumb);
        this.doneProcess = true;
        thread.Join();
        this.EmitEventMsg(taskFile, msg);
      }
    }

    /// <summary>
    /// Always returns true; when the file is missing, no worker starts.
    /// </summary>
    public bool OpenLktFile()
    {
      this.doneProcess = false;
      if (File.Exists(this.mtInfo.TaskFile))
      {
        this.SetFileInfo();
        new Thread(new ThreadStart(this.OpenLktFileThread))
        {
          IsBackground = true
        }.Start();
      }
      return true;
    }

    /// <summary>
    /// Uses a record preset by OpenEncryptedImage, or else looks one up by the file's id. It allows
    /// owners and authorized users, checks the hash, decrypts to a temp plain path and then chooses
    /// between the read-only viewer, a not-supported message and the editor.
    /// </summary>
    private void OpenLktFileThread()
    {
      Thread thread = this.StartUpdateThread();
      LKT_ERROR msg = LKT_ERROR.E_OK;
      LocketFile lktInfo = new LocketFile();
      if (null != this.mtInfo.FileInfo)
        lktInfo = this.mtInfo.FileInfo;
      else
      {
        string lktFileId = LocketFile.GetLocketFileID(this.mtInfo.TaskFile);
        if (string.IsNullOrEmpty(lktFileId))
        {
          this.mtInfo.TaskType = LocketMsgType.LKT_INVALID_LKT;
          this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
          return;
        }
        lktInfo = LocketDataCenter.Instance.Server.GetFileKeyWithExtByID(lktFileId, false);
        lktInfo.FileId = lktFileId;
        lktInfo.EnFilePath = this.mtInfo.TaskFile;
        lktInfo.FileName = lktInfo.EnFilePath;
      }
      // A task-level authorization type other than None overrides the one stored in the record.
      if (this.mtInfo.AuthoType != AuthoTypeEnum.None)
        lktInfo.AuthoType = this.mtInfo.AuthoType;
      lktInfo.DeFilePath = LocketFile.GetTempPlainFilePath(Path.GetFileName(lktInfo.EnFilePath));
      if (!lktInfo.IsMine && !lktInfo.IsAuthorizedToMe)
      {
        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktStringWithParameters("IDR_STR_ERROR_UNAUTHORIZE_ACCESS", lktInfo.OwnerName));
        this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
      }
      else
      {
        string fileSha1 = LocketCryptor.GetFileSHA1(this.mtInfo.TaskFile);
        if (!fileSha1.Equals(lktInfo.FileHash, StringComparison.CurrentCultureIgnoreCase))
        {
          this.mtInfo.TaskType = LocketMsgType.LKT_INVALID_LKT;
          this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
        }
        else
        {
          while (string.IsNullOrEmpty(this.mtInfo.UserPrivateKey))
            Thread.Sleep(100);
          // The decrypted name gets the original extension only when the encrypted path has an
          // extension.
          bool flag = Path.HasExtension(lktInfo.EnFilePath);
          if (flag)
            lktInfo.DeFilePath = LocketFile.ReplaceLktExtension(lktInfo.DeFilePath, lktInfo.OrgExt);
          byte[] bytes1 = Encoding.Default.GetBytes(lktInfo.EnFilePath);
          byte[] bytes2 = Encoding.Default.GetBytes(lktInfo.DeFilePath);
          byte[] bytes3 = Encoding.Default.GetBytes(lktInfo.EncryptKey);
          byte[] bytes4 = Encoding.Default.GetBytes(this.mtInfo.UserPrivateKey);
          msg = LocketCoreApi.OpenLktFile(ref bytes4[0], bytes4.Length, ref bytes1[0], bytes1.Length, ref bytes2[0], bytes2.Length, ref bytes3[0], bytes3.Length, ref this.progress);
          if (LKT_ERROR.E_OK == msg)
          {
            lktInfo.FileType = LocketDataCenter.Instance.FileTypeInfo.GetDocType(lktInfo.DeFilePath);
            bool openInViewer = false;
            // Non-owners with ReadOnce or ReadOnly rights see document types from NONE exclusive
            // up to OFFICE in the viewer; this relies on the DocType enum order.
            if (!lktInfo.IsMine && DocType.NONE != lktInfo.FileType && DocType.OFFICE >= lktInfo.FileType && (AuthoTypeEnum.ReadOnce == lktInfo.AuthoType || AuthoTypeEnum.ReadOnly == lktInfo.AuthoType))
              openInViewer = true;
            if (!openInViewer)
            {
              if (!lktInfo.IsMine && (DocType.NONE == lktInfo.FileType || DocType.OFFICE < lktInfo.FileType) && (AuthoTypeEnum.ReadOnce == lktInfo.AuthoType || AuthoTypeEnum.ReadOnly == lktInfo.AuthoType))
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_FILE, LocketString.LoadLktString("IDR_STR_PROMOT_FILE_NOT_SUPPORT"));
              else
                new LocketEditor().Open(lktInfo.DeFilePath, lktInfo.EnFilePath, lktInfo.FileId, true);
            }
            else
              System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
              {
                LocketViewer locketViewer = new LocketViewer(lktInfo);
                locketViewer.Show();
              }));
          }
          else
            LocketFile.RemoveFile(lktInfo.DeFilePath);
          this.doneProcess = true;
          thread.Join();
          // Reports under lktInfo.FileName, which is the lkt path for looked-up records and the
          // original image path for records preset by OpenEncryptedImage.
          this.EmitEventMsg(lktInfo.FileName, msg);
        }
      }
    }

    /// <summary>
    /// Runs on the caller's thread. It treats the last FileSize bytes of the image as the encrypted
    /// payload, and writes them after a LOCKet header line with the id into a temp .lkt file that
    /// OpenLktFile then opens. The file name is kept as the image path and the extension is forced
    /// to jpg.
    /// </summary>
    public void OpenEncryptedImage()
    {
      string lktFileId = LocketFile.GetLocketFileID(this.mtInfo.TaskFile);
      if (string.IsNullOrEmpty(lktFileId))
      {
        this.mtInfo.TaskType = LocketMsgType.LKT_INVALID_LKT_IMAGE;
        this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
      }
      else
      {
        LocketFile fileKeyWithExtById = LocketDataCenter.Instance.Server.GetFileKeyWithExtByID(lktFileId, false);
        fileKeyWithExtById.FileName = this.mtInfo.TaskFile;
        fileKeyWithExtById.OrgExt = "jpg";
        if (!fileKeyWithExtById.IsMine && !fileKeyWithExtById.IsAuthorizedToMe)
        {
          this.ShowApplyWindow(this.mtInfo.TaskFile, fileKeyWithExtById.OwnerName, lktFileId);
        }
        else
        {
          FileStream fileStream1 = new FileStream(this.mtInfo.TaskFile, FileMode.Open, FileAccess.Read, FileShare.Read);
          // For example, a 150000-byte image with FileSize 100000 is read from offset 50000; a
          // file not longer than FileSize is reported as invalid.
          if (fileStream1.Length > fileKeyWithExtById.FileSize)
          {
            fileStream1.Seek(fileStream1.Length - fileKeyWithExtById.FileSize, SeekOrigin.Begin);
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(this.mtInfo.TaskFile));
            string lktPath = path + ".lkt";
            FileStream fileStream2 = new FileStream(lktPath, FileMode.Create, FileAccess.Write, FileShare.Write);
            byte[] buffer = new byte[(int) LocketConstant.LKT_FILE_BUFFER_UNIT];
            int count = 0;
            StringBuilder stringBuilder = new StringBuilder("%LOCKet-1.0.0|");
            stringBuilder.Append(lktFileId);
            stringBuilder.Append("\n");
            string s = stringBuilder.ToString();
            byte[] bytes = Encoding.Default.GetBytes(s);
            fileStream2.Write(bytes, 0, bytes.Length);
            while (0 != (count = fileStream1.Read(buffer, 0, (int) LocketConstant.LKT_FILE_BUFFER_UNIT)))
            {
              fileStream2.Write(buffer, 0, count);
            }
            fileStream2.Close();
            fileStream1.Close();
            this.mtInfo.TaskFile = lktPath;
            // Presetting FileInfo makes OpenLktFileThread skip the server lookup and use this
            // record.
            this.mtInfo.FileInfo = fileKeyWithExtById;
            this.mtInfo.FileInfo.EnFilePath = lktPath;
            this.OpenLktFile();
          }
          else
            this.EmitEventMsg(this.mtInfo.TaskFile, LKT_ERROR.E_INVALID_LKT);
        }
      }
    }

    /// <summary>
    /// Emits E_OK first, then asks the user on the UI thread whether to request read permission
    /// from the owner.
    /// </summary>
    private void ShowApplyWindow(string pth, string owner, string fid)
    {
      this.EmitEventMsg(pth, LKT_ERROR.E_OK);
      string message = LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_READ_PERMISSION", owner);
      bool flag = false;
      // Dispatcher.Invoke blocks until the modal dialog closes, so flag holds the user's choice
      // when it is read below.
      System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
      {
        LocketAlert locketAlert = new LocketAlert();
        locketAlert.SetMessage(message);
        locketAlert.ShowDialog();
        flag = locketAlert.HasConfirmed;
      }));
      if (flag)
      {
        LocketDataCenter.Instance.Server.ApplyFilePermission(fid);
        string sentMessage = string.Format(LocketString.LoadLktString("IDR_STR_PROMOT_SENT_REQUEST"), owner);
        this.mtInfo.TaskType = LocketMsgType.LKT_CANCEL;
        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_REQUEST, sentMessage);
      }
      else
        this.mtInfo.TaskType = LocketMsgType.LKT_UNAUTHORIZED_OPEN;
    }
  }
}
