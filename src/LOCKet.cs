namespace LOCKet
{
    public class LocketAboutWindow : LOCKet.Controls.LocketBoardlessWindow, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Documents.Hyperlink signupHyper;
        private bool _contentLoaded;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LocketAboutWindow()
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
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri e = new System.Uri("/LOCKet;component/view/locketabout.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, e);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                {
                    ((System.Windows.Controls.Button)target).Click += OnClose;
                    return;
                }
                case 2:
                {
                    signupHyper = (System.Windows.Documents.Hyperlink)target;
                    signupHyper.RequestNavigate += OnTermsRequestNavigate;
                    return;
                }
                default:
                {
                    _contentLoaded = true;
                    return;
                }
            }
        }
    }
}
namespace LOCKet
{
    public class LocketAuthoNotifyWindow : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private bool isClosing;
        public static readonly System.Windows.DependencyProperty BalloonTextProperty;
        public static readonly System.Windows.DependencyProperty TitleProperty;
        public static readonly System.Windows.DependencyProperty NotifyMsgTypeProperty;
        internal LocketAuthoNotifyWindow me;
        internal System.Windows.Media.Animation.BeginStoryboard FadeIn_BeginStoryboard;
        internal System.Windows.Media.Animation.BeginStoryboard HighlightCloseButton_BeginStoryboard;
        internal System.Windows.Media.Animation.BeginStoryboard FadeCloseButton_BeginStoryboard;
        internal System.Windows.Media.Animation.BeginStoryboard FadeBack_BeginStoryboard1;
        internal System.Windows.Media.Animation.BeginStoryboard FadeOut_BeginStoryboard;
        internal System.Windows.Controls.Grid grid;
        internal System.Windows.Controls.Button imgClose;
        private bool _contentLoaded;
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
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri e = new System.Uri("/LOCKet;component/view/locketauthonotifywindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, e);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                {
                    me = (LocketAuthoNotifyWindow)target;
                    return;
                }
                case 2:
                {
                    ((System.Windows.Media.Animation.Storyboard)target).Completed += OnFadeOutCompleted;
                    return;
                }
                case 3:
                {
                    FadeIn_BeginStoryboard = (System.Windows.Media.Animation.BeginStoryboard)target;
                    return;
                }
                case 4:
                {
                    HighlightCloseButton_BeginStoryboard = (System.Windows.Media.Animation.BeginStoryboard)target;
                    return;
                }
                case 5:
                {
                    FadeCloseButton_BeginStoryboard = (System.Windows.Media.Animation.BeginStoryboard)target;
                    return;
                }
                case 6:
                {
                    FadeBack_BeginStoryboard1 = (System.Windows.Media.Animation.BeginStoryboard)target;
                    return;
                }
                case 7:
                {
                    FadeOut_BeginStoryboard = (System.Windows.Media.Animation.BeginStoryboard)target;
                    return;
                }
                case 8:
                {
                    grid = (System.Windows.Controls.Grid)target;
                    grid.MouseEnter += OnGridMouseEnter;
                    return;
                }
                case 9:
                {
                    imgClose = (System.Windows.Controls.Button)target;
                    imgClose.Click += OnCloseButtonClick;
                    return;
                }
                default:
                {
                    _contentLoaded = true;
                    return;
                }
            }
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
