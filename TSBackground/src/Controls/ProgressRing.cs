using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TSBackground.Controls
{
    /// <summary>
    /// A turning three-quarter arc drawn in the control's Foreground.
    /// </summary>
    public class ProgressRing : Control
    {
        private const double _thickness = 4;
        private readonly RotateTransform _rotation = new RotateTransform();

        static ProgressRing()
        {
            ForegroundProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(Brushes.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));
        }

        public ProgressRing()
        {
            Width = 40;
            Height = 40;
            RenderTransformOrigin = new Point(0.5, 0.5);
            RenderTransform = _rotation;
            Loaded += ProgressRing_Loaded;
        }

        private void ProgressRing_Loaded(object sender, RoutedEventArgs e)
        {
            _rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = (Math.Min(ActualWidth, ActualHeight) - _thickness) / 2;
            if (radius <= 0)
            {
                return;
            }

            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var arc = new PathFigure { StartPoint = new Point(center.X, center.Y - radius) };
            arc.Segments.Add(new ArcSegment(new Point(center.X - radius, center.Y), new Size(radius, radius), 0, true, SweepDirection.Clockwise, true));
            var pen = new Pen(Foreground, _thickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            drawingContext.DrawGeometry(null, pen, new PathGeometry(new[] { arc }));
        }
    }
}
