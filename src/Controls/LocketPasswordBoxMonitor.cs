/*
 * Attached properties that let XAML style a PasswordBox by whether it holds text, without exposing
 * the password itself. Turning IsMonitoring on for a PasswordBox subscribes to its PasswordChanged
 * event. Each change writes the new length through SetPasswordLength, which also updates
 * IsPasswordEmpty. ShouldShowWaterMark is only stored; no code here changes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace LOCKet.Controls
{
    public class LocketPasswordBoxMonitor : DependencyObject
    {
        public static readonly DependencyProperty IsMonitoringProperty = DependencyProperty.RegisterAttached
        (
            "IsMonitoring",
            typeof(bool),
            typeof(LocketPasswordBoxMonitor),
            new UIPropertyMetadata
            (
                false,
                OnIsMonitoringChanged
            )
        );

        public static readonly DependencyProperty PasswordLengthProperty = DependencyProperty.RegisterAttached
        (
            "PasswordLength",
            typeof(int),
            typeof(LocketPasswordBoxMonitor),
            new UIPropertyMetadata(0)
        );

        /// <summary>
        /// Defaults to true, matching an empty box before any change arrives.
        /// </summary>
        public static readonly DependencyProperty IsPasswordEmptyProperty = DependencyProperty.RegisterAttached
        (
            "IsPasswordEmpty",
            typeof(bool),
            typeof(LocketPasswordBoxMonitor),
            new UIPropertyMetadata(true)
        );

        public static readonly DependencyProperty ShouldShowWaterMarkProperty = DependencyProperty.RegisterAttached
        (
            "ShouldShowWaterMark",
            typeof(bool),
            typeof(LocketPasswordBoxMonitor),
            new UIPropertyMetadata(true)
        );

        /// <summary>
        /// Instance wrapper over the attached property; it reads and writes this monitor object,
        /// not a PasswordBox.
        /// </summary>
        public bool IsMonitoring
        {
            get { return (bool)GetValue(IsMonitoringProperty); }
            set { SetValue(IsMonitoringProperty, value); }
        }

        public static int GetPasswordLength(DependencyObject obj)
        {
            return (int)obj.GetValue(PasswordLengthProperty);
        }

        /// <summary>
        /// IsPasswordEmpty follows only when the length is set through this method; writing
        /// PasswordLengthProperty directly leaves it unchanged. Example: typing "ab" stores 2 and
        /// false, and clearing the box stores 0 and true.
        /// </summary>
        public static void SetPasswordLength(DependencyObject obj, int value)
        {
            obj.SetValue(PasswordLengthProperty, value);
            if (value > 0)
                SetIsPasswordEmpty(obj, false);
            else
                SetIsPasswordEmpty(obj, true);
        }

        public static bool GetIsPasswordEmpty(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsPasswordEmptyProperty);
        }

        public static void SetIsPasswordEmpty(DependencyObject obj, bool value)
        {
            obj.SetValue(IsPasswordEmptyProperty, value);
        }

        public static bool GetShouldShowWaterMark(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShouldShowWaterMarkProperty);
        }

        public static void SetShouldShowWaterMark(DependencyObject obj, bool value)
        {
            obj.SetValue(ShouldShowWaterMarkProperty, value);
        }

        private static void OnIsMonitoringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;
            // Targets that are not a PasswordBox are ignored.
            if (passwordBox == null)
                return;

            // The callback runs only when the value changes, so setting true twice does not
            // subscribe the handler twice.
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
            else
            {
                passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            }
        }
        static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox == null)
                return;

            // Only the length is stored, so the password text never enters the property system.
            SetPasswordLength(passwordBox, passwordBox.Password.Length);
        }
    }
}
