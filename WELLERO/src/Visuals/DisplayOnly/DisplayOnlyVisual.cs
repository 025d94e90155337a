using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Visuals.DisplayOnly
{
    /// <summary>
    /// A drawn shape whose look is held in a PropertiesOfVisual. It draws nothing until
    /// RefreshDrawing is called, and redraws itself whenever the properties raise PropertyChanged.
    /// The transforms of the properties are applied to the shape's coordinates, so the pen keeps
    /// its ActualPen thickness; the visual's own Transform stays free for the canvas.
    /// </summary>
    public abstract class DisplayOnlyVisual : DrawingVisual
    {
        private readonly PropertiesOfVisual fProperties;
        private bool fIsDrawnSelected;

        #region Constructors

        protected DisplayOnlyVisual(PropertiesOfVisual properties)
        {
            fProperties = properties;
            // Only one visual listens to a properties object, so an earlier one stops redrawing
            // from it.
            fProperties.RemovePreviousHandlerForDisplayOnlyVisual();
            fProperties.PropertyChanged += Properties_Changed;
        }

        #endregion

        #region Properties

        public PropertiesOfVisual Properties
        {
            get
            {
                return fProperties;
            }
        }

        /// <summary>
        /// Free for the owner, e.g. the name of the sub-element or the floor id.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Visuals of lower priority are drawn first, under those of higher priority.
        /// </summary>
        public int DisplayZOrderPriority { get; set; }

        public VisualRole VisualRole { get; set; }

        /// <summary>
        /// The scale the visual was first created for.
        /// </summary>
        public double InitialScale { get; set; }

        /// <summary>
        /// Bounds of the shape before the transforms of its properties.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                return Properties.BoundingRect;
            }
        }

        /// <summary>
        /// Bounds of the shape after the transforms of its properties.
        /// </summary>
        public Rect ActualBoundingRect
        {
            get
            {
                return Properties.TransformGroup.TransformBounds(BoundingRect);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Redraws the shape from its properties; nothing is drawn while Properties.Visible is
        /// false. isSelected draws the selection marks of shapes that have them, and is kept for
        /// the redraws that property changes cause.
        /// </summary>
        public void RefreshDrawing(bool isSelected = false)
        {
            fIsDrawnSelected = isSelected;
            VisualEdgeMode = Properties.IsAntiAliased ? EdgeMode.Unspecified : EdgeMode.Aliased;
            using (DrawingContext dc = RenderOpen())
            {
                if (Properties.Visible)
                    Draw(dc);
                if (isSelected)
                    DrawSelection(dc);
            }
        }

        /// <summary>
        /// An empty rectangle hides the visual without removing it; null shows all of it again.
        /// </summary>
        public void SetClipping(Geometry clip)
        {
            Clip = clip;
        }

        public void Properties_Changed(object sender, PropertyChangedEventArgs e)
        {
            Redraw();
        }

        /// <summary>
        /// Draws again with the selection state of the last drawing.
        /// </summary>
        protected void Redraw()
        {
            RefreshDrawing(fIsDrawnSelected);
        }

        /// <summary>
        /// Draws the shape with the actual (transformed) values of its properties.
        /// </summary>
        protected abstract void Draw(DrawingContext dc);

        protected virtual void DrawSelection(DrawingContext dc)
        {
        }

        #endregion
    }
}
