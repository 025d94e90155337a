using System.Collections.Generic;
using ALDADEX.Canvas;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;

namespace ALDADEX.HVG
{
    /// <summary>
    /// Undo entry for a change of draw order: the constructor takes the order before the change,
    /// NewState the order after it. Both hold every visual.
    /// </summary>
    internal class CommandChangeOrder : CommandBase
    {
        private readonly List<PropertiesOfVisual> iListBefore;
        private List<PropertiesOfVisual> iListAfter;

        public CommandChangeOrder(HVGEditCanvas drawingCanvas)
        {
            iListBefore = FillList(drawingCanvas, false);
        }

        public void NewState(HVGEditCanvas drawingCanvas)
        {
            iListAfter = FillList(drawingCanvas, false);
        }

        public override void Undo(HVGEditCanvas drawingCanvas)
        {
            ChangeOrder(drawingCanvas, iListBefore);
        }

        public override void Redo(HVGEditCanvas drawingCanvas)
        {
            ChangeOrder(drawingCanvas, iListAfter);
        }

        /// <summary>
        /// Snapshots the visuals in draw order, all of them or only the selected ones.
        /// </summary>
        internal static List<PropertiesOfVisual> FillList(HVGEditCanvas drawingCanvas, bool selectedOnly)
        {
            var list = new List<PropertiesOfVisual>();
            foreach (var visual in drawingCanvas.VectorSubElement)
            {
                if (!selectedOnly || visual.IsSelected)
                {
                    list.Add(visual.Properties.Clone());
                }
            }
            return list;
        }

        /// <summary>
        /// Rebuilds the whole canvas from the list, the last one on top.
        /// </summary>
        private static void ChangeOrder(HVGEditCanvas drawingCanvas, List<PropertiesOfVisual> list)
        {
            drawingCanvas.VectorSubElement.Clear();
            foreach (var item in list)
            {
                drawingCanvas.VectorSubElement.Add(item.CreateVisual<EditableVisual>(item.ID));
            }
            drawingCanvas.RefreshClip();
        }
    }
}
