using System.Windows;
using System.Windows.Media.TextFormatting;
using WELLERO.Model;
using System;
using WELLERO.Visuals.DisplayOnly;
using System.Collections.Generic;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
namespace WELLERO.Model
{
    /// <summary>
    /// Defines a bunch of variables used when painting the movable visual elements.
    /// </summary>
    public class AdornerPaintEventArgs : EventArgs
    {
        /// <summary>
        /// The list of display-only graphical elements, onto which the movable (ForeGround) visual elements are painted.
        /// </summary>
        public IList<DisplayOnlyVisual> VisualList { get; set; }
        /// <summary>
        /// Set when the painted visuals must also be shifted by their parent's position.
        /// </summary>
        public bool AddParentTranslation { get; set; }

        public AdornerPaintEventArgs()
        {
        }

    }
}
