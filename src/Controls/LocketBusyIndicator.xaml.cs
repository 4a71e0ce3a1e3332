/*
 * User control for a busy indicator that exposes a string Color dependency property, which markup
 * can set or bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace LOCKet.Controls
{
    public partial class LocketBusyIndicator : UserControl
    {
        public static readonly DependencyProperty ColorProperty;

        public string Color
        {
            get
            {
                return (string)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }
        public LocketBusyIndicator()
        {
            InitializeComponent();
        }

        static LocketBusyIndicator()
        {
            // The default value "Gray" applies to any instance whose Color is never set.
            ColorProperty = DependencyProperty.Register("Color", typeof(string), typeof(LocketBusyIndicator), new FrameworkPropertyMetadata("Gray"));
        }
    }
}
