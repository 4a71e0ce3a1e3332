/*
 * Shows a progress window for one task and runs the task's work on a background thread. LaunchTask
 * stores the task, hands it to the view model, opens the window and starts the thread, which
 * chooses the LocketProgressTask operation from the task type. The view model's completion and
 * cancel events are relayed as TaskStopped and TaskCanceled after the stored task's status and
 * error code are updated. Sign-out, kick-out, sign-in on another device, StopTask and CancelTask
 * all force-close the window.
 */
#region Use

using System;
using System.Windows;
using System.Threading;
using LOCKet.Task;
using LOCKet.Controls;

#endregion

namespace LOCKet
{
    /// <summary>
    /// Interaction logic for LocketProgresWindow.xaml
    /// </summary>
    public partial class LocketProgresWindow : LocketBoardlessWindow, ILocketTask
    {
        #region Private Member

        private TaskInfoStruc m_TaskInfo;
        private ProgressViewModel m_pViewModel;
        private LocketProgressTask m_ProgressTask;

        #endregion

        public LocketProgresWindow() : base("LocketProgresWindow", false)
        {
            InitializeComponent();
            this.m_pViewModel = new ProgressViewModel();
            // The view model's completion and cancellation flow through the handlers below to this
            // window's public task events.
            this.m_pViewModel.CompleteEvent += OnProgressStop;
            this.m_pViewModel.CancelEvent += OnProgressCancel;
            this.DataContext = this.m_pViewModel;
        }

        #region LocketEvent

        public override void OnKickOut()
        {
            this.Dismiss(forceClose: true);
        }


        public override void OnSignedOut()
        {
            this.Dismiss(forceClose: true);
        }


        public override void OnDistanceSignedIn(string device)
        {
            this.Dismiss(forceClose: true);
        }
        #endregion

        #region TaskEvent

        /// <summary>
        /// Cancel Task Event
        /// </summary>
        public event Action<TaskInfoStruc> TaskCanceled;
        protected void NotifyTaskCancelEvent()
        {
            // Status and error code change only when a subscriber exists; with none, the stored
            // task is left as it was.
            if (null != this.TaskCanceled) {
                this.m_TaskInfo.TaskStatus = TaskStatus.TASK_CANCELED;
                this.m_TaskInfo.ErrorCode = LocketMsgType.LKT_CANCEL;
                this.TaskCanceled(this.m_TaskInfo);
            }
        }

        /// <summary>
        /// End Task Event
        /// </summary>
        public event Action<TaskInfoStruc> TaskStopped;
        protected void NotifyTaskStopEvent(TaskInfoStruc task)
        {
            if (null != this.TaskStopped) {
                this.m_TaskInfo.TaskStatus = TaskStatus.TASK_FINISHED;
                // The stored task's error code takes the reported task's type. The reported task,
                // not the stored one, is passed to subscribers.
                this.m_TaskInfo.ErrorCode = task.TaskType;
                this.TaskStopped(task);
            }
        }

        /// <summary>
        /// Cancel Task callback function
        /// </summary>
        private void OnProgressCancel()
        {
            this.NotifyTaskCancelEvent();
        }


        /// <summary>
        /// Stop Task callback function
        /// </summary>
        private void OnProgressStop(TaskInfoStruc e)
        {
            this.NotifyTaskStopEvent(e);
        }
        #endregion

        #region Interface ILocketTask

        /// <summary>
        /// LaunchTask
        /// </summary>
        public virtual void LaunchTask(TaskInfoStruc taskArg)
        {
            this.m_TaskInfo = taskArg;

            // Set the task and type for the progress viewmodel
            this.m_pViewModel.LocketTask = this.m_TaskInfo;
            // The window is opened before the worker starts, so progress has somewhere to show.
            this.Open();

            Thread taskThread = new Thread(TaskWorkThreadProc);
            // A background thread does not keep the process alive once the application shuts down.
            taskThread.IsBackground = true;
            taskThread.Start();
        }


        /// <summary>
        /// StopTask
        /// </summary>
        public virtual void StopTask(TaskInfoStruc taskArg)
        {
            this.Dismiss(forceClose: true);
        }


        /// <summary>
        /// CancelTask
        /// </summary>
        public virtual void CancelTask(TaskInfoStruc taskArg)
        {
            this.Dismiss(forceClose: true);
        }


        /// <summary>
        /// OnValidatedPasscode
        /// </summary>
        public virtual void OnValidatedPasscode(bool isValid)
        {

        }


        /// <summary>
        /// OnRetrievedPV
        /// </summary>
        public virtual void OnRetrievedPV(string pv)
        {

        }

        #endregion

        #region Worker

        /// <summary>
        /// Worker thread processing method
        /// </summary>
        private void TaskWorkThreadProc()
        {
            // The action type is set on the view model before the progress task is built from that
            // view model.
            this.m_pViewModel.ActionType = this.m_TaskInfo.TaskType;
            this.m_ProgressTask = new LocketProgressTask(this.m_pViewModel);
            // LKT_UPDATE follows the encrypt path, and any type not listed starts no work.
            switch (this.m_pViewModel.ActionType) {
                case LocketMsgType.LKT_ENCRYPT:
                case LocketMsgType.LKT_UPDATE:
                    this.m_ProgressTask.Encrypt();
                    break;
                case LocketMsgType.LKT_DECRYPT:
                    this.m_ProgressTask.Decrypt();
                    break;
                case LocketMsgType.LKT_OPEN_ENCRYPTED:
                    this.m_ProgressTask.OpenLktFile();
                    break;
                case LocketMsgType.LKT_VIEW_IMAGE:
                    this.m_ProgressTask.OpenEncryptedImage();
                    break;
            }
        }
        #endregion
    }
}
