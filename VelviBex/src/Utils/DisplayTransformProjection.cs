using System.Windows;
using VelviBex.CommonData;

namespace VelviBex.Utils
{
    /// <summary>
    /// Maps drawing units to screen pixels for the current zoom. At zoom 1 a drawing unit is
    /// <see cref="Consts.ConstBaseScale"/> (0.125) pixels, so the whole drawing, whose side is
    /// short.MaxValue units, is 4096 pixels wide.
    /// </summary>
    public class DisplayTransformProjection : NotificationObject
    {
        private double fScale = 1;

        /// <summary>
        /// Zoom factor chosen by the user; 1 is the default view.
        /// </summary>
        public double Scale
        {
            get { return fScale; }
            set
            {
                if (fScale == value) return;
                fScale = value;
                OnPropertyChanged("Scale");
            }
        }

        /// <summary>
        /// Pixels per drawing unit.
        /// </summary>
        public double AsRealScale
        {
            get { return fScale * Consts.ConstBaseScale; }
        }

        /// <summary>
        /// Drawing units per pixel.
        /// </summary>
        public double AsRealInversedScale
        {
            get { return 1 / AsRealScale; }
        }

        /// <summary>
        /// Side of the square drawing in pixels.
        /// </summary>
        public double RealDrawingSize
        {
            get { return short.MaxValue * AsRealScale; }
        }

        /// <summary>
        /// Drawing point to screen point.
        /// </summary>
        public Point TransformByRealScale(Point point)
        {
            return new Point(point.X * AsRealScale, point.Y * AsRealScale);
        }

        /// <summary>
        /// Screen point to drawing point.
        /// </summary>
        public Point TransformByRealInversedScale(Point point)
        {
            return new Point(point.X * AsRealInversedScale, point.Y * AsRealInversedScale);
        }

        /// <summary>
        /// Returns to zoom 1.
        /// </summary>
        public void Clear()
        {
            Scale = 1;
        }
    }
}
