/*
 * Draws a description box linked to a parent VE. The box shows a dashed connector from its centre
 * to the parent's centre, copies of every vector sub-element property in Graphics placed at the
 * box's position, and the DescriptionText label. CreateVisuals draws nothing while the parent is
 * hidden. CreateVisualsWithoutTranslation always draws and subtracts the parent's current
 * translation from every position. The filter category of the parent VE decides which role flags
 * are added to each visual. FinishCreation links the parent back to this object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;
namespace WELLERO.Model
{
    public class VEDescriptionDisplayVEProperties : SpecialVEProperties
    {
        public VEDescriptionDisplayVEProperties() : base() { }

        public VEDescriptionDisplayVEProperties(VEInVDProperties parent) : this()
        {
            this.Parent = parent;
            // Records the parent's ObjectId as this object's ParentId.
            this.StandardROMObjectProperties.ParentId = parent.StandardROMObjectProperties.ObjectId;
        }
       
        public override IRomObject FinishCreation(IRomObject parent)
        {
            this.Parent = parent as VEInVDProperties;
            // Sets the back reference on the parent. A parent that is not a VEInVDProperties makes
            // this line throw NullReferenceException.
            this.Parent.VEDescriptionDisplayVEProperties = this;
            return null;
        }

        public override IList<DisplayOnlyVisual> CreateVisuals(Double scale)
        {
            return this.CreateVisualsHelper(scale, false);
        }

        private IList<DisplayOnlyVisual> CreateVisualsHelper(Double scale, Boolean move)
        {
            List<DisplayOnlyVisual> ret = new List<DisplayOnlyVisual>(64);
            // In move mode the parent's visibility is ignored.
            if (!this.Parent.Visible && !move)
                return ret;
            // Uses the parent's FixedBoundingRect centre as the connector's far end.
            Point ParentMiddle = new Point(Parent.FixedBoundingRect.Left + Parent.FixedBoundingRect.Width / 2, Parent.FixedBoundingRect.Top + Parent.FixedBoundingRect.Height / 2);
            Point Middle = new Point(BoundingRect.Left + BoundingRect.Width / 2, BoundingRect.Top + BoundingRect.Height / 2);
            if (move)
            {
                // Subtracting TranslateX and TranslateY gives the untranslated positions for
                // CreateVisualsWithoutTranslation.
                ParentMiddle.X -= Parent.TranslateX;
                ParentMiddle.Y -= Parent.TranslateY;
                Middle.X -= Parent.TranslateX;
                Middle.Y -= Parent.TranslateY;
            }

            // A half-transparent pen, dashed with a pattern of 2 on and 8 off, for the connector.
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(128, 128, 0, 0)), 5);
            DashStyle dashStyle = new DashStyle(new Double[] { 2, 8 }, 0);
            pen.DashStyle = dashStyle;

            // The connector and the copied graphics share this role. The label builds its own role
            // below.
            VisualRole role = VisualRole.SpecialVE | VisualRole.ConnectionToSpecialVE;
            if (Parent.VE.FilterCategory == VEFilterCategory.Displays)
                role |= VisualRole.VectorElementDisplay;
            if (Parent.VE.FilterCategory == VEFilterCategory.Drivers)
                role |= VisualRole.VectorElementDriver;
            if (Parent.VE.FilterCategory == VEFilterCategory.RFUnits)
                role |= VisualRole.VectorElementRFUnit;

            PropertiesOfLine lineProp = new PropertiesOfLine(pen, Middle, ParentMiddle, 0);
            lineProp.Scale = scale;
            DisplayOnlyVisual line = lineProp.CreateVisual<DisplayOnlyVisual>();
            line.DisplayZOrderPriority = this.DisplayZOrderPriority;
            line.VisualRole = role;
            ret.Add(line);

            Double DX = this.BoundingRect.Left;
            Double DY = this.BoundingRect.Top;
            if (move)
            {
                // The same offset as the connector, with the parent's translation removed in move
                // mode.
                DX = this.BoundingRect.Left - Parent.TranslateX;
                DY = this.BoundingRect.Top - Parent.TranslateY;
            }
            foreach (var vsI in this.Graphics.VectorSubElements)
            {
                foreach (var prop in vsI.VSE.Properties)
                {
                    // Scale, translation and Visible are set on the object returned by Clone, and
                    // visibility is forced on for every copy.
                    PropertiesOfVisual prop_clone = prop.Clone();
                    prop_clone.Scale = scale;
                    prop_clone.TranslateVector = new Vector(DX, DY);
                    prop_clone.Visible = true;
                    DisplayOnlyVisual visual = prop_clone.CreateVisual<DisplayOnlyVisual>();
                    // Each visual is tagged with its sub-element's name.
                    visual.Tag = vsI.Name;
                    visual.DisplayZOrderPriority = DisplayZOrderPriority;
                    visual.VisualRole = role;
                    ret.Add(visual);
                }
            }

            String desc = string.IsNullOrEmpty(this.DescriptionText) ? "" : this.DescriptionText;
            // A box 150..1600 wide and 0..400 high with font size 112, relative to the element's
            // top-left corner.
            PropertiesOfText descProp = new PropertiesOfText(new Pen(Brushes.Yellow, 5), 150, 0, 1600, 400 + 0, desc, 112, "Arial", FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 0);
            descProp.Scale = scale;

            // The text uses the same offset as the other visuals, in move mode too.
            descProp.TranslateVector = new Vector(DX, DY);

            DisplayOnlyVisual Desc = descProp.CreateVisual<DisplayOnlyVisual>();
            Desc.DisplayZOrderPriority = this.DisplayZOrderPriority;
            Desc.VisualRole = VisualRole.SpecialVE;
            if (Parent.VE.FilterCategory == VEFilterCategory.Displays)
                Desc.VisualRole |= VisualRole.VectorElementDisplay;
            if (Parent.VE.FilterCategory == VEFilterCategory.Drivers)
                Desc.VisualRole |= VisualRole.VectorElementDriver;
            if (Parent.VE.FilterCategory == VEFilterCategory.RFUnits)
                Desc.VisualRole |= VisualRole.VectorElementRFUnit;
            // The label gets ConnectionToSpecialVE only when VisibleForUser is false. The
            // connector and the graphics always get it.
            if (!this.VisibleForUser)
            {
                Desc.VisualRole |= VisualRole.ConnectionToSpecialVE;
            }
            ret.Add(Desc);

            return ret;
        }

        public override IList<DisplayOnlyVisual> CreateVisualsWithoutTranslation(Double scale)
        {
            return this.CreateVisualsHelper(scale, true);
        }

        public VEProperties Graphics { get; set; }

        public override Rect BoundingRect
        {
            get
            {
                // Size comes from Graphics, which must be set before this is read. Position comes
                // from this object's own PosX and PosY.
                Double width = this.Graphics.BoundingRect.Width;
                Double length = this.Graphics.BoundingRect.Height;
                Double posX = (Double)this.StandardROMObjectProperties.PosX;
                Double posY = (Double)this.StandardROMObjectProperties.PosY;
                return new Rect(posX, posY, width, length);
            }
        }

        public String DescriptionText { get; set; }


        public Boolean VisibleForUser { get; set; }
    }
}
