/*
 * Holds the four points of a cubic Bezier shape and turns them into a display-only or editable
 * visual, a hit test and bounds. Each point setter refuses changes once the shape is frozen. The
 * shape is saved by GetObjectData and read back by the protected constructor; both sides use the
 * same four keys and call the base class first for the shared pen and brush values. Hit testing
 * runs on the transformed geometry from MakeActualGeometry, while BoundingRect works on the
 * untransformed points; both build their path through MakeGeometryFromPoints.
 */
using System;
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
    /// Properties of a cubic Bezier curve from StartPoint to EndPoint, bent towards ControlPoint1
    /// near the start and ControlPoint2 near the end, held in shape coordinates before any
    /// transform. The brush fills the area between the curve and its chord.
    /// </summary>
    [Serializable]
    public class PropertiesOfBezier : PropertiesOfVisual
    {
        private Point fStartPoint;
        private Point fEndPoint;
        private Point fControlPoint1;
        private Point fControlPoint2;

        #region Serialization
        protected PropertiesOfBezier(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key names must match those written in GetObjectData.
            StartPoint = (Point)info.GetValue("StartPoint", typeof(Point));
            EndPoint = (Point)info.GetValue("EndPoint", typeof(Point));
            ControlPoint1 = (Point)info.GetValue("ControlPoint1", typeof(Point));
            ControlPoint2 = (Point)info.GetValue("ControlPoint2", typeof(Point));
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base writes its shared values first, which the protected constructor reads back
            // through base(info, context).
            base.GetObjectData(info, context);
            info.AddValue("StartPoint", StartPoint);
            info.AddValue("EndPoint", EndPoint);
            info.AddValue("ControlPoint1", ControlPoint1);
            info.AddValue("ControlPoint2", ControlPoint2);
        }
        #endregion

        /// <summary>
        /// Leaves all four points at the default Point (0,0).
        /// </summary>
        public PropertiesOfBezier()
            : base()
        {
        }
        public PropertiesOfBezier(Pen pen, Brush brush,
                                  Point startPoint, Point endPoint, Point controlPoint1, Point controlPoint2, int id)
            : base(pen, brush, null, null, true, id)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            ControlPoint1 = controlPoint1;
            ControlPoint2 = controlPoint2;
        }
        public override T CreateVisual<T>()
        {
            // The display-only type is checked first; a T that could take either type receives a
            // DisplayOnlyBezier.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyBezier)))
            {
                return CompleteVisual(new DisplayOnlyBezier(Pen, Brush, StartPoint, EndPoint, ControlPoint1, ControlPoint2)) as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditableBezier)))
            {
                return CompleteVisual(new EditableBezier(Pen, Brush, StartPoint, EndPoint, ControlPoint1, ControlPoint2)) as T;
            }
            else
            {
                string errMsg = "PropertiesOfBezier.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                // Reached for a T that neither visual type can be assigned to; a plain Exception
                // is thrown, not a typed one.
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            // Lets callers holding the base type get a full Bezier copy that keeps the same ID.
            return CloneAsPropertiesOfBezier();
        }
        public PropertiesOfBezier CloneAsPropertiesOfBezier()
        {
            // Pen and brush are cloned; a null pen throws here, while the brush may be null.
            return CompleteClone(new PropertiesOfBezier(Pen.CloneCurrentValue(), Brush?.CloneCurrentValue(),
                                                        StartPoint, EndPoint, ControlPoint1, ControlPoint2, ID));
        }
        public override Boolean Contains(Point p)
        {
            // The geometry is in actual (transformed) coordinates, so p must be given in those
            // coordinates too.
            var pg = MakeActualGeometry();
            // FillContains tests the geometry and ignores the brush. For a curve from (0,0) to
            // (100,0) with both control points at (50,100), the curve peaks at y 75, so the point
            // (50,20) hits even when Brush is null.
            return (pg.FillContains(p) || pg.StrokeContains(ActualPen, p));
        }
        public override Rect BoundingRect
        {
            // The bounds of the untransformed curve, which may lie inside those of the control
            // points.
            get
            {
                // For the curve above, the bounds are 100 wide and 75 high, although the control
                // points reach y 100.
                return MakeGeometryFromPoints(StartPoint, EndPoint, ControlPoint1, ControlPoint2).Bounds;
            }
        }
        public Point StartPoint
        {
            get
            {
                return fStartPoint;
            }
            set
            {
                // The check runs before the store, so a frozen shape keeps its old point when the
                // setter throws.
                if (Freezed) ThrowPropertiesFreezedException("Bezier.StartPoint");
                fStartPoint = value;
            }
        }
        public Point EndPoint
        {
            get
            {
                return fEndPoint;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Bezier.EndPoint");
                fEndPoint = value;
            }
        }
        public Point ControlPoint1
        {
            get
            {
                return fControlPoint1;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Bezier.ControlPoint1");
                fControlPoint1 = value;
            }
        }
        public Point ControlPoint2
        {
            get
            {
                return fControlPoint2;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Bezier.ControlPoint2");
                fControlPoint2 = value;
            }
        }
        #region Internal methods
        /// <summary>
        /// The geometry as drawn: the points through TransformGroup when any transform is set.
        /// </summary>
        internal PathGeometry MakeActualGeometry()
        {
            // Each of the four points is mapped on its own. For an affine transform this yields
            // exactly the transformed curve, because a Bezier curve maps onto the curve of its
            // mapped control points.
            return MakeGeometryFromPoints(ToActualPoint(StartPoint), ToActualPoint(EndPoint),
                                          ToActualPoint(ControlPoint1), ToActualPoint(ControlPoint2));
        }
        internal PathGeometry MakeGeometryFromPoints(Point startPoint, Point endPoint, Point controlPoint1, Point controlPoint2)
        {
            // The figure is left open and has a single segment, so the pen strokes only the curve
            // and never the chord.
            var pf = new PathFigure() { StartPoint = startPoint };
            // BezierSegment takes the two control points before the end point, and the last
            // argument (true) makes the segment stroked.
            pf.Segments.Add(new BezierSegment(controlPoint1, controlPoint2, endPoint, true));
            var result = new PathGeometry();
            result.Figures.Add(pf);
            return result;
        }
        #endregion
    }
}
