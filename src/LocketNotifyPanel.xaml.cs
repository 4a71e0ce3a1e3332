/*
 * Backs a balloon shown through the taskbar icon library: text, title and message type are
 * dependency properties for the XAML to bind, and the type is fixed at construction. When the icon
 * starts closing the balloon, the panel marks the event handled; the popup is closed in
 * OnFadeOutCompleted, and the close button asks the owning taskbar icon to close the balloon.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LOCKet
{
    /// <summary>
    /// Interaction logic for LocketNotifyPanel.xaml
    /// </summary>
    public partial class LocketNotifyPanel : System.Windows.Controls.UserControl
    {
		public static readonly DependencyProperty BalloonTextProperty = DependencyProperty.Register("BalloonText", typeof(string), typeof(LocketNotifyPanel),
				new FrameworkPropertyMetadata(""));

		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(LocketNotifyPanel),
				new FrameworkPropertyMetadata(""));

		public static readonly DependencyProperty NotifyMsgTypeProperty = DependencyProperty.Register("NotifyMsgType", typeof(LocketMsgType),
			   typeof(LocketNotifyPanel),
			   new FrameworkPropertyMetadata(LocketMsgType.LKT_GENERAL));


		public string BalloonText
		{
			get { return (string)GetValue(BalloonTextProperty); }
			set { SetValue(BalloonTextProperty, value); }
		}

		/// <summary>
		/// Retrieves or sets the Title property which shows a headline above the content
		/// text.
		/// </summary>
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the notification message type of this balloon tip.
		/// </summary>
		public LocketMsgType NotifyMsgType
		{
			get { return (LocketMsgType)GetValue(NotifyMsgTypeProperty); }
			set { SetValue(NotifyMsgTypeProperty, value); }
		}

		private bool _isClosing;
        public LocketNotifyPanel(LocketMsgType type)
        {
            _isClosing = false;
            InitializeComponent();
            // Handling this routed event stops the taskbar icon from closing the popup itself,
            // which leaves that to OnFadeOutCompleted.
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
            // Set after InitializeComponent, so it replaces the LKT_GENERAL default once the XAML
            // is loaded.
            NotifyMsgType = type;
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _isClosing = true;
        }

        private void OnBalloonContentMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The control must sit directly in a Popup; any other parent makes this cast throw.
            var popup = (Popup)this.Parent;
            popup.IsOpen = false;
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            var taskbar = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbar.CloseBalloon();
        }
    }
}
