/*
 * Shows a drop-down of matching suggestions under a text box as the user types, optionally after a
 * delay. The TextChanged handler either filters at once or restarts a timer. The timer's Elapsed
 * handler runs on a pool thread, stops the timer and posts the filtering back to the dispatcher.
 * Filtering rebuilds the combo box's items from entries whose keywords start with the typed text,
 * and choosing an item writes its text back into the box. A one-shot flag, shared by the Text
 * setter, the selection handler and TextChanged, keeps those writes from starting a new search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Timers;
using Xceed.Wpf.Toolkit;

namespace LOCKet.Controls
{
    /// <summary>
    /// A Textbox that will popup a list of items below to select
    /// </summary>
    public partial class LocketAutoTextBox : Canvas
    {
        /// <summary>
        /// Holds the combo box and text box as this panel's own visual children, and their order
        /// here is their drawing order.
        /// </summary>
        private VisualCollection _children;
        private WatermarkTextBox _txtBox;
        private ComboBox _comboxBox;
        /// <summary>
        /// Candidate entries filled through AddItem and ClearItem; they are never shown directly,
        /// only scanned when filtering.
        /// </summary>
        private ObservableCollection<LocketAutoCompleteEntry> _itemsSource;
        private System.Timers.Timer _timer;
        /// <summary>
        /// One-shot flag, set just before the code itself writes new text to the text box, so that
        /// the following TextChanged is swallowed and cleared instead of reopening the list.
        /// </summary>
        private bool _bTextChanged = false;
        /// <summary>
        /// Milliseconds to wait after a keystroke before filtering; zero or less filters on every
        /// change without the timer.
        /// </summary>
        private int _iDelayTime = 0;
        private int _iThreshold = 2; //To active itemsource, owered than threshold character will not display item source.

        public LocketAutoTextBox()
        {

            _children = new VisualCollection(this);

            InitializeComponent();
            _itemsSource = new ObservableCollection<LocketAutoCompleteEntry>();
            _iThreshold = 2;
            _timer = new System.Timers.Timer();
            // Elapsed is raised on a thread-pool thread, not the UI thread, so the handler must go
            // through the dispatcher before touching the controls.
            _timer.Elapsed += new ElapsedEventHandler(OnInputTimerFired);
            _comboxBox = new ComboBox();
            _comboxBox.IsSynchronizedWithCurrentItem = true;
            _comboxBox.IsTabStop = false;
            _comboxBox.SelectionChanged += new SelectionChangedEventHandler(_comboxBox_OnSelectionChanged);
            _comboxBox.BorderThickness = new System.Windows.Thickness(0);
            _txtBox = new WatermarkTextBox();
            _txtBox.TextChanged += new TextChangedEventHandler(_txtBox_OnTextChanged);
            _txtBox.VerticalContentAlignment = VerticalAlignment.Stretch;
            _txtBox.BorderThickness = new System.Windows.Thickness(0);
            _txtBox.FontFamily = new FontFamily("微软雅黑");
            _txtBox.FontSize = 14;
            // The combo box is added before the text box, so the text box is drawn over it at the
            // same size and only the combo's drop-down shows below.
            _children.Add(_comboxBox);
            _children.Add(_txtBox);
        }

        public String Text
        {
            get
            {
                return _txtBox.Text;
            }

            set
            {
                _bTextChanged = _txtBox.Text != (value ?? string.Empty);
                _txtBox.Text = value;
            }
        }

        public int DelayTime
        {
            get { return _iDelayTime; }
            set { _iDelayTime = value; }
        }

        public int Threshold
        {
            get { return _iThreshold; }
            set { _iThreshold = value; }
        }

        public void AddItem(LocketAutoCompleteEntry entry)
        {
            _itemsSource.Add(entry);
        }

        public void ClearItem()
        {
            _itemsSource.Clear();
        }

        void _comboxBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the items while filtering can raise this with nothing selected, and that
            // case writes nothing.
            if (null == _comboxBox.SelectedItem)
                return;
            _bTextChanged = true;
            // Items are always ComboBoxItems whose Content is the entry's ToString text, so this
            // copies that display text into the box.
            ComboBoxItem item = (ComboBoxItem)_comboxBox.SelectedItem;
            _txtBox.Text = item.Content.ToString();
        }

        private void ShowItemList()
        {
            try
            {
                _comboxBox.Items.Clear();
                // Example with threshold 2: typing "a" closes the list, while typing "ab" lists an
                // entry with the keyword "Abby", because the prefix compare ignores case under the
                // current culture.
                if (_txtBox.Text.Length >= _iThreshold)
                {
                    foreach (LocketAutoCompleteEntry entry in _itemsSource)
                    {
                        foreach (string keyword in entry.KeywordStrings)
                        {
                            if (keyword.StartsWith(_txtBox.Text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Content = entry.ToString();
                                _comboxBox.Items.Add(item);
                                // Stops at the first matching keyword, so each entry is listed at
                                // most once however many of its keywords match.
                                break;
                            }
                        }
                    }
                    //If there's no item inside, dont popup the combox
                    if (_comboxBox.HasItems)
                        _comboxBox.IsDropDownOpen = true;
                    else
                        _comboxBox.IsDropDownOpen = false;
                }
                else
                {
                    _comboxBox.IsDropDownOpen = false;
                }
            }
            catch
            {
                
            }
        }

        void OnInputTimerFired(object sender, ElapsedEventArgs e)
        {
            // The timer repeats by default, so stopping it here makes each start fire only once.
            _timer.Stop();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TimerDelegate(ShowItemList));
        }

        private delegate void TimerDelegate();

        void _txtBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bTextChanged == true)
            {
                _bTextChanged = false;
                return;
            }
            // Setting Interval on a running timer restarts its count, so with DelayTime 300 and
            // keys at 0 and 200 ms the list is built once, at about 500 ms.
            if (_iDelayTime > 0)
            {
                _timer.Interval = _iDelayTime;

                _timer.Start();
            }
            else
                ShowItemList();
        }

        /// <summary>
        /// Both controls get the full area so they overlap; the base Canvas pass arranges only its
        /// Children collection, which does not hold these two.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            _txtBox.Arrange(new System.Windows.Rect(arrangeSize));
            _comboxBox.Arrange(new System.Windows.Rect(arrangeSize));
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// Only the two controls in _children make up the visual tree, so index runs from 0 to
        /// VisualChildrenCount minus one.
        /// </summary>
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            return _children[index];
        }

        protected override int VisualChildrenCount
        {
            get { return _children.Count; }
        }

        public void SetWaterMark(String mark)
        {
            _txtBox.Watermark = mark;
        }

        /// <summary>
        /// Get content of the textcontrol
        /// </summary>
        /// <returns></returns>
        public String GetText()
        {
            return _txtBox.Text;
        }
    }
}
