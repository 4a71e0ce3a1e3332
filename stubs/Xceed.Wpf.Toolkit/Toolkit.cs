// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which the package registry does not
// serve here: only the members the program's code and XAML use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
  /// <summary>
  /// A text box that shows its watermark as a tool tip while it holds no text.
  /// </summary>
  public class WatermarkTextBox : TextBox
  {
    public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
      "Watermark", typeof(object), typeof(WatermarkTextBox), new FrameworkPropertyMetadata(null, OnWatermarkChanged));

    public object Watermark
    {
      get { return GetValue(WatermarkProperty); }
      set { SetValue(WatermarkProperty, value); }
    }

    public WatermarkTextBox()
    {
      TextChanged += delegate { ShowWatermark(); };
    }

    private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((WatermarkTextBox)d).ShowWatermark();
    }

    private void ShowWatermark()
    {
      ToolTip = string.IsNullOrEmpty(Text) ? Watermark : null;
    }
  }

  public static class MessageBox
  {
    public static MessageBoxResult Show(string messageText)
    {
      return System.Windows.MessageBox.Show(messageText);
    }
  }
}
