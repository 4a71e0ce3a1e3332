/*
 * The About window, registered as "LocketAboutWindow". Its terms link opens in the default
 * browser, and its close handler dismisses only this window instead of exiting the program.
 */
namespace LOCKet
{
    public partial class LocketAboutWindow : LOCKet.Controls.LocketBoardlessWindow
    {
        public LocketAboutWindow() : base("LocketAboutWindow", false)
        {
            InitializeComponent();
        }
        private void OnTermsRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.minelin.example/support/termsOfService");
        }
        protected override void OnClose(object sender, System.EventArgs e)
        {
            Dismiss(true);
        }
    }
}
