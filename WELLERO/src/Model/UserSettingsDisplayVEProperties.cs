/*
 * Represents a special vector element tied to a parent vector element in a vector display, and
 * builds the display-only visuals that draw it. The visuals are a dashed semitransparent red line
 * joining this element's centre to the parent's centre, followed by scaled copies of the
 * sub-element graphics placed at this element's corner. FinishCreation links this object and its
 * parent in both directions, and both CreateVisuals and BoundingRect need Parent and Graphics to
 * be set.
 */
using System.Collections.Generic;
using System.Windows;
using WELLERO.PropertiesOfVisuals;
using System.Windows.Media;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Model
{
    /// <summary>
    /// Defines a vector element inside vector display.
    /// Mostly useful for the editing in the Vector Display Editor.
    /// </summary>
    public class UserSettingsDisplayVEProperties : SpecialVEProperties
    {
        public UserSettingsDisplayVEProperties()
        {
        }

        public UserSettingsDisplayVEProperties(VEInVDProperties parent)
            : this()
        {
            this.Parent = parent;
            // Copies the parent's object id into ParentId so the stored properties point at the
            // parent.
            this.StandardROMObjectProperties.ParentId = parent.StandardROMObjectProperties.ObjectId;
        }
        
        public override IRomObject FinishCreation(IRomObject parent)
        {
            // The parent must be a VEInVDProperties; any other type leaves Parent null and the
            // next line throws.
            this.Parent = parent as VEInVDProperties;
            this.Parent.UserSettingsDisplayVEProperties = this;
            // Always returns null; the call's effect is only the two-way link set above.
            return null;
        }

        public override IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            var res = new List<DisplayOnlyVisual>(64);
            // Centre of the parent's fixed rectangle, e.g. Left 10 and Width 40 give x = 30.
            var c1 = new Point(Parent.FixedBoundingRect.Left + (Parent.FixedBoundingRect.Width / 2), Parent.FixedBoundingRect.Top + (Parent.FixedBoundingRect.Height / 2));
            var c2 = new Point(this.BoundingRect.Left + (this.BoundingRect.Width / 2), this.BoundingRect.Top + (this.BoundingRect.Height / 2));
            // Alpha 128 out of 255 gives about half opacity.
            var pen = new Pen(new SolidColorBrush(Color.FromArgb(128,128, 0, 0)), 5); // semitransparent Red            
            // WPF dash lengths are multiples of pen thickness, so with thickness 5 this gives
            // dashes 10 long and gaps 40 long.
            pen.DashStyle = new DashStyle(new double[] { 2, 8 }, 0);
            var vpLine = new PropertiesOfLine(pen, c2, c1, 0);
            vpLine.Scale = scale;
            DisplayOnlyVisual lineDOV = vpLine.CreateVisual<DisplayOnlyVisual>();
            lineDOV.DisplayZOrderPriority = this.DisplayZOrderPriority;
            lineDOV.VisualRole = VisualRole.SpecialVE | VisualRole.ConnectionToSpecialVE;

            // Role flags are OR-ed in, so the line keeps SpecialVE and ConnectionToSpecialVE and
            // gains one flag per matching category.
            if (Parent.VE.FilterCategory == VEFilterCategory.Drivers)
                lineDOV.VisualRole |= VisualRole.VectorElementDriver;
            if (Parent.VE.FilterCategory == VEFilterCategory.RFUnits)
                lineDOV.VisualRole |= VisualRole.VectorElementRFUnit;
            if (Parent.VE.FilterCategory == VEFilterCategory.Displays)
                lineDOV.VisualRole |= VisualRole.VectorElementDisplay;

            res.Add(lineDOV);

            double x, y;

            x = this.BoundingRect.Left;
            y = this.BoundingRect.Top;

            // Every sub-element visual gets the same offset x, y, this element's top-left corner,
            // is forced visible and is tagged with the sub-element name.
            foreach (VSEInVEProperties vseInVE in this.Graphics.VectorSubElements)
            {

                foreach (PropertiesOfVisual propertiesOfVisual in vseInVE.VSE.Properties)
                {
                    PropertiesOfVisual clonedPoV = propertiesOfVisual.Clone();
                    clonedPoV.Scale = scale;
                    clonedPoV.TranslateVector = new Vector(x, y);
                    clonedPoV.Visible = true;
                    var visual = clonedPoV.CreateVisual<DisplayOnlyVisual>();
                    visual.Tag = vseInVE.Name;
                    visual.DisplayZOrderPriority = this.DisplayZOrderPriority;
                    visual.VisualRole = VisualRole.SpecialVE;
                    res.Add(visual);                 
                }
            }
            return res;
        }

        public override IList<DisplayOnlyVisual> CreateVisualsWithoutTranslation(double scale)
        {
            // Returns the same list as CreateVisuals, so the offsets are still applied here.
            return CreateVisuals(scale);
        }

        public VEProperties Graphics
        {
            get;
            set;
        }

        public override Rect BoundingRect
        {
            get
            {
                // Size comes from Graphics and position from the ROM properties, e.g. PosX 100,
                // PosY 20 with a 50 by 30 graphic give Rect(100, 20, 50, 30).
                var w = this.Graphics.BoundingRect.Width;
                var h = this.Graphics.BoundingRect.Height;
                var x = this.StandardROMObjectProperties.PosX;
                var y = this.StandardROMObjectProperties.PosY;

                return new Rect(x, y, w, h);
            }
        }
    }
}
