using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ALDADEX.TELBENIA;

namespace ALDADEX.Canvas
{
    /// <summary>
    /// Surface of the element composer: the placed library sub-elements, drawn at half size, the
    /// document being composed, the tools and the undo/redo history.
    /// </summary>
    public class TELBENIAComposeCanvas : MultiVectorSubElementCanvas
    {
        private readonly CommandHistory<CommandBase> iHistory = new CommandHistory<CommandBase>();
        private readonly Dictionary<TELBENIAEditToolType, TELBENIAEditTool> iTools = new Dictionary<TELBENIAEditToolType, TELBENIAEditTool>
        {
            { TELBENIAEditToolType.Pointer, new TELBENIAEditToolPointer() }
        };
        private TELBENIAEditToolType iTool;

        public TELBENIAComposeCanvas()
            : this(new List<TELBENIAComposeVSE>())
        {
        }

        private TELBENIAComposeCanvas(List<TELBENIAComposeVSE> vectorSubElements)
            : base(vectorSubElements)
        {
            VectorSubElements = vectorSubElements;
            TELBENIAComposeXML = new TELBENIAComposeSerializationHelper(this);
            // A background makes the empty area take mouse input.
            Background = Brushes.Transparent;
            SnapGridSize = 10;
            SizeChanged += (s, e) => RefreshClip();
        }

        /// <summary>
        /// The placed sub-elements in draw order. Change it only through the methods below, which
        /// keep the visuals of the canvas in step.
        /// </summary>
        public new List<TELBENIAComposeVSE> VectorSubElements { get; private set; }

        public IEnumerable<TELBENIAComposeVSE> Selection
        {
            get { return VectorSubElements.Where(vse => vse.IsSelected).ToList(); }
        }

        /// <summary>
        /// The element being composed.
        /// </summary>
        public TELBENIAComposeSerializationHelper TELBENIAComposeXML { get; private set; }

        public int SnapGridSize { get; set; }

        public TELBENIAEditToolType Tool
        {
            get { return iTool; }
            set
            {
                iTool = value;
                iTools[iTool].SetCursor(this);
            }
        }

        public void AddVectorSubElement(TELBENIAComposeVSE vse)
        {
            VectorSubElements.Add(vse);
            InvalidateVisual();
        }

        /// <summary>
        /// Places the library sub-element that the helper names, with a new ID, at half size as the
        /// default and current presets set it, and records the placing for undo.
        /// </summary>
        public void PlaceVectorSubElement(TELBENIA_VSESerializationHelper vseXml)
        {
            TELBENIAComposeVSE vse = vseXml.CreateTELBENIAComposeVSEWithNewID(this, 0.5, TELBENIAComposeXML.GetDefaultPreset(), TELBENIAComposeXML.GetCurrentPreset());
            AddVectorSubElement(vse);
            RefreshClip();
            AddCommandToHistory(new CommandAdd(vse));
        }

        public void InsertVectorSubElement(int index, TELBENIAComposeVSE vse)
        {
            VectorSubElements.Insert(index, vse);
            InvalidateVisual();
        }

        /// <summary>
        /// The sub-element's visuals leave the canvas with it.
        /// </summary>
        public void RemoveVectorSubElement(TELBENIAComposeVSE vse)
        {
            vse.Clear();
            VectorSubElements.Remove(vse);
        }

        public void RemoveVectorSubElementAt(int index)
        {
            RemoveVectorSubElement(VectorSubElements[index]);
        }

        public void ClearAllVectorSubElements()
        {
            foreach (TELBENIAComposeVSE vse in VectorSubElements)
                vse.Clear();
            VectorSubElements.Clear();
        }

        /// <summary>
        /// Clips every visual to the canvas as it is sized now.
        /// </summary>
        public void RefreshClip()
        {
            var clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
            foreach (TELBENIAComposeVSE vse in VectorSubElements)
            {
                foreach (var visual in vse)
                    visual.SetClipping(clip);
            }
        }

        /// <summary>
        /// Draws every sub-element again, with its selection frame where selected.
        /// </summary>
        public void RedrawShapes()
        {
            foreach (TELBENIAComposeVSE vse in VectorSubElements)
                vse.Refresh(vse.IsSelected);
        }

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

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            iTools[iTool].OnMouseDown(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            iTools[iTool].OnMouseMove(this, e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            iTools[iTool].OnMouseUp(this, e);
        }
    }
}
