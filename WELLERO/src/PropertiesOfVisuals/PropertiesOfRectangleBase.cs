using System;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Properties of a shape placed in a box given by its four edges, held in shape coordinates
    /// before any transform. Left may be greater than Right and Top greater than Bottom; the
    /// rectangles below are always normalized.
    /// </summary>
    [Serializable]
    public abstract class PropertiesOfRectangleBase : PropertiesOfVisual
    {
        private Double fLeft;
        private Double fTop;
        private Double fRight;
        private Double fBottom;

        #region Serialization
        /// <summary>
        /// The key names must match those written in GetObjectData.
        /// </summary>
        protected PropertiesOfRectangleBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Left = info.GetDouble("Left");
            Top = info.GetDouble("Top");
            Right = info.GetDouble("Right");
            Bottom = info.GetDouble("Bottom");
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Left", Left);
            info.AddValue("Top", Top);
            info.AddValue("Right", Right);
            info.AddValue("Bottom", Bottom);
        }
        #endregion

        public PropertiesOfRectangleBase()
            : base()
        {
        }
        protected PropertiesOfRectangleBase(Pen pen, Brush brush,
                                            Double left, Double top, Double right, Double bottom,
                                            string shapeName, string groupName, bool visible, int id)
            : base(pen, brush, shapeName, groupName, visible, id)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
        public Double Left
        {
            get
            {
                return fLeft;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("RectangleBase.Left");
                fLeft = value;
            }
        }
        public Double Top
        {
            get
            {
                return fTop;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("RectangleBase.Top");
                fTop = value;
            }
        }
        public Double Right
        {
            get
            {
                return fRight;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("RectangleBase.Right");
                fRight = value;
            }
        }
        public Double Bottom
        {
            get
            {
                return fBottom;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("RectangleBase.Bottom");
                fBottom = value;
            }
        }
        /// <summary>
        /// The box spanned by the two corners; edges (10,20,0,5) give (0,5) with width 10 and
        /// height 15.
        /// </summary>
        [XmlIgnore]
        public Rect Rectangle
        {
            get
            {
                return new Rect(new Point(Left, Top), new Point(Right, Bottom));
            }
        }
        /// <summary>
        /// The box after the transforms; a rotation gives the axis-aligned bounds of the turned
        /// box.
        /// </summary>
        [XmlIgnore]
        public Rect ActualRectangle
        {
            get
            {
                return IsAnyTransformSet ? TransformGroup.TransformBounds(Rectangle) : Rectangle;
            }
        }
        public override Rect BoundingRect
        {
            get
            {
                return Rectangle;
            }
        }
        /// <summary>
        /// Hit test against the transformed box, so p must be in the same coordinates as the
        /// drawing.
        /// </summary>
        public override Boolean Contains(Point p)
        {
            return ActualRectangle.Contains(p);
        }
    }
}
