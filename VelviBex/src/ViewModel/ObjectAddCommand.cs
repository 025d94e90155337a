/*
 * Undo/redo command for a vector element dropped on a floor. Execute switches the drawing to the
 * stored floor, places the element again at the stored drawing point and maps the stored guid to
 * its current ID. Rollback removes the element and keeps a fresh copy for the next Execute, so the
 * guid key stays the same across repeated undo and redo.
 */
using System;
using System.Windows;
using VelviBex.ViewModel.Tools.Clipboard;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Model;

namespace VelviBex.ViewModel
{
	internal class ObjectAddCommand : IOperationCommand
	{
		private readonly FloorViewModel _floorViewModel;
		private VEInVDProperties _veInVd;
		private readonly VEInVDPropertiesFactory _veInVdFactory;
		private readonly Point _point;
		private Guid _guid;
		private readonly HomeDrawingViewModel _viewModel;

		#region Constructors
		internal ObjectAddCommand(FloorViewModel floorViewModel, VEInVDProperties veInVd, VEInVDPropertiesFactory veInVdFactory, Point point, Guid guid, HomeDrawingViewModel viewModel)
		{
			this._floorViewModel = floorViewModel;
			this._veInVd = veInVd;
			this._veInVdFactory = veInVdFactory;
			this._point = point;
			this._guid = guid;
			this._viewModel = viewModel;
		}
		#endregion

		#region Class' members

		public bool Execute()
		{
			if (!ReferenceEquals(_viewModel.SelectedFloorViewModel, _floorViewModel))
			{
				_viewModel.SelectedFloorViewModel = _floorViewModel;
			}

			// Resets the ID before the factory sets the element up again; the guid entry below
			// then records whatever ID results.
			this._veInVd.StandardROMObjectProperties.ObjectId = 0;
			_veInVdFactory.Update(_floorViewModel.FloorModel, this._veInVd, _point, true);
			_floorViewModel.ParentHomeDrawingViewModel.Objects[_guid] = _veInVd.ID;
			return true;
		}

		public bool Rollback()
		{
			// Removal acts on the currently selected floor, so that floor must be selected first.
			if (!ReferenceEquals(_viewModel.SelectedFloorViewModel, _floorViewModel))
			{
				_viewModel.SelectedFloorViewModel = _floorViewModel;
			}
			// Copies the values before Clear wipes the original; the copy becomes the element a
			// later Execute re-adds.
			var cleanVeInVd = new VEInVDProperties();
			BrinotiaClipboard.CopyVeInVdPropertiesValues(_veInVd, cleanVeInVd, false);
			_floorViewModel.ParentHomeDrawingViewModel.RemoveVectorElementFromCurrentlySelectedFloor(_veInVd);
			_veInVd.Clear();
			_veInVd = cleanVeInVd;
			_floorViewModel.ParentHomeDrawingViewModel.Objects.Remove(_guid);
			_floorViewModel.UnselectAllVe();
			_viewModel.UnselectAllObjects();
			return true;
		}

		#endregion
	}
}
