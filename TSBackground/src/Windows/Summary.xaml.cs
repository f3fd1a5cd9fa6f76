using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace TSBackground.Windows
{
    /// <summary>
    /// The dialog TSBDialog shows: caption, text and one button; with a countdown it closes itself.
    /// </summary>
    public partial class Summary : Window
    {
        private const uint _errorType = 1;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private uint _secondsLeft;

        public Summary(string text, string caption, string buttonText, uint type, uint countDown)
        {
            InitializeComponent();

            Title = caption;
            TbCaption.Text = caption;
            TbText.Text = text;
            BtClose.Content = buttonText;
            if (type == _errorType)
            {
                CaptionBar.Background = Brushes.DarkRed;
            }

            _secondsLeft = countDown;
            if (_secondsLeft > 0)
            {
                TbCountDown.Text = _secondsLeft.ToString();
                _timer.Tick += Timer_Tick;
                _timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            _secondsLeft--;
            TbCountDown.Text = _secondsLeft.ToString();
            if (_secondsLeft == 0)
            {
                Close();
            }
        }

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            _timer.Stop();
            base.OnClosed(e);
        }
    }
}
