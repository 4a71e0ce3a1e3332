/*
 * Base for the program's borderless windows. Each one is undecorated, fixed-size, centred,
 * draggable with the left mouse button, and registered by name with LocketDataCenter's window
 * manager when it is built. Open and Dismiss marshal to the UI dispatcher, so they can be called
 * from any thread. Open shows the window through a LocketWindowNative helper, modal or not
 * according to IsModel, and Dismiss either closes or hides it. Close requests are cancelled in
 * OnClosing and routed to Dismiss, and the event callbacks are empty virtuals for subclasses to
 * override.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace LOCKet.Controls
{
    /// <summary>
    /// 窗口基类
    /// </summary>
    public class LocketBoardlessWindow : Window, INotifyPropertyChanged, ILocketWindow, LOCKet.Event.ILocketEvent
    {
        #region properties
        /// <summary>
        /// Notify property change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify property change
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                // Bindings to IsBusy, SystemType and IsVersion40orAbove refresh through this call;
                // nothing happens when there are no subscribers.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Performs the actual showing for Open, either modal or non-modal.
        /// </summary>
        LocketWindowNative m_window = null;
        public virtual bool IsBusy
        {
            get
            {
                return m_isBusy;
            }
            set
            {
                m_isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Set once a forced close begins and never cleared, so later forced dismissals skip Close.
        /// </summary>
        private bool m_isClosing = false;
        private bool m_isBusy = false;

        public virtual SysType SystemType
        {
            get
            {
                return m_windowType;
            }
            set
            {
                m_windowType = value;
                OnPropertyChanged("SystemType");
            }
        }
        public virtual bool IsVersion40orAbove
        {
            get
            {
                return m_40orAbove;
            }
            set
            {
                m_40orAbove = value;
                OnPropertyChanged("IsVersion40orAbove");
            }
        }
        private SysType m_windowType;
        private bool m_40orAbove;
        #endregion
        #region ILocketWindow Implement
        /// <summary>
        /// Starts false; when true, Open shows the window modally and OnClosing passes forceClose
        /// as true to Dismiss instead of hiding.
        /// </summary>
        bool m_isModel = false;
        public bool IsModel
        {
            get { return m_isModel; }
            set { m_isModel = value; }
        }


        /// <summary>
        /// 窗口名称
        /// </summary>
        string m_windowName;
        public string WindowName
        {
            get { return m_windowName; }
            set { m_windowName = value; }
        }
        /// <summary>
        /// 状态
        /// </summary>
        LocketWindowState m_state = LocketWindowState.Hidden;
        public LocketWindowState State
        {
            get { return m_state; }
            set { m_state = value; }
        }
        /// <summary>
        /// 窗口状态设置为展开，激活
        /// </summary>
        public void SetWindowState(LocketWindowState state)
        {
            State = state;
        }
        /// <summary>
        /// 打开界面
        /// </summary>
        public void Open()
        {
            SetWindowState(LocketWindowState.Active);
            // Invoke runs the show call synchronously on the UI thread, so Open may be called from
            // any thread; State is already Active before it runs.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
              delegate
              {
                  if (IsModel == true)
                  {
                      this.m_window.ShowModel(this);
                  }
                  else
                  {
                      this.m_window.Show(this);
                  }
              }
            ));
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="forceClose"></param>
        public void Dismiss(bool forceClose)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
              delegate
              {
                  if (forceClose == true)
                  {
                      // Close raises Closing, whose handler calls Dismiss again; this flag stops
                      // that re-entrant call from calling Close a second time.
                      if ( !m_isClosing )
                      {
                          m_isClosing = true;
                          Close();
                      }
                  }
                  else
                  {
                      // Hiding keeps the window object and its registration, so Open can show it
                      // again.
                      Hide();
                  }
              }));
        }

        /// <summary>
        /// 订阅系统的Callback回调
        /// </summary>
        public virtual void OnSignedIn()
        {
        }
         /// <summary>
        /// 订阅系统的Callback回调
        /// </summary>
        public virtual void OnSignedOut()
        {
        }
        /// <summary>
        /// 被踢出
        /// </summary>
        public virtual void OnKickOut()
        {
        }

        /// <summary>
        /// 异地登录
        /// </summary>
        /// <param name="device"></param>
        public virtual void OnDistanceSignedIn(string device)
        {
        }
        /// <summary>
        /// 临时密码审批通过
        /// </summary>
        /// <param name="fileid"></param>
        public virtual void OnPassAuthentication(string fileid)
        {
        }

        /// <summary>
        /// 完成初始化
        /// </summary>
        public virtual void OnInitializeCompleted()
        {
        }

        /// <summary>
        /// 文件共享消息
        /// </summary>
        /// <param name="shareItem"></param>
        public virtual void OnReceivedShareFile(Model.LocketShareEvent shareItem)
        {
        }

        /// <summary>
        /// 绑定了云盘
        /// </summary>
        public virtual void OnBindedCloudDisk()
        {
        }
        /// <summary>
        /// 解除绑定
        /// </summary>
        public virtual void OnRemovedCloudDisk()
        {
        }
        #endregion



        #region Contructors
        /// <summary>
        /// 构造
        /// </summary>
        public LocketBoardlessWindow():this("LOCKet",false)
        {
        }

        public LocketBoardlessWindow(string name, bool isModel)
        {
            m_isClosing = false;
            // IsModel starts false here; the name given is also the key under which the window is
            // registered below.
            IsModel = false;
            WindowName = name;
            // Left-button presses anywhere on the window drag it, since it has no title bar.
            this.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            Title = "LOCKet";
            //初始化
            m_window = new LocketWindowNative();
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Every close request, whether from the user or from Close(), goes through OnClosing.
            this.Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
            LocketDataCenter.Instance.WindowMgr.RegisterWindow(name, this);
            
            this.SystemType = LocketDataCenter.Instance.WindowsType;
            var ver = Environment.Version.ToString();
            // Takes the first character of the CLR version; for example "4.0.30319.42000" gives
            // "4", so IsVersion40orAbove becomes true.
            ver = ver.Substring(0, 1);
            if (Convert.ToInt32(ver) >= 4)
                this.IsVersion40orAbove = true;
            else
                this.IsVersion40orAbove = false;
        }
        
        public virtual void SendDesktopMsg(LocketMsgType msgType, string message)
        {
            // Shows a desktop notification through the shared LocketNotification instance;
            // subclasses may override this.
            LocketNotification.Instance.SetCustomMsg(msgType, message);
        }

        public virtual void SignOut()
        {
            LocketNotification.Instance.SendSignOutMsg();
        }
        #endregion


        #region Overrides
        private void OnMouseDown(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (args.ChangedButton == MouseButton.Left)
                {
                    // DragMove throws InvalidOperationException if the left button is no longer
                    // down, and the empty catch ignores that.
                    this.DragMove();
                }
            }
            catch
            {
            }
        }

        public virtual void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The close is cancelled and handed to Dismiss with IsModel as forceClose, so a
            // non-modal window is hidden rather than closed.
            e.Cancel = true;
            Dismiss(IsModel);
        }
        #endregion
        #region WindowEventHandlerFunc
        //窗口单击事件
        #region MyRegion
        /// <summary>
        /// 项目指南按钮鼠标单击的响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAbout(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// 窗口关闭处理函数
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">事件参数</param>
        protected virtual void OnClose(object sender, EventArgs e)
        {
            // Closing through this handler exits the whole program unless a subclass overrides it,
            // as LocketAboutWindow does.
            LocketWindow.ExitApp();
        }
        /// <summary>
        /// 抖动
        /// </summary>
        protected void ShakeWindow()
        {
            double currentLeft = Left;
            double currentTop = Top;
            Random random = new Random();
            // Each of 150 steps shifts Left by a random 0 to 29 pixels, right when the number is
            // even and left when it is odd, then puts it back; for a = 12 the window moves 12
            // pixels right and returns to currentLeft.
            for (int i = 0; i < 150; i++)
            {
                int a = random.Next(30);
                if (a % 2 == 0)
                {
                    Left += a;
                }
                else
                {
                    Left -= a;
                }
                Left = currentLeft;
            }
        }
        #endregion
        #endregion



    }
}
