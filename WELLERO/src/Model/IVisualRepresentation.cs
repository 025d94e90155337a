/*
 * Contract for model objects with an id, visibility, a z-order priority and a resettable state,
 * which build display-only visuals at a given scale and raise adorner paint events.
 */
using System;
using System.Collections.Generic;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Model
{
    public interface IVisualRepresentation
    {
        int VisualRepresentationId
        {
            get;
        }

        bool Visible { get; set; }

        VisualRepresentationState VisualRepresentationState { get; set; }

        int DisplayZOrderPriority { get; set; }
        void ResetRepresentationState();

        IList<DisplayOnlyVisual> CreateVisuals(double scale);
        event EventHandler<AdornerPaintEventArgs> AdornerPaint;
    }
}
