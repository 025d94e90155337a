/*
 * Holds the two end points of a line and serializes them through the ISerializable constructor and
 * GetObjectData, after the base class fields. From these points it builds either a display-only or
 * an editable line visual and makes clones. Setters refuse changes while the properties are
 * frozen. Hit tests use the points mapped through ToActualPoint and the actual pen, while
 * BoundingRect uses the raw points.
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
    /// Properties of a straight line between two points, held in shape coordinates before any
    /// transform. Only the pen draws it; the brush is not used.
    /// </summary>
    [Serializable]
    public class PropertiesOfLine : PropertiesOfVisual
    {
        private Point fStartPoint;
        private Point fEndPoint;

        #region Serialization
        /// <summary>
        /// The keys read here must match those written in GetObjectData; a missing key makes
        /// GetValue throw a SerializationException.
        /// </summary>
        protected PropertiesOfLine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            StartPoint = (Point)info.GetValue("StartPoint", typeof(Point));
            EndPoint = (Point)info.GetValue("EndPoint", typeof(Point));
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These key names pair with the deserializing constructor above, so renaming one side
            // breaks reading existing streams.
            info.AddValue("StartPoint", StartPoint);
            info.AddValue("EndPoint", EndPoint);
        }
        #endregion

        public PropertiesOfLine()
            : base()
        {
        }
        /// <summary>
        /// No brush is passed to the base, because only the pen draws a line.
        /// </summary>
        public PropertiesOfLine(Pen pen, Point startPoint, Point endPoint, int id)
            : base(pen, null, null, null, true, id)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }
        public override T CreateVisual<T>()
        {
            // The display-only type is checked first; a T that could take either type receives a
            // DisplayOnlyLine.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyLine)))
            {
                return CompleteVisual(new DisplayOnlyLine(Pen, StartPoint, EndPoint)) as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditableLine)))
            {
                return CompleteVisual(new EditableLine(Pen, StartPoint, EndPoint)) as T;
            }
            else
            {
                // Any other T, for example string, ends here with a plain Exception, not a
                // specific exception type.
                string errMsg = "PropertiesOfLine.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            // Returns the typed clone, so its callers that need a PropertiesOfLine can skip a
            // cast.
            return CloneAsPropertiesOfLine();
        }
        public PropertiesOfLine CloneAsPropertiesOfLine()
        {
            // The pen is cloned; a null pen throws here.
            return CompleteClone(new PropertiesOfLine(Pen.CloneCurrentValue(), StartPoint, EndPoint, ID));
        }
        /// <summary>
        /// A line has no inside, so only a point on the stroke of the actual pen counts.
        /// </summary>
        public override Boolean Contains(Point p)
        {
            return new LineGeometry(ActualStartPoint, ActualEndPoint).StrokeContains(ActualPen, p);
        }
        public override Rect BoundingRect
        {
            get
            {
                // Rect(Point, Point) spans both corners in either order: a start of (4,1) and an
                // end of (0,3) give X=0, Y=1, W=4, H=2. A horizontal line gives zero height, and
                // the pen thickness is not included.
                return new Rect(StartPoint, EndPoint);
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
                // A frozen instance throws before the field is written, so the old point stays.
                if (Freezed) ThrowPropertiesFreezedException("Line.StartPoint");
                fStartPoint = value;
            }
        }
        [XmlIgnore]
        public Point ActualStartPoint
        {
            get
            {
                // Computed on each read from StartPoint, so it follows later changes; XmlIgnore
                // keeps it out of XML output.
                return ToActualPoint(StartPoint);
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
                if (Freezed) ThrowPropertiesFreezedException("Line.EndPoint");
                fEndPoint = value;
            }
        }
        [XmlIgnore]
        public Point ActualEndPoint
        {
            get
            {
                return ToActualPoint(EndPoint);
            }
        }
    }
}
