/*
 * Backs a progress display with notified properties for the progress value and maximum, message
 * and percentage text, file details, speed and remaining time, plus a lock-guarded cancel flag.
 * LocketCancelCommand wraps the view model as an ICommand whose Execute calls CancelProgress,
 * which sets the flag and then raises CancelEvent; Complete raises CompleteEvent with a task
 * record. PostProgressAdd advances Progress and rewrites ProgressMessage as a whole-number
 * percentage of ProgressMax, and ResetProgress restores the counters and file fields. The
 * constructor runs InitializeViewModel, which sets the message templates, creates the command and
 * resets, so ProgressMax starts at 1000.
 */
using System;

namespace LOCKet
{
    public class ProgressViewModel : ViewModelBase
    {
        private double _progress;
        private double _progressMax;
        private string _progressMessage;
        private string _progressPercentage;
        private string _fileSize;
        private string _fileCreationDate;
        private string _fileModifyDate;
        private string _fileName;
        private string _progressSpeed;
        private string _progressRemainTime;
        private string percentString;
        private string cancelString;
        private bool _isCancel;
        private LocketMsgType _actionType;
        public event Action<LOCKet.Task.TaskInfoStruc> CompleteEvent;
        public event Action CancelEvent;

        /// <summary>
        /// Set to zero by the constructor and by ResetProgress; no other code here changes it.
        /// </summary>
        public double TimeCost = 0;

        public ProgressViewModel()
        {
            LogTool.Logger.LogFunction();
            this.IsCancelled = false;
            TimeCost = 0;
            InitializeViewModel();
        }

        public LOCKet.Task.TaskInfoStruc LocketTask { get; set; }
        /// <summary>
        /// Both accessors lock on the instance, so one thread sees a value another thread sets; the
        /// lock guards only this flag, not the other properties.
        /// </summary>
        public bool IsCancelled
        {
            get {
                lock (this) return _isCancel;
            }
            set
            {
                lock (this) _isCancel = value;
            }
        }

        /// <summary>
        /// The flag is set before the event fires, so CancelEvent handlers already see IsCancelled
        /// as true. The event is raised only when a handler is attached.
        /// </summary>
        public void CancelProgress()
        {
            this.IsCancelled = true;
            if (null != CancelEvent) { this.CancelEvent(); }
        }

        /// <summary>
        /// Only raises the event; Progress, the message and the cancel flag are left unchanged.
        /// </summary>
        public void Complete(LOCKet.Task.TaskInfoStruc task)
        {
            if (null != this.CompleteEvent) { this.CompleteEvent(task); }
        }

        public LocketCancelCommand Cancel { get; set; }

        public LocketMsgType ActionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                this.RaisePropertyChangingEvent("ActionType");
                _actionType = value;
                this.RaisePropertyChangedEvent("ActionType");
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                this.RaisePropertyChangingEvent("Progress");
                _progress = value;
                this.RaisePropertyChangedEvent("Progress");
            }
        }
        public double ProgressMax
        {
            get
            {
                return _progressMax;
            }
            set
            {
                this.RaisePropertyChangingEvent("ProgressMax");
                _progressMax = value;
                this.RaisePropertyChangedEvent("ProgressMax");
            }
        }
        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }
            set
            {
                this.RaisePropertyChangingEvent("ProgressMessage");
                _progressMessage = value;
                this.RaisePropertyChangedEvent("ProgressMessage");
            }
        }
        public string ProgressPercentage
        {
            get {
                return _progressPercentage; }
            set
            {
                this.RaisePropertyChangingEvent("ProgressPercentage");
                _progressPercentage = value;
                this.RaisePropertyChangedEvent("ProgressPercentage");
            }
        }

        public string FileSize {
            get {
                return _fileSize; }
            set
            {
                this.RaisePropertyChangingEvent("FileSize");
                _fileSize = value;
                this.RaisePropertyChangedEvent("FileSize");
            }
        }
        public string FileCreationDate
        {
            get {
                return _fileCreationDate; }
            set
            {
                this.RaisePropertyChangingEvent("FileCreationDate");
                _fileCreationDate = value;
                this.RaisePropertyChangedEvent("FileCreationDate");
            }
        }
        public string FileModifyDate {
            get {
                return _fileModifyDate; }
            set
            {
                this.RaisePropertyChangingEvent("FileModifyDate");
                _fileModifyDate = value;
                this.RaisePropertyChangedEvent("FileModifyDate");
            }
        }
        public string FileName {
            get {
                return _fileName; }
            set
            {
                this.RaisePropertyChangingEvent("FileName");
                _fileName = value;
                this.RaisePropertyChangedEvent("FileName");
            }
        }

        public string ProgressSpeed
        {
            get {
                return _progressSpeed; }
            set
            {
                this.RaisePropertyChangingEvent("ProgressSpeed");
                _progressSpeed = value;
                this.RaisePropertyChangedEvent("ProgressSpeed");
            }
        }
        public string ProgressRemainTime
        {
            get {
                return _progressRemainTime; }
            set
            {
                this.RaisePropertyChangingEvent("ProgressRemainTime");
                _progressRemainTime = value;
                this.RaisePropertyChangedEvent("ProgressRemainTime");
            }
        }

        /// <summary>
        /// Leaves ProgressSpeed, ProgressRemainTime, ActionType and IsCancelled untouched.
        /// </summary>
        internal void ResetProgress()
        {
            this.Progress = 0;
            this.ProgressMessage = string.Empty;
            this.ProgressPercentage = string.Empty;
            this.ProgressMax = 1000;
            FileName = string.Empty;
            FileSize = string.Empty;
            FileCreationDate = string.Empty;
            FileModifyDate = string.Empty;
            TimeCost = 0;
        }

        /// <summary>
        /// Example: with Progress 250 and ProgressMax 1000, adding 50 gives 300, so 300 / 1000 *
        /// 100 = 30 and the message becomes "Simulated work 30% complete". Convert.ToInt32 rounds
        /// halves to even, so 12.5 becomes 12. Nothing clamps the result, so progress past the
        /// maximum gives more than 100. When both values are 0 the result is NaN, which maps to 0.
        /// A zero maximum with nonzero progress gives infinity, which Convert.ToInt32 rejects with
        /// an OverflowException.
        /// </summary>
        internal void PostProgressAdd(int value)
        {
            // The compound assignment goes through the setter, so the progress bar is notified
            // before the message is rebuilt.
            this.Progress += value;
            float progress = Convert.ToSingle(_progress);
            float progressMax = Convert.ToSingle(_progressMax);
            float percent = progress / progressMax * 100;
            int percentValue = float.IsNaN(percent)?0:Convert.ToInt32(percent);
            this.ProgressMessage = string.Format(percentString, percentValue);
        }

        /// <summary>
        /// Only swaps the message; it does not set IsCancelled.
        /// </summary>
        internal void PostProgressCancel()
        {
            this.ProgressMessage = cancelString;
        }

        /// <summary>
        /// Runs once from the constructor. percentString must be set before any PostProgressAdd
        /// call, because string.Format with a null format throws ArgumentNullException.
        /// </summary>
        void InitializeViewModel()
        {
            percentString = "Simulated work {0}% complete";
            cancelString = "Simulated work canceled";

            this.Cancel = new LocketCancelCommand(this);
            this.ResetProgress();
        }
    }

    /// <summary>
    /// CanExecute always returns true; CanExecuteChanged subscribers are kept in EnabledHandler and
    /// are called only when DisableCancel runs.
    /// </summary>
    public class LocketCancelCommand : System.Windows.Input.ICommand
    {
        private ProgressViewModel progViewModel;

        public LocketCancelCommand(ProgressViewModel progModel)
        {
            LogTool.Logger.LogFunction();

            progViewModel = progModel;
        }
        public void Execute(object parameter)
        {
            progViewModel.CancelProgress();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        private EventHandler EnabledHandler;
        public event EventHandler CanExecuteChanged
        {
            // Lock-free add: combine the new handler with the current list and swap it in only if
            // the field still holds that list. If another thread changed the field first, retry
            // with the newer list, so no concurrent subscription is lost.
            add
            {
                EventHandler previous = EnabledHandler;
                EventHandler inc = (EventHandler)Delegate.Combine(previous, value);
                EventHandler prev = System.Threading.Interlocked.CompareExchange(ref EnabledHandler, inc, previous);
                while (!object.ReferenceEquals(prev, previous))
                {
                    previous = prev;
                    inc = (EventHandler)Delegate.Combine(previous, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref EnabledHandler, inc, previous);
                }
            }
            // Mirrors add, removing the handler with the same compare-and-retry loop.
            remove
            {
                EventHandler previous = EnabledHandler;
                EventHandler inc = (EventHandler)Delegate.Remove(previous, value);
                EventHandler prev = System.Threading.Interlocked.CompareExchange(ref EnabledHandler, inc, previous);
                while (!object.ReferenceEquals(prev, previous))
                {
                    previous = prev;
                    inc = (EventHandler)Delegate.Remove(previous, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref EnabledHandler, inc, previous);
                }
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged with the given sender and arguments. Its EventHandler signature
        /// lets it be subscribed directly to another event.
        /// </summary>
        public void DisableCancel(object sender, EventArgs arg)
        {
            if (null != EnabledHandler)
                EnabledHandler(sender, arg);
        }

    }
}
