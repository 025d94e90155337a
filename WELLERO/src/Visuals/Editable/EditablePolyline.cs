using System.Linq;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// An editable polyline or polygon; handle n is point n, so the last handle is the point most
    /// recently added.
    /// </summary>
    public class EditablePolyline : EditableVisual
    {
        public EditablePolyline(Pen pen, Brush brush, Point[] points, bool isClosed)
            : base(new PropertiesOfPolyline(pen, brush, points, isClosed, 0))
        {
        }

        public new PropertiesOfPolyline Properties
        {
            get
            {
                return (PropertiesOfPolyline)base.Properties;
            }
        }

        public override int HandleCount
        {
            get
            {
                return Properties.Points.Length;
            }
        }

        public override Point GetHandle(int handleNumber)
        {
            return Properties.Points[handleNumber - 1];
        }

        /// <summary>
        /// Appends point after the last one and redraws.
        /// </summary>
        public void AddPoint(Point point)
        {
            Properties.Points = Properties.Points.Concat(new[] { point }).ToArray();
            Redraw();
        }

        protected override void SetHandle(Point point, int handleNumber)
        {
            Properties.Points[handleNumber - 1] = point;
        }

        protected override void Draw(DrawingContext dc)
        {
            DisplayOnlyPolyline.DrawShape(dc, Properties);
        }
    }
}
