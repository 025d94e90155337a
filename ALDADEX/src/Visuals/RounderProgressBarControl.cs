using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ALDADEX.Visuals
{
    /// <summary>
    /// Round busy indicator: a ring of dots fading along the ring, turned one dot further per
    /// step. It steps by itself while visible; RotateSpinner steps it from a progress callback.
    /// </summary>
    public class RounderProgressBarControl : UserControl
    {
        private const int DotCount = 12;

        private readonly RotateTransform iRotation = new RotateTransform(0, 50, 50);
        private readonly DispatcherTimer iTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };

        public RounderProgressBarControl()
        {
            var ring = new System.Windows.Controls.Canvas { Width = 100, Height = 100, RenderTransform = iRotation };
            for (int i = 0; i < DotCount; i++)
            {
                // The most opaque dot leads, the others trail it anticlockwise.
                double angle = 2 * Math.PI * i / DotCount;
                var dot = new Ellipse { Width = 16, Height = 16, Fill = Brushes.SteelBlue, Opacity = (i + 1.0) / DotCount };
                System.Windows.Controls.Canvas.SetLeft(dot, 42 + 40 * Math.Sin(angle));
                System.Windows.Controls.Canvas.SetTop(dot, 42 - 40 * Math.Cos(angle));
                ring.Children.Add(dot);
            }
            Content = new Viewbox { Child = ring };

            iTimer.Tick += (s, e) => RotateSpinner();
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                    iTimer.Start();
                else
                    iTimer.Stop();
            };
        }

        /// <summary>
        /// Turns the ring clockwise by one dot.
        /// </summary>
        public void RotateSpinner()
        {
            iRotation.Angle = (iRotation.Angle + 360.0 / DotCount) % 360;
        }
    }
}
