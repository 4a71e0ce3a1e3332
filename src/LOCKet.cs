namespace LOCKet
{
    public partial class LocketAboutWindow : LOCKet.Controls.LocketBoardlessWindow
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LocketAboutWindow() : base("LocketAboutWindow", false)
        {
            InitializeComponent();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnTermsRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            string s = "https://www.minelin.example/support/termsOfService";
            System.Diagnostics.Process.Start(s);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnClose(object sender, System.EventArgs e)
        {
            Dismiss(true);
        }
    }
}
namespace LOCKet
{
    public partial class LocketAuthoNotifyWindow : System.Windows.Controls.UserControl
    {
        private bool isClosing;
        public static readonly System.Windows.DependencyProperty BalloonTextProperty;
        public static readonly System.Windows.DependencyProperty TitleProperty;
        public static readonly System.Windows.DependencyProperty NotifyMsgTypeProperty;
        public string BalloonText
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (string)this.GetValue(BalloonTextProperty);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.SetValue(BalloonTextProperty, value);
            }
        }
        public string Title
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (string)this.GetValue(TitleProperty);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.SetValue(TitleProperty, value);
            }
        }
        public LocketMsgType NotifyMsgType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (LocketMsgType)this.GetValue(NotifyMsgTypeProperty);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.SetValue(NotifyMsgTypeProperty, value);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LocketAuthoNotifyWindow(LocketMessage msg)
        {
            isClosing = false;
            InitializeComponent();
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
            BalloonText = msg.MsgDetail;
            Title = msg.Contact;
            NotifyMsgType = msg.EventType;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBalloonClosing(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
            isClosing = true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGridMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isClosing)
            {
                return;
            }
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon s = Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.GetParentTaskbarIcon(this);
            s.ResetBalloonCloseTimer();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnFadeOutCompleted(object sender, System.EventArgs e)
        {
            System.Windows.Controls.Primitives.Popup s = (System.Windows.Controls.Primitives.Popup)Parent;
            s.IsOpen = false;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon s = Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.GetParentTaskbarIcon(this);
            s.CloseBalloon();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static LocketAuthoNotifyWindow()
        {
            BalloonTextProperty = System.Windows.DependencyProperty.Register("BalloonText", typeof(string), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(""));
            TitleProperty = System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(""));
            NotifyMsgTypeProperty = System.Windows.DependencyProperty.Register("NotifyMsgType", typeof(LocketMsgType), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(LocketMsgType.LKT_GENERAL));
        }
    }
}
