using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WELLERO.Model;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.VectorSubElements;

namespace VelviBex.Canvas
{
    /// <summary>
    /// Logic for the small canvas representation of the Vector Element item used in BrinotiaMiniatureCanvas.
    /// </summary>
    public class VEMiniatureCanvas : ALDADEX.Canvas.SingleVectorSubElementCanvas
    {        
        #region PROPERTIES

        /// <summary>
        /// Bounding sizes up to this many units keep scale 1; larger elements are shrunk so their
        /// longest side draws at this size.
        /// </summary>
        private const double VECreatedAtScale = 800.0;
        #endregion PROPERTIES

        private Func<VEInVDProperties, ComposePreset, IList<DisplayOnlyVisual>> VisualProducerDelegate;

        #region METHODS
        public VEMiniatureCanvas()
            : base()
        {
            Vse = new WELLERO.VectorSubElements.DisplayOnlyVectorSubElement(this);
            iVSE = Vse;
            FocusVisualStyle = null;
        }

        /// <summary>
        /// Attaches ve.
        /// </summary>
        /// <param name="visualProducerDelagate">
        /// Visual producer delegated method inside which the visuals provided for the VectorSubElement 
        /// which provides view for the VE are created.
        /// <para/>
        /// method Draw uses it
        /// <para/>
        /// Scalling of the mobile & menu wallpapers in the preset configuration - scalling argument
        /// Scaling of the room wallpaper in the VDC tool
        /// </param>
        public void AttachVe(VEInVDProperties ve, ComposePreset preset, Func<VEInVDProperties, ComposePreset, IList<DisplayOnlyVisual>> visualProducerDelagate, bool scalling = true)
        {
            // The preset swap below reads ve.VE, so a null ve must fail before any state is
            // changed.
            if (ve == null) throw new ArgumentNullException("ve");

            VisualProducerDelegate = visualProducerDelagate;

            
            // The element's bounding rect depends on its preset, so the requested preset is
            // applied only while measuring, then the previous one is put back.
            ComposePreset prevPreset = ve.VE.Preset;
            ve.VE.Preset = preset;

            // Let's set the preferred scale of the canvas
            if (scalling)
            {
                Rect vebrect = ve.VE.BoundingRect;
                // Widens the rect by any negative left or top offset. The scale below reads
                // BoundingRect again, so this adjusted copy does not affect it.
                vebrect.Width = vebrect.Width + (vebrect.Left < 0 ? -vebrect.Left : 0);
                vebrect.Height = vebrect.Height + (vebrect.Top < 0 ? -vebrect.Top : 0);                

                double maxDim = Math.Max(ve.VE.BoundingRect.Width, ve.VE.BoundingRect.Height);
                // Example: a 1600 x 900 element gives scale 2 and a transform of 0.5; a 500 x 300
                // element gives scale 1 and is never enlarged.
                double scale = Math.Max(1, maxDim / VECreatedAtScale);

                this.RenderTransform = new ScaleTransform(1/scale, 1/scale);
            }
            
            // Restored before Ve is stored, so the attached element keeps its own preset and the
            // chosen one lives only in Preset.
            ve.VE.Preset = prevPreset;
            Ve = ve;
            Preset = preset;
        }

        public void DetachVisuals()
        {
            Vse.Clear();
        }        

        public void Draw()
        {
            // Draw needs AttachVe first. Without a delegate it draws nothing, and each call adds
            // visuals without clearing the old ones.
            if (Ve == null)
            {
                throw new Exception(VEMiniatureCanvas_Res.Exception_VectorElementHasNotBeenAttachedCallAttachVeMethodBeforeDraw);
            }

            if(VisualProducerDelegate != null)
            {
                foreach (DisplayOnlyVisual v in VisualProducerDelegate(Ve, Preset))
                {
                    Vse.Add(v);
                }
            }            
        }
        #endregion METHODS


        private DisplayOnlyVectorSubElement Vse
        {
            get;
            set;
        }

        /// <summary>
        /// Vector element described in configuration space.
        /// </summary>        
        private VEInVDProperties Ve
        {
            get;
            set;
        }

        private ComposePreset Preset
        {
            get;
            set;
        }
    }
}
