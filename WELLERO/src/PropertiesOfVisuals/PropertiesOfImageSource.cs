/*
 * Holds the settings for an image placed in a rectangle: pen, image source, bounds, shape and
 * group names, visibility and an id, with transform and shared-resource settings inherited from
 * the base class. CreateVisual turns these settings into a display-only image visual and copies
 * the transform and shared names onto it before drawing. Clone builds a copy that gets its own pen
 * clone but shares the same image source object. Assigning ImageSource while Freezed is set goes
 * to ThrowPropertiesFreezedException instead of storing the value.
 */
using System;
using System.Xml.Serialization;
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
    public class PropertiesOfImageSource : PropertiesOfRectangleBase
    {
        private ImageSource fImageSource;

        public PropertiesOfImageSource()
            : base()
        {
        }
        public PropertiesOfImageSource(Pen pen, ImageSource imageSource,
                                       Double left, Double top, Double right, Double bottom, int id)
            : this(pen, imageSource,
                   left, top, right, bottom, null, null, true, id)
        {
        }
        public PropertiesOfImageSource(Pen pen, ImageSource imageSource,
                                       Double left, Double top, Double right, Double bottom,
                                       string shapeName, string groupName, bool visible, int id)
            : base(pen, null,
                   left, top, right, bottom, shapeName, groupName, visible, id)
        {
            // The base receives a null brush; the picture is carried by this property instead,
            // assigned through the setter's frozen check.
            ImageSource = imageSource;
        }
        public override T CreateVisual<T>()
        {
            string errMsg;
            // True only when T is DisplayOnlyImageSource or one of its base types or interfaces;
            // there is no editable branch, so any other T reaches the exception below.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyImageSource)))
            {
                var result = new DisplayOnlyImageSource(Pen, ImageSource,
                                                        Left, Top, Right, Bottom, ShapeName, GroupName, Visible);

                result.Properties.Scale = Scale;
                result.Properties.TranslateVector = TranslateVector;
                result.Properties.SetRotate(RotateAngle, RotateOrigin);
                result.Properties.SetMirror(MirrorType, MirrorOrigin);
                result.Properties.IsAntiAliased = IsAntiAliased;
                result.Properties.SharedBrushName = SharedBrushName;
                result.Properties.SharedPenName = SharedPenName;
                // Drawing is refreshed only after every setting has been copied, so it reflects
                // the final transform; false is the same flag Refresh elsewhere passes as
                // isSelected.
                result.RefreshDrawing(false);
                return result as T;
            }
            else
            {
                errMsg = "PropertiesOfImageSource.Create<T> invalid type argument passed. Type " + typeof(T) + " is not correct.";
                throw new Exception(errMsg);
            }
        }
        public override PropertiesOfVisual Clone()
        {
            return CloneAsPropertiesOfImageSource();
        }
        public PropertiesOfImageSource CloneAsPropertiesOfImageSource()
        {
            // Pen must be non-null here because its current value is cloned; the image source
            // reference is passed as is, so both objects share it.
            var result = new PropertiesOfImageSource(Pen.CloneCurrentValue(), ImageSource,
                                                     Left, Top, Right, Bottom, ShapeName, GroupName, Visible, ID);
            result.Scale = this.Scale;
            result.TranslateVector = this.TranslateVector;
            result.SetRotate(RotateAngle, this.RotateOrigin);
            result.SetMirror(this.MirrorType, this.MirrorOrigin);
            result.IsAntiAliased = this.IsAntiAliased;
            result.SharedBrushName = this.SharedBrushName;
            result.SharedPenName = this.SharedPenName;
            // Freezed is copied after every other value, so the assignments above run on a still
            // unfrozen copy and a frozen source yields a frozen clone.
            result.Freezed = this.Freezed;
            return result;
        }
        public ImageSource ImageSource
        {
            get
            {
                return fImageSource;
            }
            set
            {
                if (Freezed) ThrowPropertiesFreezedException("PropertiesOfImageSource.ImageSource");
                fImageSource = value;
            }
        }
    }
}
