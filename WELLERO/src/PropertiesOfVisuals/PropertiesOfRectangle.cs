/*
 * Holds the settings for a rectangle with rounded corners: pen, brush, bounds, the two corner
 * radii, names, visibility and an id, with the remaining layout and transform settings in the base
 * class. Binary serialization goes through the protected constructor and GetObjectData, which add
 * the two radii to whatever the base class stores. CreateVisual builds either a display-only or an
 * editable rectangle from these settings, copying transform and shared names before drawing. Clone
 * gives the copy its own pen and brush clones, and the Actual radius properties return the radii
 * after scaling.
 */
using System;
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
    public class PropertiesOfRectangle : PropertiesOfRectangleBase
    {
        private Double fRadiusX;
        private Double fRadiusY;

        #region Serialization
        /// <summary>
        /// Deserialization constructor: the base restores its own values first, then the radii are
        /// read under the same keys GetObjectData writes, so both key names must stay in step.
        /// </summary>
        protected PropertiesOfRectangle(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            RadiusX = info.GetDouble("RadiusX");
            RadiusY = info.GetDouble("RadiusY");
        }
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written before the radii; renaming these keys would leave previously
            // stored data unreadable by the constructor above.
            base.GetObjectData(info, context);
            info.AddValue("RadiusX", RadiusX);
            info.AddValue("RadiusY", RadiusY);
        }
        #endregion

        public PropertiesOfRectangle()
            : base()
        {
        }
        public PropertiesOfRectangle(Pen pen, Brush brush,
                                     Double left, Double top, Double right, Double bottom,
                                     Double radiusX, Double radiusY, int id)
            : this(pen, brush,
                   left, top, right, bottom, radiusX, radiusY, null, null, true, id)
        {
        }
        public PropertiesOfRectangle(Pen pen, Brush brush,
                                     Double left, Double top, Double right, Double bottom,
                                     Double radiusX, Double radiusY, string shapeName, string groupName, bool visible, int id)
            : base(pen, brush,
                   left, top, right, bottom, shapeName, groupName, visible, id)
        {
            RadiusX = radiusX;
            RadiusY = radiusY;
        }
        public override T CreateVisual<T>()
        {
            string errMsg;
            // Tested first, so a T that can hold both rectangle kinds, such as a shared base type,
            // receives the display-only one.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyRectangle)))
            {
                var result = new DisplayOnlyRectangle(Pen, Brush,
                                                      Left, Top, Right, Bottom, RadiusX, RadiusY, ShapeName, GroupName, Visible);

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
            else if (typeof(T).IsAssignableFrom(typeof(EditableRectangle)))
            {
                var result = new EditableRectangle(Pen, Brush,
                                                   Left, Top, Right, Bottom, RadiusX, RadiusY, ShapeName, GroupName, Visible);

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
                // Any other T ends here, and the message names the requested type.
                errMsg = "PropertiesOfRectangle.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            return CloneAsPropertiesOfRectangle();
        }
        public PropertiesOfRectangle CloneAsPropertiesOfRectangle()
        {
            // Both Pen and Brush must be non-null, since each current value is cloned so the copy
            // does not share them with this object.
            var result = new PropertiesOfRectangle(Pen.CloneCurrentValue(), Brush.CloneCurrentValue(), 
                                                   Left, Top, Right, Bottom, RadiusX, RadiusY, ShapeName, GroupName, Visible, ID);
            result.Scale = this.Scale;
            result.TranslateVector = this.TranslateVector;
            result.SetRotate(RotateAngle, this.RotateOrigin);
            result.SetMirror(this.MirrorType, this.MirrorOrigin);
            result.IsAntiAliased = this.IsAntiAliased;
            result.SharedBrushName = this.SharedBrushName;
            result.SharedPenName = this.SharedPenName;
            // Copied last, after all the values above have been assigned to the new object.
            result.Freezed = this.Freezed;
            return result;
        }
        public Double RadiusX
        {
            get
            {
                return fRadiusX;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Rectangle.RadiusX");
                fRadiusX = value;
            }
        }
        /// <summary>
        /// When IsScaleSet, RadiusX 4 with Scale 2.5 gives 10; otherwise the stored 4 is returned
        /// unchanged.
        /// </summary>
        public Double ActualRadiusX
        {
            get
            {
                return IsScaleSet ? RadiusX * Scale : RadiusX;
            }
        }
        public Double RadiusY
        {
            get
            {
                return fRadiusY;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("Rectangle.RadiusY");
                fRadiusY = value;
            }
        }
        /// <summary>
        /// Same rule as ActualRadiusX, applied to RadiusY.
        /// </summary>
        public Double ActualRadiusY
        {
            get
            {
                return IsScaleSet ? RadiusY * Scale : RadiusY;
            }
        }
    }
}
