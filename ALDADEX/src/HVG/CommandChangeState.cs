using System.Collections.Generic;
using ALDADEX.Canvas;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.Editable;

namespace ALDADEX.HVG
{
    /// <summary>
    /// Undo entry for a change of the selected visuals: the constructor takes them before the
    /// change, NewState after it.
    /// </summary>
    internal class CommandChangeState : CommandBase
    {
        private readonly List<PropertiesOfVisual> iListBefore;
        private List<PropertiesOfVisual> iListAfter;

        public CommandChangeState(HVGEditCanvas drawingCanvas)
        {
            iListBefore = CommandChangeOrder.FillList(drawingCanvas, true);
        }

        public void NewState(HVGEditCanvas drawingCanvas)
        {
            iListAfter = CommandChangeOrder.FillList(drawingCanvas, true);
        }

        public override void Undo(HVGEditCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas, iListBefore);
        }

        public override void Redo(HVGEditCanvas drawingCanvas)
        {
            ReplaceObjects(drawingCanvas, iListAfter);
        }

        /// <summary>
        /// Replaces each visual whose ID is in the list at the same index, so the draw order is
        /// kept. Other visuals and IDs no longer on the canvas are left alone.
        /// </summary>
        private static void ReplaceObjects(HVGEditCanvas drawingCanvas, List<PropertiesOfVisual> list)
        {
            for (int i = 0; i < drawingCanvas.VectorSubElement.Count; i++)
            {
                foreach (var item in list)
                {
                    if (item.ID == drawingCanvas.VectorSubElement[i].Properties.ID)
                    {
                        drawingCanvas.VectorSubElement.RemoveAt(i);
                        drawingCanvas.VectorSubElement.Insert(i, item.CreateVisual<EditableVisual>(item.ID));
                        break;
                    }
                }
            }
            drawingCanvas.RefreshClip();
        }
    }
}
