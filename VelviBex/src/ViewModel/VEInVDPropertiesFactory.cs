/*
 * Places a new vector element on a floor and wires it into the drawing. Update picks the parent
 * and the position: a mobile display cell under the point if there is one, otherwise the room
 * containing the point, otherwise the floor itself. UpdateVectorElement then sets the resource
 * path and translation, registers the element, adds it to the floor's drawing and links it to that
 * parent. ParentHomeDrawingViewModel must be set before Update is called, because every step goes
 * through it.
 */
using VelviBex.Model;
using VelviBex.Utils;
using WELLERO.Model;
using WELLERO.VectorSubElements;
using System.Windows;
using System.Windows.Media;
using log4net;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// This class is used to create VectorElements from Toolbox
    /// </summary>
    internal class VEInVDPropertiesFactory
    {
        #region Attributes
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");
        /// <summary>
        /// Backing field for ParentHomeDrawingViewModel; it is null until a caller sets it through
        /// that property.
        /// </summary>
        private HomeDrawingViewModel parentHomeDrawingViewModel;

        /// <summary>
        /// Parent over HomeDrawingViewModel (HHD)
        /// </summary>
        public HomeDrawingViewModel ParentHomeDrawingViewModel
        {
            get
            {
                return parentHomeDrawingViewModel;
            }
            set
            {
                parentHomeDrawingViewModel = value;
            }
        }
        #endregion

        /// <summary>
        /// Method that updates VE for given floor
        /// </summary>
        /// <param name="floor">current floor</param>
        /// <param name="veInVD">VE that will be updated</param>
        /// <param name="translateVector">position on floor</param>
        internal void Update(Floor floor, VEInVDProperties veInVD, Point translateVector, bool dropped = true)
        {
	        MobileDisplayProperties targetMD;
	        // Both conditions must hold: the lookup has to find a display and also report a cell
	        // index of zero or more, so a display hit with a negative index is handled like a
	        // point on the floor.
	        int targetMemCellIndex;
	        if (ParentHomeDrawingViewModel.SelectMobileDisplayUnderPoint(translateVector, out targetMD, out targetMemCellIndex) && targetMemCellIndex >= 0)
	        {
		        var targetCellRect = targetMD.CellRectangles[targetMemCellIndex];
		        // The element snaps to the top-left corner of the cell rectangle, whatever point
		        // was passed, and it is added to the drawing before AttachVeToCell records it on
		        // the cell.
		        UpdateVectorElement(floor, veInVD, targetCellRect.X, targetCellRect.Y, targetMD);
		        targetMD.AttachVeToCell(targetMemCellIndex, veInVD);

		        AppFlowLog.Debug("Added " + veInVD.ToShortString() + " On parent MobileDisplay. On parent Floor: " + floor.Name);
	        }
	        else
	        {

		        IRomObject parentObject = floor;
		        // The room is looked up at the unshifted point, before the drop offset below is
		        // applied, so the parent follows the pointer rather than the shifted position.
		        Room parentRoom = floor.TryGetRoomAtPoint(translateVector);
		        if (dropped)
		        {
			        // When dropped, the point moves by (-50, -50) passed through the inverse real
			        // scale; if the scale leaves that offset unchanged, a drop at (300, 200)
			        // places the element's corner at (250, 150).
			        Point t = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale(new Point(-50, -50));
			        TranslateTransform transformDrop = new TranslateTransform(t.X, t.Y);
			        translateVector = transformDrop.Transform(translateVector);
		        }


		        if (parentRoom != null)
		        {
			        parentObject = parentRoom;
		        }

		        UpdateVectorElement(floor, veInVD, translateVector.X, translateVector.Y, parentObject);
	        }
        }

	    #region Private methods

        /// <summary>
        /// Updates VectorElement on current floor 
        /// </summary>
        /// <param name="floor">Current floor object</param>
        /// <param name="veInVD">VectorElement that should be updated</param>
        /// <param name="left">Absolute x-position on floor</param>
        /// <param name="top">Absolute y-position on floor</param>
        private void UpdateVectorElement(Floor floor, VEInVDProperties veInVD, double left, double top, IRomObject parent)
        {
            // The class and protocol name together form the key for the resource lookup that
            // supplies VERelativePath.
            VectorElementsManager.Key typeNumber = new VectorElementsManager.Key(veInVD.VE.Class, veInVD.VE.ProtocolName);
            veInVD.VERelativePath = VectorElementsManager.GetResourceDescriptorForTypeNumber(typeNumber).Path;
            veInVD.TranslateX = left;
            veInVD.TranslateY = top;

            // The object id is assigned before the element is added to the drawing and linked to
            // its parent, which both happen further down.
            ParentHomeDrawingViewModel.Correlations.RegisterAndAssignObjectId(veInVD);

            floor.VectorDrawing.AddVEInVDProperties(veInVD);
            veInVD.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority; // Keeps a moving VE on the children's layer.

            veInVD.FixBoundingRect(true);

            ParentHomeDrawingViewModel.AttachAdornerPaintEvent(veInVD);

            // With connections hidden, both input and output sub-elements are switched off; when
            // connections are shown, the flags are left as the element already had them.
            if (!ParentHomeDrawingViewModel.IsShowConnections)
            {
                veInVD.VE.AreInputVSEsVisible = false;
                veInVD.VE.AreOutputVSEsVisible = false;
            }

            ParentHomeDrawingViewModel.Correlations.CreateParentChildRelationship(parent, veInVD);
            // The invalidate request is the last step, after the element has been positioned,
            // added and parented.
            ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded(veInVD);            
        }

        #endregion
    }
}
