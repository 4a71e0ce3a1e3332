/*
 * Content of a taskbar balloon that shows one LocketMessage: its detail as the text, its contact
 * as the title and its event type for the template. The control handles the balloon's closing
 * event itself, so the popup stays open until OnFadeOutCompleted closes it. Hovering resets the
 * taskbar icon's close timer unless closing has already begun.
 */
namespace LOCKet
{
    public partial class LocketAuthoNotifyWindow : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set once closing starts, so a later mouse-over no longer delays it.
        /// </summary>
        private bool isClosing;
        public static readonly System.Windows.DependencyProperty BalloonTextProperty;
        public static readonly System.Windows.DependencyProperty TitleProperty;
        public static readonly System.Windows.DependencyProperty NotifyMsgTypeProperty;
        public string BalloonText
        {
            get
            {
                return (string)this.GetValue(BalloonTextProperty);
            }
            set
            {
                this.SetValue(BalloonTextProperty, value);
            }
        }
        public string Title
        {
            get
            {
                return (string)this.GetValue(TitleProperty);
            }
            set
            {
                this.SetValue(TitleProperty, value);
            }
        }
        public LocketMsgType NotifyMsgType
        {
            get
            {
                return (LocketMsgType)this.GetValue(NotifyMsgTypeProperty);
            }
            set
            {
                this.SetValue(NotifyMsgTypeProperty, value);
            }
        }
        public LocketAuthoNotifyWindow(LocketMessage msg)
        {
            isClosing = false;
            InitializeComponent();
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
            BalloonText = msg.MsgDetail;
            Title = msg.Contact;
            NotifyMsgType = msg.EventType;
        }
        private void OnBalloonClosing(object sender, System.Windows.RoutedEventArgs e)
        {
            // Handling the event stops TaskbarIcon from closing the popup itself; the close is
            // then finished in OnFadeOutCompleted.
            e.Handled = true;
            isClosing = true;
        }
        private void OnGridMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (isClosing)
            {
                return;
            }
            // The control must be shown as a balloon of a TaskbarIcon.
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon s = Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.GetParentTaskbarIcon(this);
            s.ResetBalloonCloseTimer();
        }
        private void OnFadeOutCompleted(object sender, System.EventArgs e)
        {
            // Parent must be the Popup that hosts the balloon, or the cast throws.
            System.Windows.Controls.Primitives.Popup s = (System.Windows.Controls.Primitives.Popup)Parent;
            s.IsOpen = false;
        }
        private void OnCloseButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Hardcodet.Wpf.TaskbarNotification.TaskbarIcon s = Hardcodet.Wpf.TaskbarNotification.TaskbarIcon.GetParentTaskbarIcon(this);
            // CloseBalloon raises the closing event, which then follows the OnBalloonClosing path.
            s.CloseBalloon();
        }
        static LocketAuthoNotifyWindow()
        {
            BalloonTextProperty = System.Windows.DependencyProperty.Register("BalloonText", typeof(string), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(""));
            TitleProperty = System.Windows.DependencyProperty.Register("Title", typeof(string), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(""));
            // These defaults apply until the constructor copies the message: empty text and title,
            // and LKT_GENERAL as the type.
            NotifyMsgTypeProperty = System.Windows.DependencyProperty.Register("NotifyMsgType", typeof(LocketMsgType), typeof(LocketAuthoNotifyWindow), new System.Windows.FrameworkPropertyMetadata(LocketMsgType.LKT_GENERAL));
        }
    }
}
