using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ALDADEX.HVG;
using WELLERO.VectorSubElements;
using WELLERO.Visuals.Editable;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Drawing surface of the shape editor. It holds one editable vector sub-element, forwards
    /// the mouse to the active tool, keeps the pen, brush and font given to new shapes and the
    /// undo/redo history.
    /// </summary>
    public class HVGEditCanvas : SingleVectorSubElementCanvas
    {
        private readonly CommandHistory<CommandBase> iHistory = new CommandHistory<CommandBase>();

        public HVGEditCanvas()
        {
            VectorSubElement = new VectorSubElement<EditableVisual>(this);
            // A background makes the empty area take mouse input.
            Background = Brushes.Transparent;
            SnapGridSize = 10;
            Pen = new Pen(Brushes.Black, 1);
            TextFontFamilyName = "Arial";
            TextFontSize = 12;
            TextFontStyle = FontStyles.Normal;
            TextFontWeight = FontWeights.Normal;
            TextFontStretch = FontStretches.Normal;
            SizeChanged += (s, e) => RefreshClip();
        }

        public VectorSubElement<EditableVisual> VectorSubElement
        {
            get { return (VectorSubElement<EditableVisual>)iVSE; }
            private set { iVSE = value; }
        }

        /// <summary>
        /// The selected visuals in draw order.
        /// </summary>
        public IEnumerable<EditableVisual> Selection
        {
            get { return VectorSubElement.Where(v => v.IsSelected).ToList(); }
        }

        /// <summary>
        /// The visual on top, which is the one a tool is creating; null on an empty canvas.
        /// </summary>
        public EditableVisual NewestVisual
        {
            get { return VectorSubElement.Count > 0 ? VectorSubElement[VectorSubElement.Count - 1] : null; }
        }

        /// <summary>
        /// The tool that gets the mouse; null leaves the canvas inert.
        /// </summary>
        public HVGEditToolObject Tool { get; set; }

        public int SnapGridSize { get; set; }

        public Pen Pen { get; set; }

        public Brush Brush { get; set; }

        public string TextFontFamilyName { get; set; }

        public double TextFontSize { get; set; }

        public FontStyle TextFontStyle { get; set; }

        public FontWeight TextFontWeight { get; set; }

        public FontStretch TextFontStretch { get; set; }

        public void Undo()
        {
            iHistory.Undo(command => command.Undo(this));
        }

        public void Redo()
        {
            iHistory.Redo(command => command.Redo(this));
        }

        internal void AddCommandToHistory(CommandBase command)
        {
            iHistory.Add(command);
        }

        public void SelectAll()
        {
            HVGHelpers.SelectAll(this);
        }

        public void UnselectAll()
        {
            HVGHelpers.UnselectAll(this);
        }

        public void DeleteSelection()
        {
            HVGHelpers.DeleteSelection(this);
        }

        public void DeleteAll()
        {
            HVGHelpers.DeleteAll(this);
        }

        public void MoveSelectionToFront()
        {
            HVGHelpers.MoveSelectionToFront(this);
        }

        public void MoveSelectionToBack()
        {
            HVGHelpers.MoveSelectionToBack(this);
        }

        /// <summary>
        /// Gives the pen to the selected shapes that have no shared pen, as one undo step.
        /// </summary>
        public void ApplyPen(Pen value)
        {
            HVGHelpers.ApplyPen(this, value, true);
        }

        /// <summary>
        /// Gives the brush to the selected shapes that have no shared brush, as one undo step.
        /// </summary>
        public void ApplyBrush(Brush value)
        {
            HVGHelpers.ApplyBrush(this, value, true);
        }

        /// <summary>
        /// The font applies go to the selected texts only, each as one undo step.
        /// </summary>
        public void ApplyFontFamily(string value)
        {
            HVGHelpers.ApplyFontFamily(this, value, true);
        }

        public void ApplyFontStyle(FontStyle value)
        {
            HVGHelpers.ApplyFontStyle(this, value, true);
        }

        public void ApplyFontWeight(FontWeight value)
        {
            HVGHelpers.ApplyFontWeight(this, value, true);
        }

        public void ApplyFontStretch(FontStretch value)
        {
            HVGHelpers.ApplyFontStretch(this, value, true);
        }

        public void ApplyFontSize(double value)
        {
            HVGHelpers.ApplyFontSize(this, value, true);
        }

        /// <summary>
        /// True when a selected shape differs from the pen, brush or, for a text, the font of the
        /// canvas.
        /// </summary>
        public bool CanApplyProperties
        {
            get { return HVGHelpers.CanApplyProperties(this); }
        }

        /// <summary>
        /// Gives the pen, brush and font of the canvas to the selected shapes, as one undo step.
        /// </summary>
        public void ApplyProperties()
        {
            HVGHelpers.ApplyProperties(this);
        }

        /// <summary>
        /// Clips every visual to the canvas as it is sized now.
        /// </summary>
        public void RefreshClip()
        {
            var clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            foreach (EditableVisual visual in VectorSubElement)
            {
                visual.SetClipping(clip);
            }
        }

        /// <summary>
        /// Presses of the left button go to the tool, and of the right button while a shape holds
        /// the mouse (the polyline finishes on it).
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (Tool != null && (e.ChangedButton == MouseButton.Left || (e.ChangedButton == MouseButton.Right && IsMouseCaptured)))
                Tool.OnMouseDown(this, e);
        }

        /// <summary>
        /// Moves go to the tool while it holds the mouse, or with the left button up so it can
        /// set its cursor; a drag that started outside the canvas does not reach it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Tool != null && (IsMouseCaptured || e.LeftButton == MouseButtonState.Released))
                Tool.OnMouseMove(this, e);
        }

        /// <summary>
        /// Only the release of the left button that ends a drag started on the canvas goes to the
        /// tool.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (Tool != null && e.ChangedButton == MouseButton.Left && IsMouseCaptured)
                Tool.OnMouseUp(this, e);
        }
    }
}
