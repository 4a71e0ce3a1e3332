// Stand-in for the WPF NotifyIcon library (Hardcodet.Wpf.TaskbarNotification), which the package
// registry does not serve here: only the members the program's code and XAML use. The tray icon
// itself is the Windows Forms NotifyIcon; custom balloons are shown in a Popup.
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
  public class TaskbarIcon : FrameworkElement, IDisposable
  {
    public static readonly RoutedEvent BalloonShowingEvent = EventManager.RegisterRoutedEvent(
      "BalloonShowing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
    public static readonly RoutedEvent BalloonClosingEvent = EventManager.RegisterRoutedEvent(
      "BalloonClosing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));
    public static readonly DependencyProperty ParentTaskbarIconProperty = DependencyProperty.RegisterAttached(
      "ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));
    public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
      "IconSource", typeof(ImageSource), typeof(TaskbarIcon), new FrameworkPropertyMetadata(null, OnIconSourceChanged));
    public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
      "ToolTipText", typeof(string), typeof(TaskbarIcon), new FrameworkPropertyMetadata(string.Empty, OnToolTipTextChanged));
    public static readonly DependencyProperty LeftClickCommandProperty = DependencyProperty.Register(
      "LeftClickCommand", typeof(ICommand), typeof(TaskbarIcon));

    private readonly Forms.NotifyIcon m_tray;
    private Popup m_balloon;
    private DispatcherTimer m_closeTimer;

    public TaskbarIcon()
    {
      m_tray = new Forms.NotifyIcon { Icon = SystemIcons.Application, Visible = true };
      m_tray.MouseClick += OnTrayClick;
      SetParentTaskbarIcon(this, this);
    }

    public ImageSource IconSource
    {
      get { return (ImageSource)GetValue(IconSourceProperty); }
      set { SetValue(IconSourceProperty, value); }
    }

    public string ToolTipText
    {
      get { return (string)GetValue(ToolTipTextProperty); }
      set { SetValue(ToolTipTextProperty, value); }
    }

    public ICommand LeftClickCommand
    {
      get { return (ICommand)GetValue(LeftClickCommandProperty); }
      set { SetValue(LeftClickCommandProperty, value); }
    }

    public static void AddBalloonClosingHandler(DependencyObject element, RoutedEventHandler handler)
    {
      ((UIElement)element).AddHandler(BalloonClosingEvent, handler);
    }

    public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
    {
      return (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);
    }

    public static void SetParentTaskbarIcon(DependencyObject element, TaskbarIcon value)
    {
      element.SetValue(ParentTaskbarIconProperty, value);
    }

    /// <summary>
    /// Shows the balloon at the bottom right of the work area; it closes after the timeout.
    /// </summary>
    public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
    {
      CloseBalloon();
      SetParentTaskbarIcon(balloon, this);
      balloon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
      Rect area = SystemParameters.WorkArea;
      // The popup goes to the bottom right corner of the work area, while the library places a
      // custom balloon at a point it reads from the taskbar's notification area.
      m_balloon = new Popup {
        Child = balloon, PopupAnimation = animation, AllowsTransparency = true, StaysOpen = true,
        Placement = PlacementMode.AbsolutePoint,
        HorizontalOffset = area.Right - balloon.DesiredSize.Width,
        VerticalOffset = area.Bottom - balloon.DesiredSize.Height
      };
      m_balloon.IsOpen = true;
      balloon.RaiseEvent(new RoutedEventArgs(BalloonShowingEvent));
      if (timeout.HasValue) {
        m_closeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
        m_closeTimer.Tick += delegate { CloseBalloon(); };
        m_closeTimer.Start();
      }
    }

    public void ResetBalloonCloseTimer()
    {
      if (null == m_closeTimer) return;
      m_closeTimer.Stop();
      m_closeTimer.Start();
    }

    /// <summary>
    /// Raises BalloonClosing on the balloon; a balloon that handles it closes its popup itself.
    /// </summary>
    public void CloseBalloon()
    {
      if (null != m_closeTimer) m_closeTimer.Stop();
      m_closeTimer = null;
      Popup popup = m_balloon;
      m_balloon = null;
      if (null == popup) return;
      RoutedEventArgs args = new RoutedEventArgs(BalloonClosingEvent);
      if (null != popup.Child) popup.Child.RaiseEvent(args);
      if (!args.Handled) popup.IsOpen = false;
    }

    public void Dispose()
    {
      CloseBalloon();
      m_tray.Visible = false;
      m_tray.Dispose();
    }

    private void OnTrayClick(object sender, Forms.MouseEventArgs e)
    {
      // Any button but the left one opens the context menu here, the middle one included, and the
      // command runs at once with a null parameter. The library opens the menu on a right click by
      // default, passes LeftClickCommandParameter, and holds LeftClickCommand back for the
      // double-click time unless NoLeftClickDelay is set.
      if (Forms.MouseButtons.Left == e.Button) {
        ICommand command = LeftClickCommand;
        if (null != command && command.CanExecute(null)) command.Execute(null);
      } else if (null != ContextMenu) {
        ContextMenu.DataContext = DataContext;
        ContextMenu.IsOpen = true;
      }
    }

    private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      BitmapSource source = e.NewValue as BitmapSource;
      if (null == source) return;
      PngBitmapEncoder encoder = new PngBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(source));
      using (MemoryStream stream = new MemoryStream()) {
        encoder.Save(stream);
        using (Bitmap bitmap = new Bitmap(stream))
          ((TaskbarIcon)d).m_tray.Icon = Icon.FromHandle(bitmap.GetHicon());
      }
    }

    private static void OnToolTipTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      string text = (string)e.NewValue ?? string.Empty;
      ((TaskbarIcon)d).m_tray.Text = text.Length > 63 ? text.Substring(0, 63) : text;
    }
  }
}
