/*
 * Keeps the temporary visuals for a room that is being drawn or edited: a closed polyline and,
 * optionally, a name text with a frame rectangle around it. One of the two Attach overloads builds
 * these visuals and reports them to the parent drawing's event broker as added. CreateVisuals then
 * hands them out for display. DettachTemporaryEditablePolyline, which Clear also calls, reports
 * the removal and drops every reference. The parent view model supplies both the scale used for
 * the wall pen and the broker, so it must be set before any attach or detach call.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.Visuals.Editable;
using WELLERO.Visuals.Transformable;

using VelviBex.Utils;

namespace VelviBex.ViewModel
{
    public class EditableRoomViewModel : ViewModelBase, IVisualRepresentation
    {

        public EditableRoomViewModel(HomeDrawingViewModel parentVM)
        {
            ParentHomeDrawingViewModel = parentVM;

            // The same priority is copied onto each temporary visual when it is attached, so the
            // polyline, name and frame stack together.
            DisplayZOrderPriority = Consts.EditableRoomDisplayZOrderPriority;
            Visible = true;
        }

        public void Clear()
        {
            DettachTemporaryEditablePolyline();
        }


        public HomeDrawingViewModel ParentHomeDrawingViewModel
        {
            get;
            private set;
        }

        #region IVisualRepresentation Members

        public int VisualRepresentationId
        {
            get { return Consts.EditableRoomVisualId; }
        }

        public bool Visible
        {
            get;
            set;
        }

        public VisualRepresentationState VisualRepresentationState
        {
            get;
            set;
        }

        public int DisplayZOrderPriority
        {
            get;
            set;
        }

        public void ResetRepresentationState()
        {
            VisualRepresentationState = VisualRepresentationState.None;
        }

        /// <summary>
        /// The name and its frame are added as a pair and only when the name is set; the second
        /// attach overload always sets both of them or neither.
        /// </summary>
        public IList<DisplayOnlyVisual> CreateVisuals(double scale)
        {
            var visuals = new List<DisplayOnlyVisual>();
            visuals.Add(TemporaryEditablePolyline);
            if (TemporaryTransformableName != null)
            {
                visuals.Add(TemporaryTransformableName);
                visuals.Add(TemporaryTransformableNameRect);
            }

            return visuals;
        }

        public event EventHandler<AdornerPaintEventArgs> AdornerPaint;
        protected void OnAdornerPaint(AdornerPaintEventArgs ea)
        {
            if (AdornerPaint != null)
                AdornerPaint(this, ea);
        }

        #endregion

        public TransformableText TemporaryTransformableName
        {
            get;
            set;
        }

        public TransformableRectangle TemporaryTransformableNameRect
        {
            get;
            set;
        }

        public EditablePolyline TemporaryEditablePolyline
        {
            get;
            set;
        }


        /// <summary>
        /// The visual representation for a room that is currently being edited.
        /// </summary>
        /// <param name="p">Point in Model space</param>
        public EditablePolyline AttachTemporaryEditablePolyline(Point p)
        {
            // The wall pen thickness is multiplied by the current drawing scale. The polyline
            // starts as a closed shape from p to p offset by one unit on each axis, so p = (10,
            // 20) gives the points (10, 20) and (11, 21).
            TemporaryEditablePolyline = new EditablePolyline(new System.Windows.Media.Pen(Consts.RoomWallsColor,
                                                                                          Consts.RoomWallsThickness * ParentHomeDrawingViewModel.DTP.Scale),
                System.Windows.Media.Brushes.Beige,
                new Point[] { p, new Point(p.X + 1, p.Y + 1) },
                true); //closed = true

            // This tag differs from the one the other overload uses, so visuals from the two
            // overloads can be told apart by their tag.
            TemporaryEditablePolyline.Tag = "VisualTagSpecialDoNotUpdateScale";
            
            // Selected so it shows as the polyline being edited.
            TemporaryEditablePolyline.IsSelected = true;
            TemporaryEditablePolyline.DisplayZOrderPriority = DisplayZOrderPriority;

            ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded(this);
            return TemporaryEditablePolyline;
        }

        public EditablePolyline AttachTemporaryEditablePolyline(PropertiesOfPolyline pop, PropertiesOfText pot)
        {
            // The visuals are built from the clone results rather than from the objects passed in.
            var prop = pop.CloneAsPropertiesOfPolyline();
            TemporaryEditablePolyline = new EditablePolyline(prop.Pen, prop.Brush, prop.Points, prop.IsClosed);
            TemporaryEditablePolyline.IsSelected = true;
            TemporaryEditablePolyline.Tag = "EditableOnScreenVisual";
            TemporaryEditablePolyline.DisplayZOrderPriority = DisplayZOrderPriority;

            // When no text properties are given, any earlier name and frame are cleared so that
            // CreateVisuals does not return visuals left over from a previous attach.
            if (pot != null)
            {
                var propText = pot.CloneAsPropertiesOfText();
                TemporaryTransformableName = new TransformableText(propText.Pen, propText.Left, propText.Top, propText.Right, propText.Bottom,
                                                                   propText.Text, propText.TextFontSize, propText.TextFontFamilyName,
                                                                   propText.TextFontStyle, propText.TextFontWeight, propText.TextFontStretch);
                TemporaryTransformableName.Tag = "EditableOnScreenVisual";
                TemporaryTransformableName.DisplayZOrderPriority = DisplayZOrderPriority;

                // The frame takes its bounds from the name's Left, Top, Right and Bottom and is
                // drawn with a Navy pen of width 20 and a transparent fill.
                TemporaryTransformableNameRect  = new TransformableRectangle(new System.Windows.Media.Pen(System.Windows.Media.Brushes.Navy, 20),
                                                                             System.Windows.Media.Brushes.Transparent, 
                                                                             TemporaryTransformableName.Properties.Left,
                                                                             TemporaryTransformableName.Properties.Top,
                                                                             TemporaryTransformableName.Properties.Right,
                                                                             TemporaryTransformableName.Properties.Bottom);
                TemporaryTransformableNameRect.Tag = "EditableOnScreenVisual";
                TemporaryTransformableNameRect.DisplayZOrderPriority = DisplayZOrderPriority;
            }
            else
            {
                TemporaryTransformableName = null;
                TemporaryTransformableNameRect = null;
            }
            // Reported only after every visual has been assigned.
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded(this);
            return TemporaryEditablePolyline;
        }


        public void DettachTemporaryEditablePolyline()
        {
            // The deletion is reported while the visual references are still set; they are set to
            // null only afterwards.
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForDeleted(this);

            TemporaryEditablePolyline = null;
            TemporaryTransformableName = null;
            TemporaryTransformableNameRect = null;
        }


        /// <summary>
        /// Unlike the attach calls, this marks the state as New, Invalidated and MarkedForRefresh
        /// together. It then sends a single invalidate request that contains only this
        /// representation. ResetRepresentationState puts the state back to None.
        /// </summary>
        public void Invalidate()
        {
            HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs evA = new HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs();
            VisualRepresentationState = VisualRepresentationState.New | VisualRepresentationState.Invalidated | VisualRepresentationState.MarkedForRefresh;
            evA.AddVisualRepresentation(this);
            ParentHomeDrawingViewModel.Events.SuggestInvalidate(evA);
        }

    }
}
