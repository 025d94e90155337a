using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using VelviBex.Command;
using VelviBex.Mediator;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using static VelviBex.Model.NotificationMessages;
using VelviBex.Model.ObjectIdGenerators;
using VelviBex.ProjectManagement.View;
using ModbusVersionAdd = VelviBex.ProjectManagement.View.ModbusVersion;
using VelviBex.View.Dialogs;
using VelviBex.ViewModel.Dialogs;
using VelviBex.ViewModel.Tools.Clipboard;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using log4net;

namespace VelviBex.ViewModel
{
	/// <summary>
	///	Class Represents ViewModel for <see cref="Floor"/>.
	/// </summary>
	public class FloorViewModel : ViewModelBase
	{
		private VEInVDPropertiesFactory _veInVdFactory;
		private List<SelectedVeViewModel> _selectedVEs;
		private bool _fHasSchematicImage;
		public virtual bool IsSystem{ get; } = false;
		private double _fSchematicImageOpacity = 50;
		public FloorViewModel(string displayName, HomeDrawingViewModel parentVm)
		{
			// Capacity of one fits the usual single selection; group selection grows the list past
			// it.
			_selectedVEs = new List<SelectedVeViewModel>(1);
			this.DisplayName	= displayName;
			this.ParentHomeDrawingViewModel = parentVm;
			this.EditableRoomViewModel = new EditableRoomViewModel(parentVm);
			// The factory is kept for the life of this view model so undo commands registered
			// later can place the element again with the same factory.
			_veInVdFactory = new VEInVDPropertiesFactory{ ParentHomeDrawingViewModel = ParentHomeDrawingViewModel };
		}

		/// <summary>
		///  Clears all data in View Model.
		/// </summary>
		public void Clear()
		{
			this.DisplayName = "";
			if (EditableRoomViewModel != null) EditableRoomViewModel.Clear();
			DetachFloorModel();
		}

		public void AttachFloorModel( Floor floor )
		{
			// Detaching first unhooks the previous floor, so an old Floor never keeps raising
			// change events into this view model.
			DetachFloorModel();
			FloorModel = floor;
			// Removing before adding keeps one subscription even if the same Floor is attached
			// twice.
			FloorModel.PropertyChanged -=iFloor_PropertyChanged;
			FloorModel.PropertyChanged +=iFloor_PropertyChanged;
		}

		public void DetachFloorModel()
		{
			if (FloorModel != null) FloorModel.PropertyChanged -=iFloor_PropertyChanged;
			FloorModel = null;
		}

		/// <summary>
		/// Event handler that raises its event on PropertyChanged in Floor.
		/// </summary>
		private void iFloor_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// A null property name tells WPF bindings that every property may have changed, since
			// any Floor change can affect several derived values here.
			OnPropertyChanged( null );
		}

		public Floor FloorModel{ get; private set; }

		/// <summary>
		/// Returns especial VectorElement which has given point inside its bounds, or null, if there is no such ve.
		/// </summary>
		/// <param name="point">Point see above.</param>
		/// <returns>Especial VectorElement or null.</returns>
		public IRomObject GetElementFromPoint( Point point )
		{
			return GetElementFromPoint( point, true );
		}
		public IRomObject GetElementFromPoint( Point point, bool visible )
		{
			// Mobiles take priority over rooms; a room matches only when its Visible flag equals
			// the requested one, so passing false searches hidden rooms only.
			return ParentHomeDrawingViewModel.GetMobileFromPoint( point ) ??(IRomObject)
			        (from room in FloorModel.Rooms where visible == room.Visible && ((PropertiesOfVisual)room.Walls).Contains( point ) select room).FirstOrDefault();
		}

		public void UpdateName( string name )
		{
			this.DisplayName = name;
			if (FloorModel != null)
				FloorModel.Name = name;
			this.OnPropertyChanged( "DisplayName" );
		}

		/// <summary>
		/// ParentViewmodel of class HomeDrawingViewModel.
		/// </summary>
		/// <value>The parent home drawing view model.</value>
		public HomeDrawingViewModel ParentHomeDrawingViewModel{ get; private set; }

		/// <summary>
		/// Zero-based position of this instance in the parent's Floors, found by reference; throws
		/// when this view model is not in that list.
		/// </summary>
		public int FloorViewModelNumber
		{
			get
			{
				var i = 0; 
				foreach (var floorViewModel in (ParentHomeDrawingViewModel).Floors)
				{
					if (ReferenceEquals( floorViewModel, this ))
						return i;
					i++;
				}
				throw new Exception( "FloorViewModel.FloorViewModelNumber" );
			}
		}

		/// <summary>
		/// Selects and handles VectorElement according to <see cref="add"/> as a single element or in group selection.
		/// </summary>
		/// <returns>True on operation success, false on failure.</returns>
		public virtual bool SelectVe( VEInVDProperties ve, bool add = false )
		{
			// Without add, the selection is replaced by this one element, which gets the default
			// selection number.
			if (!add)
			{
				UnselectAllVe();
				SelectedVe = new SelectedVeViewModel( ParentHomeDrawingViewModel, ve );
				ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded( SelectedVe );
				return true;
			}
			// An element already selected, matched by ID, is only invalidated and not added a
			// second time, so duplicates never enter the list.
			foreach (var item in _selectedVEs)
			{
				if (item == null || item.SelectedVe.ID != ve.ID) continue;
				item.Invalidate();
				return true;
			}
			// The new entry's number is one past the current count, so the first group member is
			// 1, the second 2, and so on.
			SelectedVe = new SelectedVeViewModel( ParentHomeDrawingViewModel, ve, _selectedVEs.Count + 1 );
			ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded( SelectedVe );
			return true;
		}

		/// <summary>
		/// Unselects all currently selected VectorElements.
		/// </summary>
		public void UnselectAllVe()
		{
			foreach (SelectedVeViewModel selVe in _selectedVEs)
				if (selVe!=null)selVe.Clear();
			_selectedVEs.Clear();
		}

		/// <summary>
		/// Calls Clear() from the SelectedVE, then deletes it.
		/// </summary>
		public void ClearSelectedVe()
		{
			if (SelectedVe != null) SelectedVe.Clear();
			// Removes only the most recent selection; earlier group members stay selected.
			_selectedVEs.Remove( SelectedVe );
			SelectedVe = null;
		}

		/// <summary>
		/// The current selection is always the last one added; the setter appends rather than
		/// replaces, so it is private and used only by SelectVe.
		/// </summary>
		public SelectedVeViewModel SelectedVe
		{
			get{ return _selectedVEs.Any() ?_selectedVEs.Last() : null; }
			private set {  _selectedVEs.Add( value );}
		}

		public List<SelectedVeViewModel> AllSelectedVEs
		{
			get { return _selectedVEs; }
		}
		public EditableRoomViewModel EditableRoomViewModel{ get; set; }

		public void AttachSchematicImageSource(ImageSource image)
		{
			// An image already attached is cleared and reported deleted before the new one goes
			// in, so the view never holds two schematic images.
			if (HasSchematicImage)
			{
				HasSchematicImage = false;
				ParentHomeDrawingViewModel.Events.SuggestInvalidateForDeleted(FloorModel.SchematicImage);
				FloorModel.SchematicImage.Clear();
			}
			// The image takes the stored opacity and the current drawing scale when attached.
			FloorModel.SchematicImage.AttachImageSource(image, SchematicImageOpacity, ParentHomeDrawingViewModel.DTP.Scale);
			ParentHomeDrawingViewModel.Events.SuggestInvalidateForAdded(FloorModel.SchematicImage);
			HasSchematicImage = true;
			OnPropertyChanged("SchematicImageVisible");
		}

		public double SchematicImageOpacity 
		{
			get{ return _fSchematicImageOpacity; }
			set
			{
				// Equal values return early so that no change notice and no model write happen.
				if (_fSchematicImageOpacity == value) return;
				_fSchematicImageOpacity = value;
				OnPropertyChanged("SchematicImageOpacity");
				FloorModel.SchematicImage.Opacity = _fSchematicImageOpacity;
			}
		}

		public bool  SchematicImageVisible
		{
			get
			{
				// Without an attached image this reports false without reading the floor's image.
				if (!HasSchematicImage)
					return false;
				return FloorModel.SchematicImage.Visible;
			}
			set
			{
				FloorModel.SchematicImage.Visible = value;
				OnPropertyChanged("SchematicImageVisible");
				if (value)
				{
					ParentHomeDrawingViewModel.Events.SuggestInvalidateForShown(FloorModel.SchematicImage);
				}
				else
				{
					ParentHomeDrawingViewModel.Events.SuggestInvalidateForHidden(FloorModel.SchematicImage);
				}
			}
		}
		
		public bool HasSchematicImage
		{
			get{ return _fHasSchematicImage; }
			set{ if (_fHasSchematicImage == value) return; _fHasSchematicImage = value; OnPropertyChanged("HasSchematicImage"); }
		}

		public int Id { get { return FloorModel.StandardROMObjectProperties.ObjectId; } }

		/// <summary>
		/// Off the remote-control view every floor counts as visible; on it, the floor's own flag
		/// decides.
		/// </summary>
		public bool IsVisible { get { return !ParentHomeDrawingViewModel.IsOnRemoteControl || FloorModel.IsVisibleOnRemoteControl; } }

		public void AddRoom( Room room )
		{
			// The parent-child correlation is created before the room joins the floor.
			FloorModel.ParentHomeDrawing.Correlations.CreateParentChildRelationship( FloorModel, room );
			FloorModel.AddRoom( room );
		}

		public bool IsPointInsideAnyRoom( Point p )
		{
			// Incoming point is in display coordinates; the floor tests in drawing coordinates.
			p = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale( p );
			return FloorModel.IsPointInsideAnyRoom( p );
		}

		public void TranslateChildrenOf( Room room, double dx, double dy )
		{
			// Only vector-element children move; hidden children are skipped and stay in place.
			var children = ParentHomeDrawingViewModel.Correlations.GetChildren( room.StandardROMObjectProperties.ObjectId ).OfType<VEInVDProperties>();
			var event_args = new HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs();
			foreach (var child in children)
			{
				if (!child.Visible) continue;
				child.TranslateX +=dx;
				child.TranslateY +=dy;
				child.FixBoundingRect(true);
				// Each moved child is marked as not yet drawn and collected, so one combined
				// invalidate redraws them all after the loop.
				child.VisualRepresentationState = VisualRepresentationState.ExistsButNotVisible;
				event_args.AddVisualRepresentation(child);
				ParentHomeDrawingViewModel.RedrawAllConnectionsAndSpecialVesFor(child);
			}
			ParentHomeDrawingViewModel.Events.SuggestInvalidate(event_args);
		}

		public virtual bool IsDropAllowed()
		{
			return true;
		}

		public void AddVectorElementAtPosition( VEInVDProperties veInVd, Point point)
		{
			var viewModel = ParentHomeDrawingViewModel.ParentViewModel.ParentViewModel as ApplicationMainViewModel;
			// With a connection open and a server type other than the ModBus one, ModBus master
			// elements are refused and a dialog shows instead.
			if (ConToPcb.Singleton.IsOpened && viewModel?.FlashInfo?.ServerType != (byte)FirmwareType.ModBusAsix && veInVd.VE.Protocol == VEProtocol.ModBusMaster)
			{
				var modbusMod = new ModbusVersionAdd();
				modbusMod.ShowDialog();
				return;
			}
			// Converted once here; this drawing-space point is also kept by the undo command.
			point = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale( point );

			ComposePreset selectedPreset = ComposePreset.Unknown;
			PresetSelectorViewModel presetSelectorViewModel = null;
			// The preset chooser appears only when more than one preset is active; otherwise the
			// preset stays Unknown and none is applied.
			if( veInVd.VE.ActivePresets.Count() > 1 )
			{
				presetSelectorViewModel = new PresetSelectorViewModel( ParentHomeDrawingViewModel, veInVd );
				PresetSelectorView presetSelector = new PresetSelectorView( presetSelectorViewModel );
				presetSelector.Owner = System.Windows.Application.Current.MainWindow;
				presetSelector.ShowDialog();
				selectedPreset = presetSelector.Preset;
			}

			var placed = PositionVectorElement( veInVd, point );

			if( placed )
			{
                // Null when no chooser was shown, in which case nothing is applied.
                presetSelectorViewModel?.ApplyPreset(selectedPreset);

                // Startup Dependend ROM - addition of element description rom for vectorelement
                veInVd.VE.ROMCells.Add(VectorElementMapper.GetNewDescriptionRom());

				// mem cells editor window handling
				if (veInVd.VE.FilterCategory == VEFilterCategory.Jungi && (veInVd.VE.Protocol == VEProtocol.PCB || veInVd.VE.Protocol == VEProtocol.ModBusMaster))
				{
					((ProjectContextMenuViewModel)ParentHomeDrawingViewModel.ContextMenuViewModel).InitializeCommandsForPreset(veInVd);
					// Reads the context-menu commands just rebuilt for this element by the line
					// above.
					var firstVeCM = ParentHomeDrawingViewModel.ContextMenuViewModel;
					if (firstVeCM.Commands.ContainsKey(ContextMenuCommandType.EditROMCells))
					{
						var meCellCM = (ProjectContextMenuViewModel.EditMemCellViewModel)firstVeCM.Commands[ContextMenuCommandType.EditROMCells][0];
						var eventArgs = new HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs();
						var memCells = new List<MEMCellData>();
						switch (meCellCM.CellType)
						{
							case MemCellType.ROMCell:
								eventArgs.CellType = MemCellType.ROMCell;
								// Clones are handed to the editor so its edits don't reach the
								// element's cells until accepted.
								memCells.AddRange( meCellCM.VE.VE.ROMCells.Where( mcd => mcd.MemCellValueEditor != MemCellValueEditorTypes.None ).Select( mcd => (MEMCellData)mcd.Clone() ) );
								break;
							case MemCellType.RAMCell:
								eventArgs.CellType = MemCellType.RAMCell;
								memCells.AddRange( meCellCM.VE.VE.RAMCells.Where( mcd => mcd.MemCellValueEditor != MemCellValueEditorTypes.None ).Select( mcd => (MEMCellData)mcd.Clone() ) );
								break;
							// EEP cells give the editor an empty list and no cell type.
							case MemCellType.EEPCell:
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
						eventArgs.MemCells = new System.Collections.ObjectModel.ReadOnlyCollection<MEMCellData>( memCells.ToList() );
						var acceptCommand = new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs>( ((ProjectContextMenuViewModel)ParentHomeDrawingViewModel.ContextMenuViewModel).MemCellsEditorAcceptCommandExecuted );
						eventArgs.AcceptCommand = acceptCommand;
						eventArgs.VE = meCellCM.VE;
						// Marks the element as just dropped for the editor's accept handling.
						eventArgs.NewVe = true;
						ParentHomeDrawingViewModel.Events.SuggestMemCellsEditorWindow( eventArgs );
					}
				}
				else if (veInVd.VE.ROMCells.Any(p => p.Name.DefaultPhrase.Equals("elementName")) == false)
				{
					// A name cell is added only when none with that default phrase exists, so
					// repeated drops don't duplicate it.
					veInVd.VE.ROMCells.Add( VectorElementMapper.GetNewNameRom() );
				}

				// The guid is a stable key for this drop; undo and redo re-point it to whatever ID
				// the element gets each time.
				var guid = Guid.NewGuid();
				ParentHomeDrawingViewModel.Objects.Add( guid, veInVd.ID );
				// System floors place the element but register no undo step.
				if (!IsSystem) UndoRedoManager.Singleton.RegisterCommand( new ObjectAddCommand( this, veInVd, _veInVdFactory, point, guid, ParentHomeDrawingViewModel ) );
				Mediator.Mediator.NotificationMessageSend( SuccessNotifies.SuccessfullyDropped( TimeSpan.FromSeconds( 2 ) ) );
			}
			else
			{
				Mediator.Mediator.NotificationMessageSend( Errors.UnsuccessfullyDropped( TimeSpan.FromSeconds( 2 ) ) );
			}

			// notifies about finished attempt at drag and drop.
			Mediator.Mediator.NotifyColleagues( "DragAndDropFinished", placed);
		}

		/// <summary>
		///	Adds new VectorElement to the floor.
		/// </summary>
		/// <param name="key">Type number of new VectorElement.</param>
		/// <param name="point">Location where the VectorElement will be positioned, given in display coordinates.</param>
		public void AddVectorElementAtPosition(VectorElementsManager.Key key, Point point)
		{
			var veInVd = new VEInVDProperties();
			veInVd.AttachVEProperties( VectorElementsManager.GetVEPropertiesCloneForTypeNumber( key ) );
			veInVd.VE.CompatMode = ParentHomeDrawingViewModel.CompatMode;
			AddVectorElementAtPosition( veInVd, point );
		}
		
		/// <summary>
		/// Adds new VectorElement to the Floor <see cref="Floor"/>. Sets it up according to the given parameters.
		/// The method declares the VectorElement.
		/// The method handles exceptions.
		/// </summary>
		/// <param name="veInVd">Instance of VectorElement which will be set up and will be added to the Floor.</param>
		/// <param name="translateVector">The translate vector of new VectorElement instance.
		///  This is where the origin of the new element will be positioned, given in display coordinates.</param>
		/// <returns>False if any fails occurred; True otherwise.</returns>
		private bool PositionVectorElement(VEInVDProperties veInVd, Point translateVector)
		{
			// Any grid-cell highlight left from dragging is removed before placement.
			ParentHomeDrawingViewModel.SelectedFloorViewModel.ClearMobileGridCellMarkers();
			try
			{
				_veInVdFactory.Update(FloorModel, veInVd, translateVector, true);
			}
			catch (NoFreeIdException e)
			{
				if (veInVd != null)
				{
					veInVd.Clear();
				}
				var message = e.Message;
				var detailedMessage = e + " Generator: " + e.GeneratorName;
				Mediator.Mediator.UIMessageSend(message, detailedMessage, UIMessageTypes.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refreshes all mobiles on the current floor.
		/// </summary>
		/// <param name="displayPoint">Point see above.</param>
		public void RefreshElementPlacedAtGivenPoint(Point displayPoint)
		{
			foreach (MobileDisplayProperties mdp in ParentHomeDrawingViewModel.GetAllMobileDisplayPropertiesOnCurrentFloor())
			{
				ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(mdp);
			}
		}

		/// <summary>
		/// Determines whether the displayPoint is over a mobile grid.
		/// </summary>
		/// <param name="displayPoint">Point see above.</param>
		/// <param name="transform">True to transform display point to draw point.</param>
		/// <returns></returns>
		public bool IsOverMobileGrid(Point displayPoint, bool transform)
		{
			var drawingPoint = displayPoint;
			if (transform)
			{
				drawingPoint = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale(displayPoint);
			}
			return ParentHomeDrawingViewModel.GetAllMobileDisplayPropertiesOnCurrentFloor().Any(mdp => ((SpecialVEProperties) mdp).BoundingRect.Contains(drawingPoint));
		}

		/// <summary>
		/// Sets IndexOfCellMarkedForDrop to -1 for all mobiles on floor.
		/// </summary>
		public void ClearMobileGridCellMarkers()
		{
			foreach (MobileDisplayProperties mdp in ParentHomeDrawingViewModel.GetAllMobileDisplayPropertiesOnCurrentFloor())
			{
				if (mdp.IndexOfCellMarkedForDrop != -1)
				{
					mdp.IndexOfCellMarkedForDrop = -1;
					ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(mdp);
				}
			}
		}

		/// <summary>
		/// If the displayPoint is over a mobile cell verifies whether the given cell can be used for drop.
		/// If it can, marks the cell as the one which can be filled with a new item.
		/// </summary>
		/// <param name="displayPoint">Point see above.</param>
		/// <param name="transform">True to transform display point to draw point.</param>
		/// <param name="protocol">Protocol of the item that is being moved. Item can be filled in, only if it is a PCB.</param>
		/// <param name="allowDrop">Out parameter - tells if the Drop can or can not be applied.</param>
		public void MarkMobileGridCellIfPointIsOverOne(Point displayPoint, bool transform, string protocol, out bool allowDrop)
		{
			// Dropping is only allowed for PCB items and, below, only into an empty cell.
			allowDrop = !string.IsNullOrWhiteSpace(protocol) && protocol == VEProtocol.PCB.ToString();

			var drawingPoint = displayPoint;
			if (transform)
			{
				drawingPoint = ParentHomeDrawingViewModel.DTP.TransformByRealInversedScale(displayPoint);
			}

			foreach (MobileDisplayProperties mdp in ParentHomeDrawingViewModel.GetAllMobileDisplayPropertiesOnCurrentFloor())
			{
				if (((SpecialVEProperties)mdp).BoundingRect.Contains(drawingPoint))
				{
					var cellRects = mdp.CellRectangles;
					for (var i = 0; i < cellRects.Count; i++)
					{
						if (cellRects[i].Contains(drawingPoint))
						{
							allowDrop = allowDrop && mdp.IsCellEmpty(i);
							// A cell already marked is left alone, so the hint and redraw fire
							// once per entered cell, not on every mouse move.
							if (mdp.IndexOfCellMarkedForDrop != i)
							{
								mdp.IndexOfCellMarkedForDrop = i;
								mdp.AllowDrop = allowDrop;
								ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(mdp);
								Mediator.Mediator.NotificationMessageSend(Hints.DropIntoMobileCell(TimeSpan.FromSeconds(2)));
							}
						}
					}
				}
				else
				{
					// Mobiles no longer under the pointer lose their marker, leaving at most the
					// hovered one marked.
					if (mdp.IndexOfCellMarkedForDrop != -1)
					{
						mdp.IndexOfCellMarkedForDrop = -1;
						ParentHomeDrawingViewModel.Events.SuggestInvalidateForRefresh(mdp);
					}
				}
			}
		}

		private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
		private static readonly ILog AppFlowLog = LogManager.GetLogger( "CurrentAppFlowLog" );
	}
}
