/*
 * Gives WPF commands that wrap a delegate, plus the commands bound to the tray icon's clicks.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace LOCKet
{
    // C# Delegate
    // http://msdn.microsoft.com/zh-cn/library/ms173171
    /// <summary>
    /// Command Pattern with a generic parameter
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        /// <summary>
        /// action()
        /// </summary>
        readonly Action<T> action;
        /// <summary>
        /// if this is true, then ICommand can be executed
        /// </summary>
        readonly Func<T, bool> canExecute;
        protected RelayCommand() { }
        /// <summary>
        /// Create a RelayCommand instance from the specific action delegate.
        /// </summary>
        public RelayCommand(Action<T> action) : this(action, null) { }   
        public RelayCommand(Action<T> action, Func<T, bool> canExecute)
        {
            this.action = action;
            this.canExecute = canExecute;
        }   
        /// <summary>
        /// A null canExecute means the command can always run. Otherwise the parameter is cast to T
        /// before the test, as it is when the action is invoked.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return (this.canExecute == null || this.canExecute((T)parameter));
        }  
        protected override void InvokeAction(object parameter)
        {
            this.action((T)parameter);
        }
    }

    /// <summary>
    /// Command Pattern: Execute raises Executing, runs InvokeAction and then raises Executed.
    /// </summary>
    public abstract class RelayCommand : IRelayCommand
    {
        public event EventHandler Executed;
        public event EventHandler Executing;

        protected RelayCommand() { }

        /// <summary>
        /// WPF asks CanExecute again whenever the CommandManager suggests a requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            EventHandler executing = this.Executing;
            if (executing != null)
                executing(this, EventArgs.Empty);
            this.InvokeAction(parameter);
            EventHandler executed = this.Executed;
            if (executed != null)
                executed(this, EventArgs.Empty);
        }

        protected abstract void InvokeAction(object parameter);
    }

    public class LocketTrayMoudeLeftClickCommand : RelayCommand
    {
        /// <summary>
        /// Opens the share window only when LocketApp.IsValid holds. Otherwise it sends a desktop
        /// message saying the user has not signed in.
        /// </summary>
        protected override void InvokeAction(object parameter)
        {
            // If user has not signed in, prompt him.
            if(LocketApp.IsValid)
              LocketDataCenter.Instance.ShareCenterWindow.Open();
            else
              LocketMsgEmitter.SendDesktopMsg(LocketMsgType.LKT_SAD_FACE, LocketString.LoadLktString("IDR_STR_PROMOT_NOT_SIGNED_IN"));
        }
    }
    public class LocketTrayMoudeRightClickCommand : RelayCommand
    {
        protected override void InvokeAction(object parameter)
        {
        }
    }
}
