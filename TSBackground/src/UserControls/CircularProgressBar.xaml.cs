using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TSBackground.UserControls
{
    /// <summary>
    /// A turning ring of segments drawn in SegmentColor.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public static readonly DependencyProperty SegmentColorProperty = DependencyProperty.Register("SegmentColor", typeof(Brush), typeof(CircularProgressBar), new PropertyMetadata(Brushes.SteelBlue));

        public Brush SegmentColor
        {
            get { return (Brush)GetValue(SegmentColorProperty); }
            set { SetValue(SegmentColorProperty, value); }
        }

        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
