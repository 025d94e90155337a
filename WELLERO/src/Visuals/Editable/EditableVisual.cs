using System.Windows;
using System.Windows.Media;

using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Transformable;

namespace WELLERO.Visuals.Editable
{
    /// <summary>
    /// A shape that an editor changes by dragging its handles. Handles are numbered from 1 to
    /// HandleCount and are drawn as small squares while the shape is selected.
    /// </summary>
    public abstract class EditableVisual : TransformableVisual
    {
        /// <summary>
        /// Side of a handle square in drawing units.
        /// </summary>
        private const double HandleSize = 12;

        private bool fIsSelected;
        private Brush fExternalHandleBrush = Brushes.Black;
        private Brush fInternalHandleBrush = Brushes.White;

        protected EditableVisual(PropertiesOfVisual properties)
            : base(properties)
        {
        }

        /// <summary>
        /// Setting it redraws the shape with or without its handles.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return fIsSelected;
            }
            set
            {
                fIsSelected = value;
                RefreshDrawing(value);
            }
        }

        public abstract int HandleCount { get; }

        /// <summary>
        /// Position of handle handleNumber, counted from 1.
        /// </summary>
        public abstract Point GetHandle(int handleNumber);

        /// <summary>
        /// Moves handle handleNumber, counted from 1, to point and redraws the shape.
        /// </summary>
        public void MoveHandleTo(Point point, int handleNumber)
        {
            SetHandle(point, handleNumber);
            Redraw();
        }

        /// <summary>
        /// The number of the handle under point while the shape is selected, searched from 1;
        /// otherwise 0 when the shape contains point and -1 when it does not.
        /// </summary>
        public int MakeHitTest(Point point)
        {
            if (IsSelected)
            {
                for (int i = 1; i <= HandleCount; i++)
                {
                    if (GetHandleRectangle(i).Contains(point))
                        return i;
                }
            }
            return Properties.Contains(point) ? 0 : -1;
        }

        /// <summary>
        /// Colour of the handle outlines; null draws them without outline.
        /// </summary>
        public void SetOverrideExternalHandleBrush(Brush brush)
        {
            fExternalHandleBrush = brush;
            Redraw();
        }

        /// <summary>
        /// Colour of the handle insides; null leaves them empty.
        /// </summary>
        public void SetOverrideInternalHandleBrush(Brush brush)
        {
            fInternalHandleBrush = brush;
            Redraw();
        }

        /// <summary>
        /// Changes the shape so that handle handleNumber lies at point, without redrawing.
        /// </summary>
        protected abstract void SetHandle(Point point, int handleNumber);

        /// <summary>
        /// Moves every handle through the matrix, for shapes whose handles are their points.
        /// </summary>
        protected override void TransformGeometry(Matrix matrix)
        {
            for (int i = 1; i <= HandleCount; i++)
                SetHandle(matrix.Transform(GetHandle(i)), i);
        }

        protected override void DrawSelection(DrawingContext dc)
        {
            var pen = fExternalHandleBrush == null ? null : new Pen(fExternalHandleBrush, 1);
            for (int i = 1; i <= HandleCount; i++)
                dc.DrawRectangle(fInternalHandleBrush, pen, GetHandleRectangle(i));
        }

        private Rect GetHandleRectangle(int handleNumber)
        {
            Point handle = GetHandle(handleNumber);
            return new Rect(handle.X - HandleSize / 2, handle.Y - HandleSize / 2, HandleSize, HandleSize);
        }
    }
}
