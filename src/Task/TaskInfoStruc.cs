/*
 * Holds one task's data as a single value: ids, keys and paths as strings, a file list, flags,
 * type, status, error code, worker and file record.
 */
using LOCKet.Files;
using System.Collections.Generic;

namespace LOCKet.Task
{
    /// <summary>
    /// Copies made by assignment or passing are independent, except that they share one TaskFiles
    /// list.
    /// </summary>
    public struct TaskInfoStruc
    {
        public string TaskId { get; set; }
        public string FileId { get; set; }
        public string FileHash { get; set; }
        public string FileEncryptKey { get; set; }
        public string UserPrivateKey { get; set; }
        public string TaskFile { get; set; }
        public List<string> TaskFiles { get; set; }
        public string CipherFile { get; set; }
        public string PlainFile { get; set; }
        public string PipeName { get; set; }
        public bool NeedPrivateKey { get; set; }
        public LocketMsgType TaskType { get; set; }
        public TaskStatus TaskStatus { get; set; }
        public LocketMsgType ErrorCode { get; set; }
        public ILocketTask Worker { get; set; }
        public LocketFile FileInfo { get; set; }
        public AuthoTypeEnum AuthoType { get; set; }
    }
}
