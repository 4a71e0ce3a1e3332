/*
 * Waits until a file is no longer held open elsewhere and then reports it closed through a
 * callback. The constructor stores the path and callback and sets up a change watcher on the
 * file's folder, filtered to the file's name. StartMonitor then runs a background loop that keeps
 * trying to open the file with no sharing allowed. The first open that succeeds fires the callback
 * once with LKT_FILE_CLOSED and ends the thread.
 */
using System;
using System.IO;
using System.Threading;

namespace LOCKet
{
    public class LocketFileMonitor
    {
        public delegate void FileStatusChangeDelegate(LKT_FILE_STATUS status);
        private FileStatusChangeDelegate mCallback;
        private string mFileName = string.Empty;

        public LocketFileMonitor(string filePath, FileStatusChangeDelegate callback)
        {
            mFileName = filePath;
            mCallback = callback;
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = Path.GetDirectoryName(filePath);

            watcher.NotifyFilter = NotifyFilters.Attributes
                                     | NotifyFilters.Size
                                     | NotifyFilters.LastWrite
                                     | NotifyFilters.LastAccess 
                                     | NotifyFilters.CreationTime;

            watcher.Filter = Path.GetFileName(filePath);
           
            watcher.Changed += new FileSystemEventHandler(OnChanged);

            watcher.EnableRaisingEvents = true;

        }

        public void StartMonitor()
        {
           System.Threading.Thread newThread = new Thread(new ThreadStart(Execute));
           // Marked as background so a poll that never succeeds does not keep the process alive at
           // exit.
           newThread.IsBackground = true;
           newThread.Start();
        }

        private void Execute()
        {
            while (true)
            {
                try
                {
                    // FileShare.None makes the open fail while any other handle is on the file, so
                    // success means every other user has released it; 100 is the stream buffer
                    // size.
                    using (FileStream fs = new FileStream(this.mFileName, FileMode.Open, FileAccess.Read, FileShare.None, 100))
                    {
                        fs.Close();

                        // The callback runs on the polling thread, not on the UI thread.
                        if (null != this.mCallback)
                            this.mCallback(LKT_FILE_STATUS.LKT_FILE_CLOSED);

                        break;
                    }
                }
                catch (Exception)
                {
                    // Any exception, a missing path included, counts as still in use and is
                    // retried after one second; the loop exits only through the break.
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
            }
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            Console.WriteLine("File: {0} renamed to {1}", e.OldFullPath, e.FullPath);
        }
    }
}
