/*
 * Builds an icon image from an absolute URI, positions it by a rectangle optionally shifted out of
 * the VE's translation, and wraps it in a display-only visual. The visual takes the VE's draw
 * priority and the given role, is drawn once, and is appended to the caller's collection of
 * visuals for that VE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using System.Windows.Media.Imaging;
using System.Windows.Media;


namespace VelviBex.Utils
{
    public static class OverlayIcons
    {
        public static void AddProblemIcon(Rect iconRect, string bitmapPath, VEInVDProperties ve, ICollection<DisplayOnlyVisual> currentVisualsOfVE, bool useParentTranslation, double scale, WELLERO.Visuals.DisplayOnly.VisualRole visualRole)
        {
            var iconImage = new BitmapImage();
            iconImage.BeginInit();
            // UriKind.Absolute makes a relative path fail here rather than resolve against some
            // base.
            iconImage.UriSource = new Uri(bitmapPath, UriKind.Absolute);
            iconImage.EndInit();

            // Aliased edges with nearest-neighbour scaling keep the icon's pixels hard instead of
            // blurred when it is scaled.
            RenderOptions.SetEdgeMode(iconImage, EdgeMode.Aliased);
            RenderOptions.SetBitmapScalingMode(iconImage, BitmapScalingMode.NearestNeighbor);

            double imageLeft = iconRect.Left;
            double imageTop = iconRect.Top;

            // Without parent translation the VE's offset is subtracted: a rect at (120,80) on a VE
            // translated by (100,50) places the image at (20,30).
            if (!useParentTranslation)
            {
                imageLeft -= ve.TranslateX;
                imageTop -= ve.TranslateY;
            }

            // recreating an icon - generating a new visual from the properties object and
            // assigning it to the proper internal structures.
            PropertiesOfImageSource props = new PropertiesOfImageSource(
                new Pen(Brushes.Black, 1),
                iconImage,
                imageLeft,
                imageTop,
                imageLeft + iconRect.Width,
                imageTop + iconRect.Height,
                0);

            props.Scale = scale;

            DisplayOnlyVisual visual = props.CreateVisual<DisplayOnlyVisual>();
            visual.DisplayZOrderPriority = ve.DisplayZOrderPriority;
            visual.VisualRole = visualRole;
            // The visual is drawn before it is added to the collection.
            visual.RefreshDrawing(false);

            // Appends only; icons already in the collection are left untouched.
            currentVisualsOfVE.Add(visual);
        }
    }
}
