using System;
using System.Linq;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals.Editable;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Properties of a chain of straight lines through the points, held in shape coordinates
    /// before any transform. A closed polyline is a polygon: its last point joins the first and
    /// the brush fills it; an open one is drawn with the pen only.
    /// </summary>
    [Serializable]
    public class PropertiesOfPolyline : PropertiesOfVisual
    {
        private Point[] fPoints;
        private Boolean fIsClosed;

        #region Serialization
        protected PropertiesOfPolyline(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key names must match those written in GetObjectData.
            Points = (Point[])info.GetValue("Points", typeof(Point[]));
            IsClosed = info.GetBoolean("IsClosed");
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Points", Points);
            info.AddValue("IsClosed", IsClosed);
        }
        #endregion

        public PropertiesOfPolyline()
            : base()
        {
            fPoints = new Point[0];
        }
        public PropertiesOfPolyline(Pen pen, Brush brush, Point[] points, Boolean isClosed, int id)
            : base(pen, brush, null, null, true, id)
        {
            Points = points;
            IsClosed = isClosed;
        }
        public override T CreateVisual<T>()
        {
            // The display-only type is checked first; a T that could take either type receives a
            // DisplayOnlyPolyline. Each visual gets its own copy of the points.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyPolyline)))
            {
                return CompleteVisual(new DisplayOnlyPolyline(Pen, Brush, (Point[])Points.Clone(), IsClosed)) as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditablePolyline)))
            {
                return CompleteVisual(new EditablePolyline(Pen, Brush, (Point[])Points.Clone(), IsClosed)) as T;
            }
            else
            {
                string errMsg = "PropertiesOfPolyline.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            return CloneAsPropertiesOfPolyline();
        }
        public PropertiesOfPolyline CloneAsPropertiesOfPolyline()
        {
            // Pen, brush and the point array are copied, so the clone can be changed on its own; a
            // null pen throws here, while an open polyline may have no brush.
            return CompleteClone(new PropertiesOfPolyline(Pen.CloneCurrentValue(), Brush?.CloneCurrentValue(),
                                                          (Point[])Points.Clone(), IsClosed, ID));
        }
        public override Boolean Contains(Point p)
        {
            // The inside counts only for a closed polyline; the stroke of the actual pen always
            // counts.
            var pg = MakeGeometryFromPoints(ActualPoints, IsClosed);
            return (IsClosed && pg.FillContains(p)) || pg.StrokeContains(ActualPen, p);
        }
        public override Rect BoundingRect
        {
            // The bounds of the untransformed points.
            get
            {
                return MakeGeometryFromPoints(Points, IsClosed).Bounds;
            }
        }
        /// <summary>
        /// The array itself is stored and returned, so writing one of its items changes the shape
        /// without the freeze check.
        /// </summary>
        public Point[] Points
        {
            get
            {
                return fPoints;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Polyline.Points");
                fPoints = value;
            }
        }
        [XmlIgnore]
        public Point[] ActualPoints
        {
            get
            {
                return Points.Select(ToActualPoint).ToArray();
            }
        }
        public Boolean IsClosed
        {
            get
            {
                return fIsClosed;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Polyline.IsClosed");
                fIsClosed = value;
            }
        }
        #region Internal methods
        /// <summary>
        /// One figure from the first point through all others; an empty array gives an empty
        /// geometry.
        /// </summary>
        internal PathGeometry MakeGeometryFromPoints(Point[] points, Boolean isClosed)
        {
            var result = new PathGeometry();
            if (points.Length == 0) return result;
            var pf = new PathFigure() { StartPoint = points[0], IsClosed = isClosed, IsFilled = isClosed };
            pf.Segments.Add(new PolyLineSegment(points.Skip(1), true) { IsSmoothJoin = true });
            result.Figures.Add(pf);
            return result;
        }
        #endregion
    }
}
