/*
 * Holds an ellipse's bounds, pen, brush, names and transform settings as serializable data, and
 * turns them into a drawable ellipse visual. CreateVisual chooses a display-only or an editable
 * ellipse based on the requested type. It builds the visual from the bounds, pen, brush, names and
 * visibility, then copies the transform and rendering settings before refreshing its drawing.
 * Clone goes through CloneAsPropertiesOfEllipse, which copies the same state plus the frozen flag
 * into a new instance. Contains hit-tests a point against the fill and stroke of the ellipse
 * inside ActualRectangle.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WELLERO.Visuals.Editable;
using WELLERO.Visuals.DisplayOnly;
using Utils.Extensions;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Properties of ellipse.
    /// </summary>
    [Serializable]
    public class PropertiesOfEllipse : PropertiesOfRectangleBase
    {
        #region Constructors

        /// <summary>
        /// Called from derived classes in order to do deserialization.
        /// </summary>
        protected PropertiesOfEllipse(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        public PropertiesOfEllipse()
            : base()
        {
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        public PropertiesOfEllipse(Pen pen, Brush brush,
                                   double left, double top, double right, double bottom, int id)
            : this(pen, brush, left, top, right, bottom, null, null, true, id)
        {
        }

        /// <summary>
        /// Initializing constructor.
        /// </summary>
        public PropertiesOfEllipse(Pen pen, Brush brush,
                                   double left, double top, double right, double bottom,
                                   string shapeName, string groupName, bool visible, int id)
            : base(pen, brush, left, top, right, bottom, shapeName, groupName, visible, id)
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Called during serialization.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info,
                                           StreamingContext context)
        {
            // No ellipse-specific fields are written, so the deserializing constructor likewise
            // only forwards to the base class.
            base.GetObjectData(info, context);
        }

        #endregion

        #region Methods

        public override T CreateVisual<T>()
        {
            // IsAssignableFrom also accepts any base type of DisplayOnlyEllipse, so a T of object
            // takes this first branch rather than the editable one.
            if (typeof(T).IsAssignableFrom(typeof(DisplayOnlyEllipse)))
            {

                DisplayOnlyEllipse ellipse = new DisplayOnlyEllipse(
                    Pen,
                    Brush,
                    Left,
                    Top,
                    Right,
                    Bottom,
                    ShapeName,
                    GroupName,
                    Visible);

                // Scale, translation, rotation, mirroring and shared resource names are not
                // constructor arguments, so they are copied afterwards; rotation and mirroring are
                // set together with their origins.
                ellipse.Properties.Scale = Scale;
                ellipse.Properties.TranslateVector = TranslateVector;
                ellipse.Properties.SetRotate(RotateAngle, RotateOrigin);
                ellipse.Properties.SetMirror(MirrorType, MirrorOrigin);
                ellipse.Properties.IsAntiAliased  = IsAntiAliased;
                ellipse.Properties.SharedBrushName = SharedBrushName;
                ellipse.Properties.SharedPenName   = SharedPenName;

                // The drawing is refreshed only after every property is set, so it reflects the
                // copied transforms.
                ellipse.RefreshDrawing(false);
                // The branch test guarantees DisplayOnlyEllipse converts to T, so this cast does
                // not yield null.
                return ellipse as T;
            }
            else if (typeof(T).IsAssignableFrom(typeof(EditableEllipse)))
            {

                // Reached only when T cannot hold a DisplayOnlyEllipse, for example when T is
                // EditableEllipse itself.
                EditableEllipse ellipse = new EditableEllipse(
                    Pen,
                    Brush,
                    Left,
                    Top,
                    Right,
                    Bottom,
                    ShapeName,
                    GroupName,
                    Visible);

                ellipse.Properties.Scale = Scale;
                ellipse.Properties.TranslateVector = TranslateVector;
                ellipse.Properties.SetRotate(RotateAngle, RotateOrigin);
                ellipse.Properties.SetMirror(MirrorType, MirrorOrigin);
                ellipse.Properties.IsAntiAliased = IsAntiAliased;
                ellipse.Properties.SharedBrushName = SharedBrushName;
                ellipse.Properties.SharedPenName = SharedPenName;

                ellipse.RefreshDrawing(false);
                return ellipse as T;
            }
            else
            {
                // Any other T, such as an unrelated visual type, ends here with a plain Exception
                // naming that type.
                string s = "PropertiesOfEllipse.Create<T> invalid type argument passed. " +
                      "Type " + typeof(T) + " is not correct.";
                throw new Exception(s);
            }
        }

        public override PropertiesOfVisual Clone()
        {
            // The ellipse-typed copy is returned through the base PropertiesOfVisual type.
            return CloneAsPropertiesOfEllipse();
        }

        public override bool Contains(Point p)
        {
            // The hit-test uses ActualRectangle and ActualPen rather than Left, Top, Right, Bottom
            // and Pen.
            EllipseGeometry ellipseGeometry = new EllipseGeometry(ActualRectangle);

            // A point counts as inside if it lies within the ellipse's area or under its stroke. A
            // point just outside the edge but covered by a wide pen therefore still hits.
            return ellipseGeometry.FillContains(p) ||
                ellipseGeometry.StrokeContains(ActualPen, p);
        }

        #endregion

        #region Cloning

        public PropertiesOfEllipse CloneAsPropertiesOfEllipse()
        {
            // CloneCurrentValue gives the copy its own modifiable pen and brush, so changing them
            // on one instance leaves the other unchanged; the ID is kept the same.
            PropertiesOfEllipse p = new PropertiesOfEllipse(Pen.CloneCurrentValue(), 
                                                            Brush.CloneCurrentValue(),
                                                            Left, Top, Right, Bottom, 
                                                            ShapeName, GroupName, Visible, ID);
            p.Scale = Scale;
            p.TranslateVector = TranslateVector;
            p.SetRotate(RotateAngle, RotateOrigin);
            p.SetMirror(MirrorType, MirrorOrigin);
            p.IsAntiAliased = IsAntiAliased;
            p.SharedBrushName = SharedBrushName;
            p.SharedPenName = SharedPenName;
            // Unlike the visuals built in CreateVisual, the clone also carries over the Freezed
            // flag.
            p.Freezed = Freezed;

            return p;
        }

        #endregion
    }
}
