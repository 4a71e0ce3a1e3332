/*
 * Done dismisses this window, and its closing override writes false to the tutorial field of the
 * ini settings section.
 */
using System.ComponentModel;
using System.Windows;
using LOCKet.Controls;

namespace LOCKet
{
    /// <summary>
    /// Shown on the first start; once closed it is not shown again.
    /// </summary>
    public partial class LocketTutorial : LocketBoardlessWindow
    {
        public LocketTutorial() : base("LocketTutorial", true)
        {
            InitializeComponent();
        }

        private void OnDone(object sender, RoutedEventArgs e)
        {
            Dismiss(true);
        }

        public override void OnClosing(object sender, CancelEventArgs e)
        {
            // Written before base.OnClosing runs, so the flag is stored even if the close is then
            // cancelled.
            LocketDataCenter.Instance.IniReader.UpdateFieldBoolValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_TUTORIAL, false);
            base.OnClosing(sender, e);
        }
    }
}
