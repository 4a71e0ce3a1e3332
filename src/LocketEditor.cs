/*
 * Opens a decrypted copy of a document in the program the shell associates with its file type, on
 * a background thread. The thread waits until that program has finished with the copy.
 * FileSysEvent then compares the copy's write time with the time taken before opening. It queues
 * an update task when editing is allowed and the copy changed, and otherwise removes the copy. An
 * AutoResetEvent passes control from FileSysEvent back to the waiting thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using LOCKet.Communication;
using LOCKet.Files;

namespace LOCKet
{
    /// <summary>
    /// Static helpers pass messages to the LocketNotification singleton, and the virtual event
    /// hooks do nothing unless a subclass overrides them.
    /// </summary>
    [Serializable]
    public class LocketMsgEmitter : LOCKet.Event.ILocketEvent
    {
        public static void SendDesktopMsg(LocketMsgType msgType, string message)
        {
            LocketNotification.Instance.SetCustomMsg(msgType, message);
        }

        public static void SignOut()
        {
            LocketNotification.Instance.SendSignOutMsg();
        }

        public static void BindCloud()
        {
            LocketNotification.Instance.SendCloudBindMsg();
        }

        public static void UnBindCloud()
        {
            LocketNotification.Instance.SendCloudUnBindMsg();
        }

        public virtual void OnSignedIn() { }
        public virtual void OnSignedOut() { }
        public virtual void OnKickOut() { }
        public virtual void OnDistanceSignedIn(string device) { }
        public virtual void OnPassAuthentication(string fileid) { }
        public virtual void OnInitializeCompleted() { }
        public virtual void OnReceivedShareFile(Model.LocketShareEvent shareItem) { }
        public virtual void OnBindedCloudDisk() { }
        public virtual void OnRemovedCloudDisk() { }
    }

    public class LocketEditor : LocketMsgEmitter
    {
        private LocketFileMonitor m_monitor;
        /// <summary>
        /// The background thread blocks on this event until FileSysEvent sets it.
        /// </summary>
        private EventWaitHandle m_AsynMonitor;
        private String m_pluginPath;
        private String m_srcLktPath;
        private String m_fileid;
        private DateTime m_srcTime;
        private bool m_allowEdit = false;
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        static extern bool ShowWindow(IntPtr p, int n);
        public LocketEditor()
        {
            m_AsynMonitor = new AutoResetEvent(false);
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern int FindExecutable(string argv, string unuse, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] StringBuilder result);
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        public void Open(string filePath, string srcLktPath, string fileID, bool allowEdit)
        {
            m_pluginPath = filePath;
            m_srcLktPath = srcLktPath;
            m_fileid = fileID;
            m_allowEdit = allowEdit;

            // A background thread does not keep the process alive when the application exits.
            Thread thrd = new Thread(BackThreadEditDocument);
            thrd.IsBackground = true;
            thrd.Start();
        }
        private void BackThreadEditDocument()
        {
            //记录初始修改时间
            FileInfo srcFileInfo = new FileInfo(m_pluginPath);
            m_srcTime = srcFileInfo.LastWriteTime;

            StringBuilder retStr = new StringBuilder(260);
            // If no executable is found, retStr stays empty, so pname is empty and the copy is
            // later hidden and made read-only instead of being watched.
            FindExecutable(m_pluginPath, null, retStr);
            string pname = System.IO.Path.GetFileNameWithoutExtension(retStr.ToString());

            // Counts instances of the handler before launch. Comparing this with the count after
            // launch shows whether the document went to a program that was already running.
            int count0 = Process.GetProcessesByName(pname).Length;
            Process process = new System.Diagnostics.Process();//创建进程对象
            process.StartInfo = new ProcessStartInfo(m_pluginPath);
            process.StartInfo.Verb = "Open";
            process.EnableRaisingEvents = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

            bool ret = false;
            try
            {
                ret = process.Start();
                // The three-second pause lets the program start and open the file before the count
                // and the lock test that follow.
                Thread.Sleep(3000);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                String msg = String.Format(LocketString.LoadLktString("IDR_STR_PROMOT_NO_DEFAULT_APP"), Path.GetExtension(m_pluginPath));
                LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_GENERAL, msg);

                Process.Start("rundll32.exe", String.Format("shell32.dll,OpenAs_RunDLL \"{0}\"", m_pluginPath));
                process.Dispose();
                return;
            }

            if (0 == pname.Length)
                ret = false;
            else
            {
                // FileSysEvent is handed to the monitor as its callback, so it can also run from
                // there.
                if (File.Exists(m_pluginPath))
                    m_monitor = new LocketFileMonitor(m_pluginPath, FileSysEvent);
            }
            if (ret)
            {
                //判断是否进程原本存在
                int count1 = Process.GetProcessesByName(pname).Length;
                bool preexistence = false;
                // Example: count0 = 2 and count1 = 2 gives true; count0 = 1 and count1 = 2 gives
                // false; count0 = 0 always gives false.
                if (0 == count0)
                    preexistence = false;
                else if (count0 == count1)
                    preexistence = true;
                else
                    preexistence = false;

                FileStream fs;
                try
                {
                    if (File.Exists(m_pluginPath))
                    {
                        // Opening with FileShare.None succeeds only if no other process holds the
                        // file; if the program holds it, the IOException leads to the catch
                        // branch.
                        fs = File.Open(m_pluginPath, FileMode.Open, FileAccess.Read, FileShare.None);
                        fs.Close();
                    }

                    process.WaitForExit();
                    FileSysEvent(LKT_FILE_STATUS.LKT_FILE_ATTRIBUATE);
                    // FileSysEvent has just set the event, so this wait returns right away.
                    m_AsynMonitor.WaitOne();
                }
                catch (Exception)
                {
                    if (preexistence)
                    {
                        // For a program that was already running, the file is held open with
                        // shared access and the monitor is started while waiting for the launched
                        // process.
                        fs = File.Open(m_pluginPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        m_monitor.StartMonitor();
                        process.WaitForExit();
                        fs.Close();
                    }
                    else
                    {
                        process.WaitForExit();
                        FileSysEvent(LKT_FILE_STATUS.LKT_FILE_ATTRIBUATE);
                    }

                    m_AsynMonitor.WaitOne();
                }
            }
            else
            {
                // When the program cannot be tracked, the copy is kept but hidden and made
                // read-only.
                if (File.Exists(m_pluginPath))
                    File.SetAttributes(m_pluginPath, FileAttributes.ReadOnly | FileAttributes.Hidden);
            }
            process.Dispose();
        }

        private void FileSysEvent(LKT_FILE_STATUS e)
        {
            FileInfo destFileInfo = new FileInfo(m_pluginPath);
            DateTime m_destTime = destFileInfo.LastWriteTime;
            // Example: copy written at 10:00 and saved again at 10:05 with editing allowed, so an
            // update task is queued; an unchanged time or a read-only open removes the copy.
            if (m_destTime > m_srcTime && m_allowEdit)
            {
                string deskTop = string.Empty;
                LocketAsynPipeClient m_locketS = new LocketAsynPipeClient();
                List<Object> albs = new List<object>();
                Dictionary<string, Object> map = new Dictionary<string, object>();
                map.Add(LocketConstant.LKT_TASK_ACTION, LocketMsgType.LKT_UPDATE);
                map.Add(LocketConstant.LKT_TASK_DFILE, m_pluginPath);
                map.Add(LocketConstant.LKT_TASK_EFILE, m_srcLktPath);
                map.Add(LocketConstant.LKT_TASK_FILEID, m_fileid);
                // A new Guid per call gives each queued task its own id.
                map.Add(LocketConstant.LKT_TASK_ID, Guid.NewGuid().ToString());
                LocketDataCenter.Instance.TaskCenter.AddRawTask(m_pluginPath, map);
            }
            else
                LocketFile.RemoveFile(m_pluginPath);
            // Releases the background thread blocked in WaitOne.
            m_AsynMonitor.Set();
        }
    }
}
