/*
 * Queues file tasks and runs them one at a time on background threads, each in a window chosen by
 * task type. AddRawTask parses the request into _dicTask on a worker thread. CheckingTask polls
 * every 200 ms and, while IsBusy is false, hands the next queued entry to InitTaskWindow.
 * InitTaskWindow builds or reuses the window and starts ValidatePasscode, which asks for passcode
 * and key checks on the UI dispatcher before launching. Task ids group files into one batch:
 * prompt results and join counts are kept per id, and the window is stopped when the last file of
 * the id finishes. OnSignedOut and ResetTask clear all of this state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using LOCKet.Files;

namespace LOCKet.Task
{
    public class LocketTaskCenter : LocketMsgEmitter
    {
        #region private
        /// <summary>
        /// Queued tasks keyed by file path, so the same path cannot be queued twice while pending.
        /// </summary>
        private Dictionary<string, TaskInfoStruc> _dicTask;
        /// <summary>
        /// Task ids that GetTask skips when picking the next task.
        /// </summary>
        private List<string> _usingTasks;
        /// <summary>
        /// Number of queued files per task id; reaching zero stops the shared task window.
        /// </summary>
        private Dictionary<string, int> _joinCount;
        /// <summary>
        /// Lock waits throughout use 3600000 ms (one hour); ReaderWriterLock throws
        /// ApplicationException if a wait times out.
        /// </summary>
        private ReaderWriterLock _joinLocker;
        private ReaderWriterLock _taskLocker;
        private Thread _workThread;
        private bool _stopChecking;
        /// <summary>
        /// Cached result of the passcode prompt per task id, so a batch is prompted at most once.
        /// </summary>
        private Dictionary<string, bool> _dicPasscodeTime;
        /// <summary>
        /// Cached result of the key validation dialog per task id, used the same way as the
        /// passcode cache.
        /// </summary>
        private Dictionary<string, bool> _dicValidatedKey;
        private Dictionary<string, string> _dicFileIdToKey;
        private TaskInfoStruc _currentTask;
        private ILocketTask _currentTaskWindow;
        /// <summary>
        /// Passcode from the last confirmed prompt; later files of the same batch reuse it for the
        /// temp passcode and private key.
        /// </summary>
        private string _currentPasscode;
        #endregion

        /// <summary>
        /// Gates CheckingTask to one task at a time: set by InitTaskWindow, cleared by
        /// OnTaskFinished(string) and ResetTask.
        /// </summary>
        public bool IsBusy { get; private set; }

        public LocketTaskCenter()
        {
            _dicPasscodeTime = new Dictionary<string, bool>();
            _dicValidatedKey = new Dictionary<string, bool>();
            _dicFileIdToKey = new Dictionary<string, string>();
            _joinCount = new Dictionary<string, int>();
            _joinLocker = new ReaderWriterLock();
            _dicTask = new Dictionary<string, TaskInfoStruc>();
            _usingTasks = new List<string>();
            _taskLocker = new ReaderWriterLock();
            _workThread = null;
            _currentTaskWindow = null;
            _stopChecking = false;
            IsBusy = false;

            // Registers this emitter with the event manager under the name "TASKCENTER".
            LocketDataCenter.Instance.EventMgr.SubscribeEvent("TASKCENTER", this);
        }

        public override void OnSignedOut()
        {
            // Makes the CheckingTask loop exit after its current sleep.
            _stopChecking = true;
            if(!string.IsNullOrEmpty(_currentTask.TaskId))
                OnTaskFinished(_currentTask);
            ResetTask();
        }

        #region thread functions
        /// <summary>
        /// Clears the stop flag before starting, so the loop can run again after a sign-out.
        /// </summary>
        private void StartTaskCenter()
        {
            _stopChecking = false;
            Thread thread = new Thread(CheckingTask);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Run after sign-in: starts the polling thread, sends the sign-in message, listens on the
        /// open pipe and checks for a newer version on a background thread.
        /// </summary>
        public void InitTask()
        {
            LocketApp.NeedCheckTag = true;
            StartTaskCenter();

            LocketNotification.Instance.SendSignInMsg();
            LocketDataCenter.Instance.PipeServer.Listen(LocketConstant.LKT_OPEN_PIPE);

            new Thread(new ThreadStart(NotifyNewVersion)) { IsBackground = true }.Start();
        }

        private void IncreaseJoinCount(string taskId)
        {
            _joinLocker.AcquireWriterLock(3600000);
            if (_joinCount.ContainsKey(taskId))
            {
                _joinCount[taskId] += 1;
            }
            else
                _joinCount[taskId] = 1;
            _joinLocker.ReleaseWriterLock();
        }

        /// <summary>
        /// The count is checked before the lock is taken, so an unknown id returns without locking.
        /// When the last file of an id finishes, the count reaches 0 and the task window is
        /// stopped.
        /// </summary>
        private void DecreaseJoinCount(string taskId)
        {
            // The unknown-id check happens here, outside the lock.
            if (!_joinCount.ContainsKey(taskId)) return;
            _joinLocker.AcquireWriterLock(3600000);
            _joinCount[taskId] -= 1;
            // Stops the shared task window when the count reaches 0.
            if (0 == _joinCount[taskId])
            {
                StopTaskWindow();
            }
            _joinLocker.ReleaseWriterLock();
        }

        /// <summary>
        /// Expects a current window; it calls StopTask on it with the current task, then drops the
        /// reference so the next batch builds a new window.
        /// </summary>
        private void StopTaskWindow()
        {
            _currentTaskWindow.StopTask(_currentTask);
            _currentTaskWindow = null;
        }

        #region file open
        /// <summary>
        /// Returns at once; parsing and queueing happen on a background thread, so callers such as
        /// the pipe server are not blocked.
        /// </summary>
        public void AddRawTask(string file, Dictionary<string, object> arg)
        {
            Trace.Write("LOCKET - ADD FILE TASK: " + file);

            new Thread(() =>
            {
                ParseTaskArg(file, arg);
            }
            ) { IsBackground = true }.Start();

        }

        #endregion

        /// <summary>
        /// Empties every per-batch cache and queue under the task lock, so the next task prompts
        /// again from scratch.
        /// </summary>
        private void ResetTask()
        {
            IsBusy = false;

            _taskLocker.AcquireWriterLock(3600000);
            _dicPasscodeTime.Clear();
            _dicValidatedKey.Clear();
            _dicFileIdToKey.Clear();
            _dicTask.Clear();
            _usingTasks.Clear();
            _joinCount.Clear();
            _currentPasscode = string.Empty;
            _taskLocker.ReleaseWriterLock();
        }

        /// <summary>
        /// Runs on its own thread, started by InitTaskWindow. Both dialogs run on the UI
        /// dispatcher. The key check runs only if the passcode check passed. An exception in the
        /// passcode check is written to the console and leaves the condition false, so the task is
        /// finished without launching.
        /// </summary>
        private void ValidatePasscode()
        {
            bool isConditionMeet = false;

            string fileName = _currentTask.TaskFile;

            string passcode = string.Empty;
            isConditionMeet = false;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                try
                {
                    isConditionMeet = ConfirmPasscodeLockExistFile(out passcode);
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.Message);
                }

                if (isConditionMeet) isConditionMeet = ConfirmZKeyLockExistFile();
            }));
               
            if (isConditionMeet)
            {
                // _currentPasscode is used rather than the local out value, so files after the
                // first in a batch, which skip the prompt, still get the passcode entered earlier.
                LocketDataCenter.Instance.Server.SetTempPasscode(_currentPasscode);
                if (_currentTask.NeedPrivateKey)
                {
                   _currentTask.UserPrivateKey = LocketCryptor.GetCompletePv(_currentPasscode);
                }
                  
                _currentTask.Worker.LaunchTask(_currentTask);
            }
            else
                OnTaskFinished(_currentTask);
        }

        /// <summary>
        /// Chooses the worker window by task type. Authorize and share always get a new window. The
        /// progress-type tasks reuse the current window when one exists, so a batch shares one
        /// progress window. Window objects are created through the dispatcher because WPF windows
        /// must be built on the UI thread.
        /// </summary>
        private void InitTaskWindow(TaskInfoStruc incomeTask)
        {
            IsBusy = true;

            switch (incomeTask.TaskType)
            {
                case LocketMsgType.LKT_AUTHORIZE:
                    incomeTask.NeedPrivateKey = true;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                        _currentTaskWindow = new LocketAuthorizationWindow();
                        incomeTask.Worker = _currentTaskWindow;
                    }));
                    break;
                case LocketMsgType.LKT_SHARE:
                    incomeTask.NeedPrivateKey = true;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                        _currentTaskWindow = new LocketShareWindow();
                        incomeTask.Worker = _currentTaskWindow;
                    }));
                    
                    break;
                case LocketMsgType.LKT_OPEN_ENCRYPTED:
                case LocketMsgType.LKT_ENCRYPT:
                case LocketMsgType.LKT_DECRYPT:
                case LocketMsgType.LKT_UPDATE:
                case LocketMsgType.LKT_VIEW_IMAGE:
                    // Encrypt and update need no private key; open, decrypt and view-image do.
                    if (LocketMsgType.LKT_ENCRYPT == incomeTask.TaskType || LocketMsgType.LKT_UPDATE == incomeTask.TaskType)
                        incomeTask.NeedPrivateKey = false;
                    else
                        incomeTask.NeedPrivateKey = true;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                        if(null == _currentTaskWindow) _currentTaskWindow = new LocketProgresWindow();
                        incomeTask.Worker = _currentTaskWindow;
                    }));
                    break;
            }

            // Subscribes to the worker's events before validation starts, so a cancel or stop
            // during launch is seen.
            WindowTaskInit(incomeTask);
            new Thread(new ThreadStart(ValidatePasscode)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The action and id entries are read with the indexer and casts, so they must be present
        /// with the right types; the other entries go through LocketDictionary getters. An auth
        /// type of 0 or less becomes None.
        /// </summary>
        private void ParseTaskArg(string fileName, Dictionary<string, object> task)
        {
            TaskInfoStruc taskInfo = new TaskInfoStruc();
            taskInfo.PipeName = LocketDictionary.GetStringValue(task, LocketConstant.LKT_TASK_PIPE);
            taskInfo.FileHash = LocketDictionary.GetStringValue(task, LocketConstant.LKT_TASK_HASH);
            taskInfo.FileId = LocketDictionary.GetStringValue(task, LocketConstant.LKT_TASK_FILEID);

            if (LocketDictionary.GetInt32Value(task, LocketConstant.LKT_TASK_AUTHOTYPE) > 0)
                taskInfo.AuthoType = (AuthoTypeEnum)LocketDictionary.GetInt32Value(task, LocketConstant.LKT_TASK_AUTHOTYPE);
            else
                taskInfo.AuthoType = AuthoTypeEnum.None;


            LocketMsgType actionType = (LocketMsgType)task[LocketConstant.LKT_TASK_ACTION];
            string taskId = (string)task[LocketConstant.LKT_TASK_ID];
            taskInfo.TaskType = actionType;
            taskInfo.TaskId = taskId;
            taskInfo.TaskFile = fileName;

            switch (actionType)
            {
                default:
                    taskInfo.CipherFile = LocketDictionary.GetStringValue(task, LocketConstant.LKT_TASK_EFILE);
                    break;
                // For share tasks TaskFile is replaced by the shares value. The queue key below
                // stays the original file name.
                case LocketMsgType.LKT_SHARE:
                    taskInfo.TaskFile = (string)task[LocketConstant.LKT_TASK_SHARES];
                    break;
            }

            bool isExisted = false;
            // The check under the reader lock is repeated under the writer lock, because another
            // thread may add the same file between the two locks. Only the thread that really
            // inserted the entry increases the join count.
            _taskLocker.AcquireReaderLock(3600000);
            if(_dicTask.ContainsKey(fileName))
            {
                isExisted = true;
            }
            _taskLocker.ReleaseReaderLock();

            if(!isExisted)
            {
                _taskLocker.AcquireWriterLock(3600000);
                isExisted = _dicTask.ContainsKey(fileName);
                if (!isExisted)
                {
                    Trace.Write("LOCKET - ADD PARSED TASK:" + fileName);
                    _dicTask.Add(fileName, taskInfo);
                }
                _taskLocker.ReleaseWriterLock();

                if (!isExisted) IncreaseJoinCount(taskInfo.TaskId);
            }
        }

        /// <summary>
        /// Returns the first queued task whose id is not in _usingTasks. On an empty queue it
        /// returns a new TaskInfoStruc whose TaskId CheckingTask treats as empty, meaning nothing
        /// to do.
        /// </summary>
        private TaskInfoStruc GetTask()
        {
            TaskInfoStruc taskInfo = new TaskInfoStruc();
            string taskFileKey = null;
            _taskLocker.AcquireReaderLock(3600000);
            foreach (KeyValuePair<string, TaskInfoStruc> pair in _dicTask)
            {
                taskInfo = pair.Value;
                if (!_usingTasks.Contains(taskInfo.TaskId))
                {
                    taskFileKey = taskInfo.TaskFile;
                    break;
                }
                Trace.Write("LOCKET - LAUNCH NEW TASK: " + taskInfo.TaskId.ToString());
            }
            _taskLocker.ReleaseReaderLock();
           
            return taskInfo;
        }

        /// <summary>
        /// Called on the UI thread because it shows a modal dialog. It passes at once when the
        /// account has no passcode, and for encrypt and update tasks. A refusal is cached too, so
        /// later files of a refused batch fail without another prompt. Example: three files with
        /// task id t1. The first file shows the dialog and the user confirms, so t1 is cached as
        /// true and the other two skip it.
        /// </summary>
        private bool ConfirmPasscodeLockExistFile(out string passcode)
        {
            passcode = string.Empty;
            if (!LocketDataCenter.Instance.AccountInfo.UsePasscode) return true;

            bool isOk = true;
            if (_currentTask.TaskType == LocketMsgType.LKT_DECRYPT ||
                _currentTask.TaskType == LocketMsgType.LKT_OPEN_ENCRYPTED ||
                _currentTask.TaskType == LocketMsgType.LKT_AUTHORIZE ||   
                _currentTask.TaskType == LocketMsgType.LKT_SHARE ||
                _currentTask.TaskType == LocketMsgType.LKT_VIEW_IMAGE)
            {
                string key = _currentTask.TaskId;
                if (_dicPasscodeTime.ContainsKey(key))
                    isOk = _dicPasscodeTime[key];
                else
                    isOk = false;

                if (!isOk)
                {
                    //show passcode for verify
                    LocketPasscodeWindow dlg = new LocketPasscodeWindow();
                    dlg.VerifyPasscode();
                    dlg.ShowDialog();
                    isOk = dlg.HasConfirmed;
                    if (isOk)
                    {
                        _currentPasscode = passcode = dlg.GetPasscode();
                    }
                    _dicPasscodeTime[key] = isOk;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Same caching per task id as the passcode check, but view-image is not in the list and
        /// passes here. The message type maps to the authentication type the dialog checks:
        /// decrypt, view, authorize or share.
        /// </summary>
        private bool ConfirmZKeyLockExistFile()
        {
            if (!LocketDataCenter.Instance.AccountInfo.UseZKey) return true;
            bool isOk = true;
            if (_currentTask.TaskType == LocketMsgType.LKT_DECRYPT ||
                _currentTask.TaskType == LocketMsgType.LKT_OPEN_ENCRYPTED ||
                _currentTask.TaskType == LocketMsgType.LKT_AUTHORIZE ||
                _currentTask.TaskType == LocketMsgType.LKT_SHARE)
            {
                LocketAuthenticationType type = LocketAuthenticationType.LKT_VIEW;
                switch (_currentTask.TaskType)
                {
                    case LocketMsgType.LKT_DECRYPT:
                        type = LocketAuthenticationType.LKT_DECRYPT;
                        break;
                    case LocketMsgType.LKT_OPEN_ENCRYPTED:
                        type = LocketAuthenticationType.LKT_VIEW;
                        break;
                    case LocketMsgType.LKT_AUTHORIZE:
                        type = LocketAuthenticationType.LKT_AUTH;
                        break;
                    case LocketMsgType.LKT_SHARE:
                        type = LocketAuthenticationType.LKT_SHARE;
                        break;
                    // Not reached, since the surrounding condition admits only the four types
                    // handled above.
                    default:
                        return false;
                }

                string fileId = LocketFile.GetLocketFileID(_currentTask.TaskFile);
                string key = _currentTask.TaskId;
                if (_dicValidatedKey.ContainsKey(key))
                    isOk = _dicValidatedKey[key];
                else
                    isOk = false;

                if (!isOk)
                {
                    LocketKeyValidationWindow dlg = new LocketKeyValidationWindow(
                        fileId, Path.GetFileName(_currentTask.TaskFile), type);
                    dlg.ShowDialog();
                    isOk = dlg.HasValidateKey;
                    _dicValidatedKey[key] = isOk;
                }
            }

            return isOk;
        }
        

        /// <summary>
        /// Removes the finished file and lowers its id's join count while holding the task lock.
        /// The join lock is therefore always taken after the task lock. Clearing IsBusy lets
        /// CheckingTask pick the next file.
        /// </summary>
        private void OnTaskFinished(string fileName)
        {
            _taskLocker.AcquireWriterLock(3600000);
            if (_dicTask.ContainsKey(fileName))
            {
                _dicTask.Remove(fileName);
                DecreaseJoinCount(_currentTask.TaskId);
            }
            _taskLocker.ReleaseWriterLock();
            IsBusy = false;
        }

        private void OnTaskFinished(TaskInfoStruc taskInfo)
        {
            LocketMsgType type = taskInfo.TaskType;
            if (LocketMsgType.LKT_AUTHORIZE == type ||
                LocketMsgType.LKT_DECRYPT == type ||
                LocketMsgType.LKT_OPEN_ENCRYPTED == type)
            {
                if (_workThread != null && _workThread.IsAlive)
                {
                    _workThread.Abort();
                    _workThread = null;
                }
            }

            // A cancel drops the whole queue and all caches, not just this file, then closes the
            // window and tells the desktop.
            if (TaskStatus.TASK_CANCELED == taskInfo.TaskStatus)
            {
                ResetTask();
                StopTaskWindow();
                SendDesktopMsg(LocketMsgType.LKT_TASK, LocketString.LoadLktString("IDR_STR_PROMOT_TASK_CANCELED"));
            }
            else
                OnTaskFinished(taskInfo.TaskFile);
        }

        private void WindowTaskInit(TaskInfoStruc taskInfo)
        {
            _currentTask = taskInfo;
            _currentTask.Worker.TaskCanceled += OnTaskCanceledByUser;
            _currentTask.Worker.TaskStopped += OnTaskStopped;
        }

        /// <summary>
        /// Both handlers are removed before finishing. WindowTaskInit subscribes again whenever a
        /// window is reused, so leaving them would fire the handlers twice for the next file.
        /// </summary>
        private void OnTaskStopped(TaskInfoStruc taskInfo)
        {
            _currentTask.Worker.TaskCanceled -= OnTaskCanceledByUser;
            _currentTask.Worker.TaskStopped -= OnTaskStopped;
            LocketNotification.Instance.SetFileErrorMsg(taskInfo.TaskType, taskInfo.TaskFile);
            OnTaskFinished(taskInfo);
        }

        private void OnTaskCanceledByUser(TaskInfoStruc taskInfo)
        {
            _currentTask.Worker.TaskCanceled -= OnTaskCanceledByUser;
            _currentTask.Worker.TaskStopped -= OnTaskStopped;
            LocketNotification.Instance.SetFileErrorMsg(LocketMsgType.LKT_CANCEL, taskInfo.TaskFile);
            OnTaskFinished(taskInfo);
        }

        /// <summary>
        /// Compares versions with System.Version, not as text. Example: local "1.2.0" and server
        /// "1.10.0" differ as strings, and Version orders 1.2 below 1.10, so the user is asked to
        /// update. Equal, empty or unparsable strings return silently.
        /// </summary>
        private void NotifyNewVersion()
        {
            string lockVersion = LocketString.LoadLktString("IDR_LOCKET_VERSION");
            string version = LocketDataCenter.Instance.Server.GetLocketVersion();

            if (string.IsNullOrEmpty(version) || lockVersion.Equals(version)) return;

            Version currentVer, serverVer;
            if (!Version.TryParse(lockVersion, out currentVer) || !Version.TryParse(version, out serverVer)) return;
            if (currentVer >= serverVer) return;

            bool choice = false;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                LocketAlert alert = new LocketAlert();
                alert.SetMessage(LocketString.LoadLktStringWithParameters(
                    "IDR_STR_PROMOT_NEED_UPDATE", version));
                alert.ShowDialog();
                choice = alert.HasConfirmed;
            }));

            if (!choice) return;

            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_DOWNLOAD, LocketString.LoadLktString("IDR_STR_PROMOT_UPDATE"));

            WebClient client = new WebClient();
            string updatorName = Path.Combine(Path.GetTempPath(), "LOCKetInstaller.exe");
            // After a successful download the installer is started, the app waits 10 s, then exits
            // on the UI thread. A download error or cancel does nothing. An exception from
            // starting the installer is swallowed and the app keeps running.
            client.DownloadFileCompleted += (sender, e) =>
            {
                if (null != e.Error || e.Cancelled) return;
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_APP_UPDATE, LocketString.LoadLktString("IDR_STR_PROMOT_START_UPDATE"));
                try
                {
                    Process process = Process.Start(updatorName);
                    Thread.Sleep(10000);
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
                        LocketWindow.ExitApp();
                    }));
                }
                catch
                {

                }
            };
            var uri = new Uri("https://www.minelin.example/download/LOCKetInstaller.exe");
            client.DownloadFileAsync(uri, updatorName);
        }

        /// <summary>
        /// Polls every 200 ms until sign-out sets _stopChecking. Because IsBusy is set inside
        /// InitTaskWindow, at most one task is started per idle period.
        /// </summary>
        private void CheckingTask()
        {
            while (!_stopChecking)
            {
                if(!IsBusy)
                {
                    TaskInfoStruc taskInfo = GetTask();
                    if (!string.IsNullOrEmpty(taskInfo.TaskId))
                        InitTaskWindow(taskInfo);
                }
                Thread.Sleep(200);
            }
        }
        #endregion
    }
}
