/*
 * Runs the application as a single instance. At startup it packs the command-line options into a
 * JSON string. It then either creates a named mutex and sets up the web socket, pipe server,
 * database path and main window, or, when another process already created the mutex, forwards that
 * string over a pipe and shuts down. Pipe messages are parsed into an action, a file list, a hash
 * and a reply pipe name, and become raw tasks for the task center. The first instance keeps its
 * own startup arguments until OnInitializeCompleted replays them through the same handler.
 */
#region Use

using System.Collections.Generic;
using System.Windows;
using System;
using LOCKet.Task;
using LOCKet.Model;
using Hardcodet.Wpf.TaskbarNotification;
using System.Threading;
using System.Web.Script.Serialization;
using System.IO;
using System.Security.Cryptography;
using LOCKet.Communication;
using System.Linq;
using LOCKet.Event;

#endregion

namespace LOCKet
{
    public partial class LocketApp : Application, ILocketEvent
    {
        #region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public LocketApp()
        {
            // LocketDB stays empty unless this process is the first instance, whose startup branch
            // sets it to the database path in the data directory.
            LocketApp.LocketDB = string.Empty;
            this.m_objMutex = null;
            // Closing windows does not end the process; it ends only through an explicit Shutdown
            // call, such as the one in the second-instance branch of startup.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            this.m_strWaitContent = string.Empty;
            this.m_objCLOInfo = new LocketCmdOption();

            // Subscribes this object to the event manager under the key "LOCKETAPP"; the
            // ILocketEvent methods below are the callbacks it takes part in.
            LocketDataCenter.Instance.EventMgr.SubscribeEvent("LOCKETAPP", this);
        }
        #endregion

        #region ---Launch Task via pipe
        /// <summary>
        /// Task arguments come from pipes
        /// </summary>
        private void LocketApp_PipeMessage(string strContent)
        {
            // Content that yields an empty dictionary is ignored before any key is read.
            Dictionary<string, object> dicContent = LocketString.Convert2Dictionary(strContent);
            if (0 == dicContent.Count) return;

            List<string> fileList = LocketString.Convert2List<string>(LocketDictionary.GetStringValue(dicContent, LocketConstant.LKT_PIPE_FILES));
            string strKey = LocketDictionary.GetStringValue(dicContent, LocketConstant.LKT_PIPE_FILEHASH);
            // The action arrives as an integer and is cast to the message type; WS_NONE ends
            // handling below.
            LocketMsgType taskType = (LocketMsgType)LocketDictionary.GetInt32Value(dicContent, LocketConstant.LKT_PIPE_ACTION);
            string strPipeName = LocketDictionary.GetStringValue(dicContent, LocketConstant.LKT_PIPE);

            if (LocketMsgType.WS_NONE == taskType) return;

            // Order of choice: a settings request only raises an "already running" desktop
            // message, a non-empty file list wins over the hash, and with neither nothing happens.
            if (LocketMsgType.LKT_SETTING == taskType) {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_ALREADY_RUNNING, LocketString.LoadLktString("IDR_STR_PROMOT_RUNNING"));
            } else if (0 < fileList.Count) {
                DoMulti(fileList, taskType, strPipeName);
            } else if (!string.IsNullOrEmpty(strKey)) {
                DoSingle(strKey, taskType, strPipeName);
            }
        }
        #endregion

        #region Event Interface

        /// <summary>
        /// After login
        /// </summary>
        public virtual void OnSignedIn()
        { }


        /// <summary>
        /// After login out
        /// </summary>
        public virtual void OnSignedOut()
        {
            // Drops the startup file list on sign-out.
            m_objCLOInfo.FileList.Clear();
        }


        /// <summary>
        /// KickOut
        /// </summary>
        public virtual void OnKickOut()
        { }


        /// <summary>
        /// Login on other devices
        /// </summary>
        public virtual void OnDistanceSignedIn(string device)
        { }


        /// <summary>
        /// Authentication completed
        /// </summary>
        public virtual void OnPassAuthentication(string fileid)
        { }


        /// <summary>
        /// Initialize the remaining tasks after closing the progress box
        /// </summary>
        public virtual void OnInitializeCompleted()
        {
            // Replays the startup arguments the first instance held back, then clears them so they
            // are handled only once.
            if (!string.IsNullOrEmpty(this.m_strWaitContent)) {
                this.LocketApp_PipeMessage(this.m_strWaitContent);
                this.m_strWaitContent = string.Empty;
            }
        }


        public void OnReceivedShareFile(LocketShareEvent shareItem)
        {

        }

        public void OnBindedCloudDisk()
        {
        }

        public void OnRemovedCloudDisk()
        {
        }

        #endregion

        #region Private Member
        /// <summary>
        /// Holds the single-instance mutex in a field so it stays referenced for as long as the
        /// application object lives.
        /// </summary>
        private Mutex m_objMutex;
        internal static string LocketDB { get; set; }

        internal static TaskbarIcon NotifyIcon { get; set; }

        // When rebooting Locket, if the pipe is not empty, it is temporarily assigned a value.
        private string m_strWaitContent;
        /// <summary>
        /// Its LocketAction, OptionHash, OptionPipe and FileList become the startup JSON;
        /// OnSignedOut clears its FileList.
        /// </summary>
        private LocketCmdOption m_objCLOInfo;
        #endregion

        #region starting-private

        /// <summary>
        /// Application startup
        /// </summary>
        private void LocketApp_Startup(object sender, StartupEventArgs e)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Registered before the rest of startup, so failures later in startup are logged too.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(LocketApp_DomainUnhandled);

            // Initialize the operating system BIT
            LocketDataCenter.Instance.WindowsType = LocketMac.GetOsVersionType();

            InitGlobalParameter();
            // The startup dictionary always carries the action and the file list, even an empty
            // one. The hash and reply pipe are added only when present, using the same keys
            // LocketApp_PipeMessage reads.
            Dictionary<string, object> dicContent = new Dictionary<string, object>();
            string startupContent = string.Empty;

            dicContent.Add(LocketConstant.LKT_PIPE_ACTION, this.m_objCLOInfo.LocketAction);
            if (0 < this.m_objCLOInfo.OptionHash.Length) dicContent.Add(LocketConstant.LKT_PIPE_FILEHASH, this.m_objCLOInfo.OptionHash);
            if (this.m_objCLOInfo.NeedSharePipe()) dicContent.Add(LocketConstant.LKT_PIPE, this.m_objCLOInfo.OptionPipe);
            dicContent.Add(LocketConstant.LKT_PIPE_FILES, this.m_objCLOInfo.FileList);
            startupContent = LocketDictionary.MakeJsonString(dicContent);

            bool createdNew;
            // createdNew is true only in the process that created the named mutex, and that value
            // decides between full startup and forwarding.
            this.m_objMutex = new Mutex(true, LocketConstant.LKT_OPEN_MUTEX, out createdNew);

            if (createdNew) {
                // Initialize Locket
                LocketDataCenter.Instance.WebSocket.InitWebSocket();

                // Receive messages from dynamic link library
                LocketDataCenter.Instance.PipeServer.PipeMessage += LocketApp_PipeMessage;

                // Initialize the database
                LocketApp.LocketDB = System.IO.Path.Combine(
                                LocketCacheManager.GetLktDataDirectory(), @"LOCKet.db");

                // Delete temporary file directory
                LocketCacheManager.RemoveTempDirectory();

                // Set the starup file
                base.StartupUri = new Uri("./view/LocketWindow.xaml", UriKind.Relative);

                // Keep the startup arguments until initialization is completed
                if (0 == this.m_objCLOInfo.FileList.Count && 0 == this.m_objCLOInfo.OptionHash.Length) this.m_strWaitContent = string.Empty;
                else this.m_strWaitContent = startupContent;
            } else {
                // A later process sends its startup JSON to the running instance over the open
                // pipe with a timeout argument of 1000. It sleeps 500 ms after sending, then
                // exits.
                LocketAsynPipeClient pipeClient = new LocketAsynPipeClient();
                if (!string.IsNullOrEmpty(startupContent.Trim())) {
                    pipeClient.Send(startupContent, LocketConstant.LKT_OPEN_PIPE, 1000);
                    Thread.Sleep(500);
                }
                this.Shutdown();
            }
        }

        /// <summary>
        /// Global Exception Capture
        /// </summary>
        private void LocketApp_DomainUnhandled(object sender, UnhandledExceptionEventArgs e)
        {
            // Writes the message and stack trace to a log in the data directory.
            // StreamWriter(path) truncates the file, so each crash overwrites the previous log.
            Exception ex = (Exception)e.ExceptionObject;
            string filedir = LocketCacheManager.GetLktDataDirectory();

            StreamWriter writer = new StreamWriter(filedir + @"\Locket_GlobalException.log");
            writer.WriteLine(ex.Message);
            writer.WriteLine(ex.StackTrace);
            writer.Close();
            // Disposes the tray icon if one was created.
            if (null != LocketApp.NotifyIcon) LocketApp.NotifyIcon.Dispose();
        }

        #endregion

        #region starting-pipe

        /// <summary>
        /// Drop files that are already encrypted from an encryption task
        /// </summary>
        private List<string> FilterNoneEncryFile(List<string> fileList, LocketMsgType e)
        {
            // Only encrypt tasks are filtered; any other action gets back the same list object
            // unchanged.
            if (LocketMsgType.LKT_ENCRYPT != e) return fileList;
            List<string> outList = new List<string>();
            foreach (string per in fileList) {
                // The extension test ignores case, so "report.LKT" is dropped just like
                // "report.lkt".
                if (!Path.GetExtension(per).Equals(
                            ".lkt", StringComparison.CurrentCultureIgnoreCase))
                    outList.Add(per);
            }
            return outList;
        }

        /// <summary>
        /// Multi-file operations
        /// </summary>
        private void DoMulti(List<string> fileList, LocketMsgType e, string pipe)
        {
            // Existing files are kept as given, and directories are expanded recursively to all
            // their files. Special folders only produce a message, and paths that are neither file
            // nor directory are skipped silently.
            List<string> analysisFile = new List<string>();
            foreach (string perFile in fileList) {
                if (File.Exists(perFile)) analysisFile.Add(perFile);
                else if (Directory.Exists(perFile)) {
                    if (LocketFolder.IsSpecialFolder(perFile))
                        LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SAD_FACE, LocketString.LoadLktString("IDR_STR_PROMOT_SPECIAL_PROTECTION") + perFile);
                    else {
                        try {
                            // If listing fails, for example when access is denied, that whole
                            // folder is reported and skipped while the other inputs go on.
                            string[] perFiles = Directory.GetFiles(perFile, "*.*", SearchOption.AllDirectories);
                            analysisFile.AddRange(perFiles);
                        } catch {
                            LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SAD_FACE, LocketString.LoadLktStringWithParameters("IDR_STR_PROMOT_NO_FILES", perFile));
                        }
                    }
                }
            }

            // Create tasks
            string strTask = Guid.NewGuid().ToString();
            // Filtering runs after expansion, so .lkt files found inside folders are also kept out
            // of an encrypt task.
            analysisFile = FilterNoneEncryFile(analysisFile, e);
            // An empty list, from bad paths or from an encrypt request over only .lkt files, ends
            // with a "no files" message.
            if (0 == analysisFile.Count) {
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SAD_FACE, LocketString.LoadLktString("IDR_STR_PROMOT_NO_FILES"));
                return;
            }
            // A share task uses only the first file, keyed by that path; the remaining files
            // create no task.
            if (LocketMsgType.LKT_SHARE == e) {
                Dictionary<string, object> dicTask = new Dictionary<string, object>();
                dicTask.Add(LocketConstant.LKT_TASK_ACTION, e);
                // Every task created by one call shares the same GUID as its task id.
                dicTask.Add(LocketConstant.LKT_TASK_ID, strTask);
                dicTask.Add(LocketConstant.LKT_TASK_SHARES, analysisFile[0]);
                LocketDataCenter.Instance.TaskCenter.AddRawTask(analysisFile[0], dicTask);
            } else {
                foreach (string strfile in analysisFile) {
                    Dictionary<string, object> dicTask = new Dictionary<string, object>();
                    dicTask.Add(LocketConstant.LKT_TASK_ACTION, e);
                    dicTask.Add(LocketConstant.LKT_TASK_ID, strTask);
                    if (!string.IsNullOrEmpty(pipe)) dicTask.Add(LocketConstant.LKT_TASK_PIPE, pipe);
                    // Encrypt gets the source and its .lkt target, open and decrypt get the
                    // encrypted source with an empty target, and authorize gets only the encrypted
                    // file. Other actions carry just action, id and pipe.
                    switch (e) {
                        case LocketMsgType.LKT_ENCRYPT:
                            dicTask.Add(LocketConstant.LKT_TASK_DFILE, strfile);
                            dicTask.Add(LocketConstant.LKT_TASK_EFILE, LocketConstant.Convert2LktFile(strfile));
                            break;
                        case LocketMsgType.LKT_OPEN_ENCRYPTED:
                        case LocketMsgType.LKT_DECRYPT:
                            dicTask.Add(LocketConstant.LKT_TASK_EFILE, strfile);
                            dicTask.Add(LocketConstant.LKT_TASK_DFILE, "");
                            break;
                        case LocketMsgType.LKT_AUTHORIZE:
                            dicTask.Add(LocketConstant.LKT_TASK_EFILE, strfile);
                            break;
                    }
                    // The file path is the task key for each per-file task.
                    LocketDataCenter.Instance.TaskCenter.AddRawTask(strfile, dicTask);
                }
                // The "task created" notice appears only when more than one file was queued.
                if (1 < analysisFile.Count) LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_TASK, LocketString.LoadLktString("IDR_STR_PROMOT_TASK_CREATED"));
            }
        }


        /// <summary>
        /// Single file operation
        /// </summary>
        private void DoSingle(string key, LocketMsgType e, string pipe)
        {
            // Builds one task keyed by the hash alone, carrying no file paths.
            string strTask = Guid.NewGuid().ToString();
            Dictionary<string, object> dicTask = new Dictionary<string, object>();
            dicTask.Add(LocketConstant.LKT_TASK_ACTION, e);
            dicTask.Add(LocketConstant.LKT_TASK_ID, strTask);
            if (!string.IsNullOrEmpty(pipe)) dicTask.Add(LocketConstant.LKT_TASK_PIPE, pipe);
            dicTask.Add(LocketConstant.LKT_TASK_HASH, key);
            LocketDataCenter.Instance.TaskCenter.AddRawTask(key, dicTask);
        }
        #endregion

        #region Return result to locket plugin

        public static void ReturnToPipe(string pipeName, Dictionary<string, int> result)
        {
            // Each result entry becomes an object with a file and an error; for example
            // {"C:\a.txt": 0} serializes to [{"file":"C:\\a.txt","error":"0"}], with the code as a
            // string.
            List<Dictionary<string, string>> jsonList = new List<Dictionary<string, string>>();
            foreach (KeyValuePair<string, int> per in result) {
                Dictionary<string, string> unitDic = new Dictionary<string, string>();
                unitDic.Add("file", per.Key);
                unitDic.Add("error", per.Value.ToString());
                jsonList.Add(unitDic);
            }
            LocketPipeClient pipeClient = new LocketPipeClient(pipeName);
            string notifyStr = string.Empty;
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            try {
                notifyStr = jsSerializer.Serialize(jsonList);
                pipeClient.WriteToPipe(notifyStr);
            } catch (Exception ex) {
                // A serialization or write failure reaches the caller as a plain Exception that
                // carries only the original message.
                throw new Exception(ex.Message);
            }
        }
        #endregion
    }
}
