/*
 * Alert window showing a title, a message and an OK button caption. Pressing Return or the confirm
 * handler sets HasConfirmed to true, and the cancel and close handlers set it to false; each then
 * calls Dismiss(true), so HasConfirmed records which path closed the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using LOCKet.Controls;


namespace LOCKet {
    public partial class LocketAlert : LocketBoardlessWindow {
        public LocketAlert() : base("LocketAlert", true)
        {
            InitializeComponent();
            KeyDown += OnKeyDown;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so InitializeComponent has created okbtn
        /// and AlertTxtBox before they are filled here.
        /// </summary>
        public LocketAlert(string title, string message, string oktext) :this()
        {
            LogTool.Logger.LogFunction();

            this.Title = title;
            this.okbtn.Content = oktext;
            this.SetMessage(message);
        }

        public void SetMessage(string msg) {
            this.AlertTxtBox.Text = msg;
        }

        public bool HasConfirmed { get; set; }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            if ( e.Key == Key.Return ) {
                confirm(null, null);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            this.okbtn.Focus();
        }

        /// <summary>
        /// Delegates to close, so cancelling and closing both leave HasConfirmed false.
        /// </summary>
        private void cancel(object sender, RoutedEventArgs e) {
            close(null, null);
        }

        void confirm(object sender, RoutedEventArgs e) {
            this.HasConfirmed = true;
            this.Dismiss(true);
        }

        void close(object sender, RoutedEventArgs e) {
            this.HasConfirmed = false;
            this.Dismiss(true);
        }
    }
}
