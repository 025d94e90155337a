using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VelviBex.Model;
using VelviBex.Utils;
using WELLERO.Model;

namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// This editing tool will should be used for the remote control to control features like
    /// double clickable items, temperature setter and similar.
    /// </summary>
    public class EditToolPointerForRemoteControl : EditToolPointerBase
    {
        /// <summary>
        /// Delay for long-click processing.
        /// </summary>
        private const Int32 LongClickDelay = 1000;

        /// <summary>
        /// Delay for double click processing.
        /// </summary>
        private const Int32 DoubleClickDelay = 300;

        /// <summary>
        /// First click time
        /// </summary>
        private Int32 iFirstClickTime = 0;

        /// <summary>
        /// RAM vector index to use for sending.
        /// </summary>
        private volatile Int32 iRamVectorIndex;


        #region GetCursor()

        /// <summary>
        /// You can override this method to implement your own hover cursor
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="point"></param>
        /// <returns>None or Cursor object.</returns>
        protected override Cursor GetCursor(HomeDrawingViewModel vm, Point point)
        {
            // The hand cursor is shown over anything this tool reacts to on release: clickables,
            // user-settings icons and memory-cell labels.
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            if (fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point) != null) return Cursors.Hand;

            foreach (VEInVDProperties veInVD in fvm.FloorModel.VectorDrawing.VectorElements)
            {
                if (veInVD.UserSettingsDisplayVEProperties != null && veInVD.UserSettingsDisplayVEProperties.BoundingRect.Contains(point))
                {
                    return Cursors.Hand;
                }

                if (veInVD.AllAttachedSpecialVEProperties.Any(p => p is MemCellInVEProperties))
                {
                    IEnumerable<MemCellInVEProperties> memCellsInVE = from p in veInVD.AllAttachedSpecialVEProperties
                                                                      where p is MemCellInVEProperties
                                                                      select (p as MemCellInVEProperties);
                    foreach (MemCellInVEProperties mcinVE in memCellsInVE)
                    {
                        if (mcinVE != null && mcinVE.ClickableBoundingRect.Contains(point))
                        {
                            return Cursors.Hand;
                        }
                    }
                }
            }

            return Cursors.None;
        }
        #endregion

        #region GetTooltip()
        /// <summary>
        /// You can override this method to implement your own detection.
        /// </summary>
        /// <param name="fvm"></param>
        /// <param name="point">Point.</param>
        /// <returns>Tooltip text for a given display point. Null if none.</returns>
        protected override String GetTooltip(FloorViewModel fvm, Point point)
        {
            // The tooltip text takes priority; after it come the connection-problem warning and
            // then the low-battery warning.
            WELLERO.Model.VDProperties.DataOfElementUnderCursor dataOfElementUnderCursor = fvm.FloorModel.VectorDrawing.GetDataOfElementUnderCursor(point, true);

            if (dataOfElementUnderCursor.Tooltip != null) return dataOfElementUnderCursor.Tooltip;
            else if (dataOfElementUnderCursor.IsIconWithConnectionProblem) return String.Format(EditToolPointerForRemoteControl_Res.ElementWithIdHasNoConnection, dataOfElementUnderCursor.VE.VE.VectorElementName.Phrase, dataOfElementUnderCursor.VE.StandardROMObjectProperties.ObjectId);
            else if (dataOfElementUnderCursor.IsIconWithBatteryProblem) return String.Format(EditToolPointerForRemoteControl_Res.ElementHasLowBatteryLevel, dataOfElementUnderCursor.VE.VE.VectorElementName.Phrase, dataOfElementUnderCursor.VE.StandardROMObjectProperties.ObjectId);
            return null;
        }
        #endregion

        #region ProcessPointerButtonDown()

        /// <summary>
        /// You can override this method do implement your own pointer button down operation.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the event was processed entirely. False otherwise.</returns>
        protected override Boolean ProcessPointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            // Resetting the time to zero here means that a release not preceded by a press on a
            // clickable is ignored by ProcessPointerButtonUp.
            iFirstClickTime = 0;

            FloorViewModel fvm = vm.SelectedFloorViewModel;
            if (fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point) == null)
            {
                foreach (VEInVDProperties veInVD in fvm.FloorModel.VectorDrawing.VectorElements)
                {
                    if (veInVD.UserSettingsDisplayVEProperties != null && veInVD.UserSettingsDisplayVEProperties.BoundingRect.Contains(point))
                    {
                        vm.ShowUserSettingsDialog(veInVD);
                        return true;
                    }

                    if (veInVD.AllAttachedSpecialVEProperties.Any(p=>p is MemCellInVEProperties))
                    {
                        IEnumerable<MemCellInVEProperties> memCellsInVE = from p in veInVD.AllAttachedSpecialVEProperties
                                                                          where p is MemCellInVEProperties
                                                                          select (p as MemCellInVEProperties);
                        foreach (MemCellInVEProperties mcinVE in memCellsInVE)
                        {
                            // An all-zero rectangle means the label has no clickable area. A
                            // truncated label shows its full text in a message box.
                            if (mcinVE != null && !(mcinVE.ClickableBoundingRect.Equals(new Rect(0, 0, 0, 0))) && mcinVE.ClickableBoundingRect.Contains(point))
                            {
                                if (mcinVE.Cutted) MessageBox.Show(mcinVE.FullText, mcinVE.MemCell.Description.Phrase, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.Yes);
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // The press time on a clickable is recorded so the release can tell a long click
                // from a short one.
                iFirstClickTime = Environment.TickCount;

                VEInVDProperties vEInVDProperties = vm.Correlations.IdsToReferences[fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point).VE.ID] as VEInVDProperties;
                if(vEInVDProperties==null) throw new Exception(String.Format(EditToolPointerForRemoteControl_Res.Exception_VeMustBeAVEInVDProperties, fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point).VE));

                if (!fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point).VSE.MemCellId.HasValue)
                    throw new Exception(String.Format(EditToolPointerForRemoteControl_Res.Exception_VSEWithClickedTypeHasToHasAssignedMemoryCell, fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point).VE));
                // The RAM index is resolved at press time under the lock, because the delayed
                // single-click thread reads it later.
                Int32[] ramIndexTable = vm.Correlations.GenerateRAMIndexTable();
                lock (iSyncLock)
                {
                    Int32 memCellId = fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point).VSE.MemCellId.Value;
                    iRamVectorIndex = vm.Correlations.CalcRamVectorIndex(vEInVDProperties, vEInVDProperties.VE.GetRAMCell(memCellId), ramIndexTable);
                }
                return true;
            }

            return false;
        }
        #endregion

        #region ProcessPointerButtonUp()

        /// <summary>
        /// You can override this method do implement your own pointer button up operation.
        /// </summary>
        /// <param name="vm">The view model.</param>
        /// <param name="button">The button.</param>
        /// <param name="point">The point.</param>
        /// <returns>True if the event was processed entirely. False otherwise.</returns>
        protected override Boolean ProcessPointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, Point point)
        {
            FloorViewModel fvm = vm.SelectedFloorViewModel;

            // A hold longer than LongClickDelay (1000 ms) sends value 3 at once, with no
            // double-click wait.
            if (fvm.FloorModel.VectorDrawing.SelectClickableUnderPoint(point) == null || iFirstClickTime == 0) return false;
            else if ((Environment.TickCount - iFirstClickTime) > LongClickDelay)
            {
                VelviBex.Model.ConToPcb.Singleton.SendWriteRam(iRamVectorIndex, new byte[] {LongClick});

                return true;
            }

            // The first short release starts a 300 ms timer. A second release inside that window
            // sends 4 and cancels the pending single click.
            lock (iSyncLock)
            {
                if (!iClickableClickedOnce)
                {
                    iClickableClickedOnce = true;
                    System.Threading.ThreadPool.QueueUserWorkItem(ClickableWaitForSecondClick, iRamVectorIndex);
                }
                else
                {
                    iClickableClickedOnce = false;
                    VelviBex.Model.ConToPcb.Singleton.SendWriteRam(iRamVectorIndex, new byte[] {doubleClick});
                }
            }

            return true;
        }

        private void ClickableWaitForSecondClick(object data)
        {
            // If the flag is still set after the delay, no second release came, so a single click
            // (value 2) is sent.
            System.Threading.Thread.Sleep(DoubleClickDelay);

            lock (iSyncLock)
            {
                // Clearing the press time here means a release arriving after this point without a
                // new press is ignored.
                iFirstClickTime = 0;

                if (iClickableClickedOnce == false) return;

                iClickableClickedOnce = false;
                VelviBex.Model.ConToPcb.Singleton.SendWriteRam((Int32) data, new byte[] {ShortClick});
            }
        }
        #endregion

        #region DoubleClick()

        /// <summary>
        /// We don't want double-click message to be parsed. We don't want inadvertent clicks between two simple clicks.
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="pb"></param>
        /// <param name="point"></param>
        public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, Point point)
        {
        }

        #endregion
        #region Double click

        /// <summary>
        /// Used for double click
        /// </summary>
        private volatile bool iClickableClickedOnce;

        /// <summary>
        /// Lock object for this class.
        /// </summary>
        private readonly Object iSyncLock = new Object();

        /// <summary>
        /// Constant for elements that get clicked one time.
        /// </summary>
        private const Int32 ShortClick = 2;

        /// <summary>
        /// Constant for elements that get stuck.
        /// </summary>
        private const Int32 LongClick = 3;

        /// <summary>
        /// Constant for elements that are doubleclickable.
        /// </summary>
        private const Int32 doubleClick = 4;
        #endregion
    }
}
