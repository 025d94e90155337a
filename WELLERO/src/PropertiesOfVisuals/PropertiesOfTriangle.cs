/*
 * Holds the settings for a triangle given by three corner points, with pen, brush, names,
 * visibility and transforms kept by the base class. The points take part in binary serialization
 * next to the base data, and CreateVisual builds a display-only or an editable triangle from them.
 * Hit testing in Contains builds a closed path through the transformed points and accepts a point
 * inside the fill or on the stroke, while BoundingRect uses the untransformed points. UpdatePoints
 * reads the corners back from a path geometry laid out the way MakeGeometryFromPoints builds one.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Media;

using Utils;
using Utils.Localisation;
using Utils.IO;
using log4net;

using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals.Editable;

namespace WELLERO.PropertiesOfVisuals
{
    [Serializable]
    public class PropertiesOfTriangle : PropertiesOfVisual
    {
        private Point fPoint1;
        private Point fPoint2;
        private Point fPoint3;

        #region Serialization
        protected PropertiesOfTriangle(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Points are read back by the keys GetObjectData writes and unboxed from object, so
            // the stored values must be Points.
            Point1 = (Point)info.GetValue("Point1", typeof(Point));
            Point2 = (Point)info.GetValue("Point2", typeof(Point));
            Point3 = (Point)info.GetValue("Point3", typeof(Point));
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Point1", Point1);
            info.AddValue("Point2", Point2);
            info.AddValue("Point3", Point3);
        }
        #endregion

        public PropertiesOfTriangle()
            : base()
        {
        }
        public PropertiesOfTriangle(Pen pen, Brush brush,
                                    Point point1, Point point2, Point point3, int id)
            : this(pen, brush,
                   point1, point2, point3, null, null, true, id)
        {
        }
        public PropertiesOfTriangle(Pen pen, Brush brush,
                                    Point point1, Point point2, Point point3, string shapeName, string groupName, bool visible, int id)
            : base(pen, brush, shapeName, groupName, visible, id)
        {
            Point1 = point1;
            Point2 = point2;
            Point3 = point3;
        }
        public override T CreateVisual<T>()
        {
            string errMsg;
            // The display-only type is tested first, so a T that accepts both triangle kinds
            // receives the display-only one.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyTriangle)))
            {
                var result = new DisplayOnlyTriangle(Pen, Brush,
                                                     Point1, Point2, Point3, ShapeName, GroupName, Visible);

                result.Properties.Scale = Scale;
                result.Properties.TranslateVector = TranslateVector;
                result.Properties.SetRotate(RotateAngle, RotateOrigin);
                result.Properties.SetMirror(MirrorType, MirrorOrigin);
                result.Properties.IsAntiAliased = IsAntiAliased;
                result.Properties.SharedBrushName = SharedBrushName;
                result.Properties.SharedPenName = SharedPenName;
                result.RefreshDrawing(false);
                return result as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditableTriangle)))
            {
                var result = new EditableTriangle(Pen, Brush,
                                                  Point1, Point2, Point3, ShapeName, GroupName, Visible);

                result.Properties.Scale = Scale;
                result.Properties.TranslateVector = TranslateVector;
                result.Properties.SetRotate(RotateAngle, RotateOrigin);
                result.Properties.SetMirror(MirrorType, MirrorOrigin);
                result.Properties.IsAntiAliased = IsAntiAliased;
                result.Properties.SharedBrushName = SharedBrushName;
                result.Properties.SharedPenName = SharedPenName;
                result.RefreshDrawing(false);
                return result as T;
            }
            else
            {
                errMsg = "PropertiesOfTriangle.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            return CloneAsPropertiesOfTriangle();
        }
        public override Boolean Contains(Point p)
        {
            // Actual points are used, so p must be given in the same transformed coordinates the
            // triangle is drawn in.
            var pg = MakeGeometryFromPoints(ActualPoint1, ActualPoint2, ActualPoint3);
            // A point counts as inside when it lies in the filled area or on the outline drawn
            // with ActualPen, so a point on a thick border also hits.
            return (pg.FillContains(p) || pg.StrokeContains(ActualPen, p));
        }
        public override Rect BoundingRect
        {
            get
            {
                // Uses the stored points without transforms: corners (0,0), (4,1) and (2,5) give
                // left 0, right 4, top 0 and bottom 5, so Rect(0, 0, 4, 5).
                var left = MinHelper(Point1.X, Point2.X, Point3.X);
                var right = MaxHelper(Point1.X, Point2.X, Point3.X);
                var top = MinHelper(Point1.Y, Point2.Y, Point3.Y);
                var bottom = MaxHelper(Point1.Y, Point2.Y, Point3.Y);
                return new Rect(left, top, right - left, bottom - top);
            }
        }
        public PropertiesOfTriangle CloneAsPropertiesOfTriangle()
        {
            // Both Pen and Brush must be non-null because their current values are cloned; Points
            // are value types, so the copy holds its own corners.
            var result = new PropertiesOfTriangle(Pen.CloneCurrentValue(), Brush.CloneCurrentValue(), 
                                                  Point1, Point2, Point3, ShapeName, GroupName, Visible, ID);
            result.Scale = this.Scale;
            result.TranslateVector = this.TranslateVector;
            result.SetRotate(RotateAngle, this.RotateOrigin);
            result.SetMirror(this.MirrorType, this.MirrorOrigin);
            result.IsAntiAliased = this.IsAntiAliased;
            result.SharedBrushName = this.SharedBrushName;
            result.SharedPenName = this.SharedPenName;
            // Copied after all other values, so a frozen source yields a frozen copy.
            result.Freezed = this.Freezed;
            return result;
        }
        /// <summary>
        /// Expects the first figure's start point followed by two LineSegments, as
        /// MakeGeometryFromPoints produces; any other segment type fails the cast and fewer
        /// segments throw on the index.
        /// </summary>
        public void UpdatePoints(PathGeometry pg)
        {
            Point1 = pg.Figures[0].StartPoint;
            Point2 = ((LineSegment)pg.Figures[0].Segments[0]).Point;
            Point3 = ((LineSegment)pg.Figures[0].Segments[1]).Point;
        }
        public Point Point1
        {
            get
            {
                return fPoint1;
            }
            set
            {
                // Assigning while Freezed is set goes to ThrowPropertiesFreezedException; Point2
                // and Point3 follow the same rule.
                if (Freezed) ThrowPropertiesFreezedException("Triangle.Point1");
                fPoint1 = value;
            }
        }
        /// <summary>
        /// Derived from Point1 and the current transforms, so it is left out of XML.
        /// </summary>
        [XmlIgnore]
        public Point ActualPoint1
        {
            get
            {
                // With no transform set the stored point is returned as is; otherwise
                // TransformGroup maps it.
                return IsAnyTransformSet ? this.TransformGroup.Transform(Point1) : Point1;
            }
        }
        public Point Point2
        {
            get
            {
                return fPoint2;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Triangle.Point2");
                fPoint2 = value;
            }
        }
        [XmlIgnore]
        public Point ActualPoint2
        {
            get
            {
                return IsAnyTransformSet ? this.TransformGroup.Transform(Point2) : Point2;
            }
        }
        public Point Point3
        {
            get
            {
                return fPoint3;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Triangle.Point3");
                fPoint3 = value;
            }
        }
        [XmlIgnore]
        public Point ActualPoint3
        {
            get
            {
                return IsAnyTransformSet ? this.TransformGroup.Transform(Point3) : Point3;
            }
        }
        #region Internal methods
        internal PathGeometry MakeGeometryFromPoints(Point point1, Point point2, Point point3)
        {
            // The figure starts at the first corner and adds one straight, stroked segment to each
            // of the other corners.
            var pf = new PathFigure() { StartPoint = point1 };
            var ls = new LineSegment(point2, true) { IsSmoothJoin = true };
            pf.Segments.Add(ls);
            ls = new LineSegment(point3, true) { IsSmoothJoin = true };
            pf.Segments.Add(ls);
            // Closing the figure adds the third side from point3 back to point1, so StrokeContains
            // also tests along that edge.
            pf.IsClosed = true;
            var result = new PathGeometry() { FillRule = FillRule.EvenOdd };
            result.Figures.Add(pf);
            return result;
        }
        /// <summary>
        /// For example the values 3, -1 and 2 give -1, while MaxHelper gives 3 for the same values.
        /// </summary>
        private Double MinHelper(Double v1, Double v2, Double v3)
        {
            return Math.Min(Math.Min(v1, v2), v3);
        }
        private Double MaxHelper(Double v1, Double v2, Double v3)
        {
            return Math.Max(Math.Max(v1, v2), v3);
        }
        #endregion
    }
}
