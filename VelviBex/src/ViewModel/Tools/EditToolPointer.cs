/*
 * Pointer tool for the drawing editor. It passes pointer, key and double-click input to five
 * sub-tools: connector, element mover, special mover, line selector and element selector. A press
 * goes to the first sub-tool that reports IsInUse. Copy and delete record elements and their
 * connections as ClipboardContent. Guids in vm.Objects map to object IDs, so that connections can
 * be relinked later. PasteElementsFromClipboard handles both a normal paste and the undo of a
 * delete (fromDeleted), and ObjectDeleteCommand.Rollback calls it. DeleteVes registers the undo
 * command before it removes anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using log4net;
using VelviBex.Mediator;
using VelviBex.Model;
using static VelviBex.Model.NotificationMessages;
using VelviBex.Utils;
using VelviBex.ViewModel.Tools.Clipboard;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Model;
using static WELLERO.Model.VDProperties;
using WELLERO.VectorSubElements;

namespace VelviBex.ViewModel.Tools {
	public class EditToolPointer : EditToolPointerBase {
		#region Attributes

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Logger looked up by name rather than by type; here it traces the removal of input
		/// connections.
		/// </summary>
		private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

		private readonly EditToolLineSelector _iLineSelector;
		private readonly EditToolConnector _iConnector;
		private readonly EditToolVEMover _iVeMover;
		private readonly EditToolSpecialVEMover _iSpecialVeMover;
		private readonly BrinotiaClipboard _clipboard;
		private readonly EditToolVESelector _iSchematicSelector;
		private readonly VEInVDPropertiesFactory _factory;

		#endregion

		#region Constructors

		/// <summary>
		/// Each sub-tool gets this pointer tool as its owner. parentVM is used only by the
		/// clipboard.
		/// </summary>
		public EditToolPointer(HomeDrawingViewModel parentVM) {
			_iSpecialVeMover = new EditToolSpecialVEMover(this);
			_iVeMover = new EditToolVEMover(this);
			_iConnector = new EditToolConnector(this);
			_iSchematicSelector = new EditToolVESelector(this);
			_clipboard = new BrinotiaClipboard(parentVM);
			_iLineSelector = new EditToolLineSelector(this);
		}

		#endregion

		#region Builder Methods

		/// <summary>
		/// Tries the sub-tools in a fixed priority order: connector, element mover, special mover,
		/// line selector, element selector. It stops at the first one that reports IsInUse after
		/// receiving the press. If none claims it, the selection on the selected floor is cleared
		/// and false is returned. Each stage is timed and the time is written to debug output.
		/// </summary>
		protected override bool ProcessPointerButtonDown(HomeDrawingViewModel vm, PointerButtonsEnum button, System.Windows.Point point) {

			Stopwatch w = Stopwatch.StartNew();

			_iConnector.PointerButtonDown(vm, button, point);
			w.Stop();
			System.Diagnostics.Debug.WriteLine("iconnector: " + w.Elapsed.TotalMilliseconds);
			if (_iConnector.IsInUse) {
				return true;
			}
			w = Stopwatch.StartNew();

			_iVeMover.PointerButtonDown(vm, button, point);
			w.Stop();
			System.Diagnostics.Debug.WriteLine("iVeMover: " + w.Elapsed.TotalMilliseconds);
			if (_iVeMover.IsInUse) {
				return true;
			}
			w = Stopwatch.StartNew();

			_iSpecialVeMover.PointerButtonDown(vm, button, point);
			w.Stop();
			System.Diagnostics.Debug.WriteLine("iSpecialVeMover: " + w.Elapsed.TotalMilliseconds);
			if (_iSpecialVeMover.IsInUse) {
				return true;
			}
			w = Stopwatch.StartNew();

			
			_iLineSelector.PointerButtonDown(vm, button, point);
			w.Stop();
			System.Diagnostics.Debug.WriteLine("iLineSelector: " + w.Elapsed.TotalMilliseconds);
			if (_iLineSelector.IsInUse)
			{
				return true;
			}
			w = Stopwatch.StartNew();

			_iSchematicSelector.PointerButtonDown(vm, button, point);
			w.Stop();
			System.Diagnostics.Debug.WriteLine("iSchematicSelector: " + w.Elapsed.TotalMilliseconds);
			if (_iSchematicSelector.IsInUse) {
				return true;
			}

			UnselectAll(vm);
			return false;

		}

		/// <summary>
		/// Short-circuits on the first sub-tool that is in use or hit. Unlike the button-down
		/// order, this checks the element selector before the line selector.
		/// </summary>
		protected override bool DoHitTest(HomeDrawingViewModel vm, System.Windows.Point point) {
			return _iConnector.IsInUse ||
				   _iConnector.HitTest(vm, point) ||
				   _iVeMover.IsInUse ||
				   _iVeMover.HitTest(vm, point) ||
				   _iSpecialVeMover.IsInUse ||
				   _iSpecialVeMover.HitTest(vm, point) ||
				   _iSchematicSelector.IsInUse ||
				   _iSchematicSelector.HitTest(vm, point) ||
				   _iLineSelector.IsInUse || _iLineSelector.HitTest(vm, point);
		}

		/// <summary>
		/// Every sub-tool receives each move, whether or not it is in use.
		/// </summary>
		protected override void ProcessPointerButtonMove(HomeDrawingViewModel vm, PointerButtonsEnum button, System.Windows.Point point) {
			_iConnector.PointerMove(vm, button, point);
			_iVeMover.PointerMove(vm, button, point);
			_iSpecialVeMover.PointerMove(vm, button, point);
			_iSchematicSelector.PointerMove(vm, button, point);
			_iLineSelector.PointerMove(vm, button, point);
		}

		/// <summary>
		/// Only the first sub-tool in use gets the release, in the order connector, mover, special
		/// mover, element selector, line selector. Returns false when none is in use.
		/// </summary>
		protected override bool ProcessPointerButtonUp(HomeDrawingViewModel vm, PointerButtonsEnum button, System.Windows.Point point) {
			if (_iConnector.IsInUse) {
				_iConnector.PointerButtonUp(vm, button, point);
				return true;
			}
			if (_iVeMover.IsInUse) {
				_iVeMover.PointerButtonUp(vm, button, point);
				return true;
			}
			if (_iSpecialVeMover.IsInUse) {
				_iSpecialVeMover.PointerButtonUp(vm, button, point);
				return true;
			}
			if (_iSchematicSelector.IsInUse) {
				_iSchematicSelector.PointerButtonUp(vm, button, point);
				return true;
			}
			if (_iLineSelector.IsInUse)
			{
				_iLineSelector.PointerButtonUp(vm, button, point);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null when the floor has no model or the element under the cursor has no tooltip.
		/// </summary>
		protected override string GetTooltip(FloorViewModel fvm, System.Windows.Point point) {
			if (fvm.FloorModel != null) {
				DataOfElementUnderCursor data = fvm.FloorModel.VectorDrawing.GetDataOfElementUnderCursor(point, false);

				if (data.Tooltip != null) return data.Tooltip;
			}

			return null;
		}

		/// <summary>
		/// Modifier checks use equality, so Ctrl+Shift+C, for example, does not count as copy.
		/// </summary>
		public override void KeyDown(HomeDrawingViewModel vm, Key key, System.Windows.Point pointerPosition) {
			/* handle delete key press*/
			if (key == Key.Delete) {
				ProcessDelete(vm, pointerPosition);
			}
			/* handle copy (ctrl + c) action. Put all selected elements in clipboard */
			else if (key == Key.C && Keyboard.Modifiers == ModifierKeys.Control) {
				// Copying from a system floor is ignored.
				if (vm.SelectedFloorViewModel.IsSystem) return;

				/* get all selected ves from selected floor*/
				if (vm.SelectedFloorViewModel.AllSelectedVEs == null) return;

				// Cleared first, so each copy replaces the previous clipboard contents rather than
				// adding to it.
				_clipboard.Clear();

				foreach (SelectedVeViewModel sel in vm.SelectedFloorViewModel.AllSelectedVEs) {
					// Only output connections of each selected element are recorded here; input
					// connections are not.
					List<MemCellsConnection> conns = vm.Correlations.GetOutputConnectionsFor(sel.SelectedVe.ID);
					if (conns != null) {
						foreach (MemCellsConnection conn in conns) {
							// Gives each connection end a guid. An existing guid in vm.Objects
							// whose value equals the end's ID is reused; otherwise a new one is
							// created and registered. This changes the live connection objects.
							if (conn.SrcGuid == Guid.Empty) {
								if (vm.Objects.ContainsValue(conn.SourceId)) {
									// Linear search over the map; if several guids point to the
									// same ID, the first one enumerated wins.
									conn.SrcGuid = vm.Objects.Where(p => p.Value == conn.SourceId).Select(p => p.Key).First();
								}
								else {
									conn.SrcGuid = Guid.NewGuid();
									vm.Objects[conn.SrcGuid] = conn.SourceId;
								}

							}
							if (conn.DestGuid == Guid.Empty) {
								if (vm.Objects.ContainsValue(conn.TargetId)) {
									conn.DestGuid = vm.Objects.Where(p => p.Value == conn.TargetId).Select(p => p.Key).First();
								}
								else {
									conn.DestGuid = Guid.NewGuid();
									vm.Objects[conn.DestGuid] = conn.TargetId;
								}
							}
						}
					}
					// conns may be null; it is stored as is.
					_clipboard.PutElement(sel.SelectedVe, conns);
				}
			}
			/* handle paste (ctrl + v) action */
			else if (key == Key.V && Keyboard.Modifiers == ModifierKeys.Control) {
				if (vm.SelectedFloorViewModel.IsSystem) return;

				/* take all elements from clipboard and paste on mouse position */
				List<ClipboardContent> all = _clipboard.GetAllElements();
				bool success = false;
				try {
					// Any exception is shown in a message box, and no undo command is registered
					// for that paste.
					success = PasteElementsFromClipboard(vm, pointerPosition, all);
				}
				catch (Exception e) {
					MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				/* register paste command */
				if (success)
					UndoRedoManager.Singleton.RegisterCommand(new BrinotiaClipboard.ClipboardPasteCommand(vm, pointerPosition, all, this));
			}
			else if (key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control) {
				UndoRedoManager.Singleton.RollbackCommand();
			}
			else if (key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control) {
				UndoRedoManager.Singleton.ExecuteCommand();
			}
			else if (key == Key.Space) {
				// Rotation by space is disabled in CompatMode.
				if (!vm.CompatMode) vm.RotateClockwiseCommand.Execute(this);
			}
		}

		/// <summary>
		/// The two checks are independent, so one double click can reach both the mover and the
		/// line selector.
		/// </summary>
		public override void DoubleClick(HomeDrawingViewModel vm, PointerButtonsEnum pb, System.Windows.Point point) {
			if (_iVeMover.IsInUse || _iVeMover.HitTest(vm, point)) {
				_iVeMover.DoubleClick(vm, pb, point);
			}

			if (_iLineSelector.IsInUse || _iLineSelector.HitTest(vm, point)) {
				_iLineSelector.DoubleClick(vm, pb, point);
			}
		}

		#endregion

		/// <summary>
		/// does actula pasting on pointerPosition
		/// </summary>
		/// <param name="vm"></param>
		/// <param name="pointerPosition"></param>
		/// <param name="allElements"></param>
		/// <param name="fromDeleted"></param>
		/// <returns>true if paste was successful</returns>
		internal static bool PasteElementsFromClipboard(HomeDrawingViewModel vm, Point pointerPosition, List<ClipboardContent> allElements, bool fromDeleted = false) {
			/* first calculate distance between eachelement */
			Point topLeft = new Point(Double.MaxValue, Double.MaxValue);
			// Builds the bounding box of all clipboard elements. bottomRight starts at 0, so
			// negative coordinates never lower it. With an empty list, topLeft stays at
			// Double.MaxValue and the method returns true without adding anything.
			Point bottomRight = new Point(0, 0);

			foreach (ClipboardContent cc in allElements) {
				if (cc.TopLeft.X < topLeft.X) {
					topLeft.X = cc.TopLeft.X;
				}
				if (cc.TopLeft.Y < topLeft.Y) {
					topLeft.Y = cc.TopLeft.Y;
				}

				if (cc.BottomRight.X > bottomRight.X) {
					bottomRight.X = cc.BottomRight.X;
				}
				if (cc.BottomRight.Y > bottomRight.Y) {
					bottomRight.Y = cc.BottomRight.Y;
				}
			}

			// Outside undo, both the pointer and the far edge of the pasted group must lie within
			// 0..25600. For example, with topLeft (100,100) and bottomRight (300,250), pointer X
			// 25400 gives 25400-100+300=25600, which is allowed; 25401 is refused with a warning.
			if (!fromDeleted && (pointerPosition.X < 0 || pointerPosition.Y < 0 || pointerPosition.X > 25600 || pointerPosition.Y > 25600 ||
								 (pointerPosition.X - topLeft.X + bottomRight.X > 25600) || (pointerPosition.Y - topLeft.Y + bottomRight.Y > 25600))) {
				Mediator.Mediator.UIMessageSend(EditToolPointer_Res.CannotPaste_Text,
												EditToolPointer_Res.CannotPaste_Text,
												UIMessageTypes.Warning);
				return false;
			}

			// Offset that moves the group's top-left onto the pointer. With topLeft (100,100) and
			// pointer (500,400) the difference is (400,300), so an element at (150,120) lands at
			// (550,420).
			var difference = new Point(pointerPosition.X - topLeft.X, pointerPosition.Y - topLeft.Y);
			var guidFixDictionary = new Dictionary<Guid, Guid>(allElements.Count);

			/* then iterate throgh all clipboard elements and add then to current floor */
			foreach (ClipboardContent cc in allElements) {
				Point position = new Point();

				if (!fromDeleted) {
					position.X = cc.TopLeft.X + difference.X;
					position.Y = cc.TopLeft.Y + difference.Y;
				}
				else {
					// On undo, the element's own translation is used when both parts are nonzero;
					// otherwise the recorded TopLeft is used.
					if (cc.Object.TranslateX != 0 && cc.Object.TranslateY != 0)
						position = new Point(cc.Object.TranslateX, cc.Object.TranslateY);
					else {
						position = cc.TopLeft;
					}
				}
				if (fromDeleted) {
					// On undo, the selected floor is switched to the floor the element was deleted
					// from, and it stays switched afterwards.
					if (vm.SelectedFloorViewModel != cc.Floor) {
						vm.SelectedFloorViewModel = cc.Floor;
					}
				}

				// A new factory is made for each element, tied to the drawing view model.
				VEInVDPropertiesFactory fact = new VEInVDPropertiesFactory {
					ParentHomeDrawingViewModel = vm
				};

				fact.Update(vm.SelectedFloorViewModel.FloorModel, cc.Object, position, false); 
				/* make new guid, because we already have objet with the same guid on DOM! */

				if (fromDeleted) {
					// On undo, the recorded guid is kept and pointed at the element's current ID,
					// so the guids stored in its connections still resolve.
					vm.Objects[cc.Guid] = cc.Object.ID;
				}
				else {
					// A pasted copy gets a fresh guid, and the old-to-new pair goes into
					// guidFixDictionary for relinking.
					Guid actual = cc.Guid;
					cc.Guid = Guid.NewGuid();
					vm.Objects[cc.Guid] = cc.Object.ID;
					guidFixDictionary[actual] = cc.Guid;
				}
			}

			// Rewrites connection ends that refer to pasted elements to their new guids; ends
			// outside the group keep theirs. These values are changed in place, so a later paste
			// of the same content starts from the new guids.
			foreach (ClipboardContent cc in allElements) {
				if (cc.Connections != null) {
					foreach (MemCellsConnection mc in cc.Connections) {
						if (guidFixDictionary.ContainsKey(mc.SrcGuid)) {
							mc.SrcGuid = guidFixDictionary[mc.SrcGuid];
						}
						if (guidFixDictionary.ContainsKey(mc.DestGuid)) {
							mc.DestGuid = guidFixDictionary[mc.DestGuid];
						}
					}
				}
			}

			/* iterate trough any connections on elements from pasted chunk */
			foreach (ClipboardContent cc in allElements) {
				if (cc.Connections != null) {
					foreach (MemCellsConnection conn in cc.Connections) {
						foreach (ClipboardContent con in allElements) {
							// On a normal paste, a connection is recreated only when its target is
							// also in the pasted group, matched by OriginalId. Connections to
							// elements outside the group are not copied.
							if (!fromDeleted && conn.TargetId == con.OriginalId) {
								VSEInVEProperties srcTemp = cc.Object.VE.GetVSEByName(conn.SourceVSEName);
								VSEInVEProperties destTemp = con.Object.VE.GetVSEByName(conn.TargetVSEName);

								// The points are copied so that the new connection does not share
								// the list with the clipboard entry.
								var copiedPoints = new List<Point>();

								foreach (Point p in conn.MemPointsPosition) {
									var newPoint = new Point(p.X, p.Y);
									copiedPoints.Add(newPoint);
								}

								// A failure to create one connection is ignored, and pasting
								// continues with the rest.
								try {
									MemCellsConnection mc = vm.Correlations.EstablishConnection(cc.Object.VisualRepresentationId, con.Object.VisualRepresentationId,
																								srcTemp.Type, destTemp.Type, conn.SourceMemCellId, conn.TargetMemCellId,
																								conn.SourceVSEName, conn.TargetVSEName, copiedPoints,
																								false, conn.LineColor, conn.BrushSize,
																								conn.LineDescription, conn.DescriptionAlwaysVisible, false);

									vm.Events.SuggestInvalidateForAdded(mc);
								}
								catch (Exception) {
								}
							}
						}
						// On undo, connections are rebuilt by looking up the other end through its
						// guid. A connection between two restored elements is rebuilt once, from
						// its source. The other end is skipped if it is no longer in the drawing.
						if (fromDeleted) {
							// isOutput is true when the restored element is the connection's
							// source.
							bool isOutput = conn.SrcGuid == cc.Guid;
							if (!isOutput && allElements.Any(e => e.Guid == conn.SrcGuid)) continue;
							VSEInVEProperties srcTemp = isOutput ? cc.Object.VE.GetVSEByName(conn.SourceVSEName) : null;
							VEInVDProperties targetVEInVD = null;
							// Linear scan for the element whose ObjectId equals the ID mapped from
							// the other end's guid.
							foreach (VEInVDProperties v in vm.AllVectorElements) {
								if (v.StandardROMObjectProperties.ObjectId == vm.Objects[isOutput ? conn.DestGuid : conn.SrcGuid]) {
									targetVEInVD = v;
									break;
								}
							}
							if (targetVEInVD != null) {
								VSEInVEProperties destTemp = (isOutput ? targetVEInVD.VE : cc.Object.VE).GetVSEByName(conn.TargetVSEName);
								if (!isOutput) srcTemp = targetVEInVD.VE.GetVSEByName(conn.SourceVSEName);

								try {
									// Endpoints are ordered by isOutput, so source and target keep
									// their roles. Unlike a paste, the recorded point list is
									// passed directly.
									MemCellsConnection mc = vm.Correlations.EstablishConnection(isOutput ? cc.Object.ID : targetVEInVD.ID, isOutput ? targetVEInVD.ID : cc.Object.ID,
																								srcTemp.Type, destTemp.Type, conn.SourceMemCellId, conn.TargetMemCellId,
																								conn.SourceVSEName, conn.TargetVSEName, conn.MemPointsPosition,
																								false, conn.LineColor, conn.BrushSize,
																								conn.LineDescription, conn.DescriptionAlwaysVisible, false);

									vm.Events.SuggestInvalidateForAdded(mc);
								}
								catch (Exception) {

								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Does nothing when no floor is selected.
		/// </summary>
		internal void UnselectAll(HomeDrawingViewModel homeDrawingViewModel) {
			FloorViewModel flv = homeDrawingViewModel.SelectedFloorViewModel;

			if (flv != null) {
				flv.UnselectAllVe();
			}
		}

		#region Public Methods

		/// <summary>
		/// Only the connector is told about the floor change.
		/// </summary>
		public void FloorChangedDuringConnectionCreation(HomeDrawingViewModel vm, int floorNumber) {
			_iConnector.FloorChanged(vm, floorNumber);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// When the pointer is over a Triangle or Cross sub-element and its input connection is
		/// removed, only that connection is deleted and the hints are updated. Otherwise the
		/// selected elements are deleted.
		/// </summary>
		private void ProcessDelete(HomeDrawingViewModel vm, Point mousePos) {
			SelectorHelper toDelete = vm.SelectedFloorViewModel.FloorModel.VectorDrawing.SelectVisualUnderPoint(mousePos);

			if (toDelete != null && (toDelete.VSE.Type == VectorSubElementType.Triangle || toDelete.VSE.Type == VectorSubElementType.Cross)) {
				int ved = toDelete.VE.StandardROMObjectProperties.ObjectId;
				string name = toDelete.VSE.Name;
				if (vm.RemoveInputConnection(ved, name, undoredo: true)) {
					AppFlowLog.Debug("Removed input connection on VE " + toDelete.VE.ToShortString() + " and VSE " + toDelete.VSE.Name);
					Mediator.Mediator.NotificationMessageSend(Hints.OnInputConnectedReadyToDelete(TimeSpan.Zero));
					Mediator.Mediator.NotificationMessageSend(Hints.OnInput(TimeSpan.MaxValue));
					Mediator.Mediator.NotificationMessageSend(SuccessNotifies.SuccessfullyDeletedConnection(TimeSpan.FromSeconds(2)));
					return;
				}
			}

			// Returns without deleting when there is no floor or no selected element.
			if (vm.SelectedFloorViewModel == null || vm.SelectedFloorViewModel.SelectedVe == null) return;
			DeleteSelectedVE(vm);
		}

		private void DeleteSelectedVE(HomeDrawingViewModel vm) {
			List<SelectedVeViewModel> toDelete = vm.SelectedFloorViewModel.AllSelectedVEs;
			DeleteVes(vm, toDelete.Select(selected => selected.SelectedVe));
		}

		/// <summary>
		/// Takes a snapshot of each element together with its input and output connections,
		/// registers one undo command for all of them, and only then removes the elements.
		/// </summary>
		public static void DeleteVes(HomeDrawingViewModel vm, IEnumerable<VEInVDProperties> veinvds) {
			List<ClipboardContent> deleted = new List<ClipboardContent>();

			foreach (VEInVDProperties prop in veinvds) {
				var original = new VEInVDProperties();

				// recording deleted ve
				BrinotiaClipboard.CopyVeInVdPropertiesValues(prop, original, true);

				// recording all deleted connections - both src and dest
				List<MemCellsConnection> conns = new List<MemCellsConnection>();

				// An ArgumentNullException here is swallowed, and that element is recorded without
				// those connections.
				try {
					conns.AddRange(vm.Correlations.GetOutputConnectionsFor(prop.VisualRepresentationId));
				}
				catch (ArgumentNullException e) {
				}

				try {
					conns.AddRange(vm.Correlations.GetInputConnectionsFor(prop.VisualRepresentationId));
				}
				catch (ArgumentNullException e) {
				}

				// Each connection is rebuilt as a copy whose ends are recorded as guids. A
				// connection between two deleted elements is recorded twice, once as an output and
				// once as an input; the undo path restores it only once.
				List<MemCellsConnection> conns2 = new List<MemCellsConnection>();
				foreach (MemCellsConnection c in conns) {
					/* calculate guids for src and dest ves (connections) */

					/* calculate source guid (for connections) */
					Guid src = Guid.Empty;
					// Same lookup rule as copy: reuse the first guid mapped to the ID, or register
					// a new one.
					foreach (Guid guid in vm.Objects.Keys) {
						if (vm.Objects[guid] == c.SourceId) {
							src = guid;
							break;
						}
					}
					if (src == Guid.Empty) {
						src = Guid.NewGuid();
						vm.Objects[src] = c.SourceId;
					}
					/* calculate destgiud */
					Guid dest = Guid.Empty;
					foreach (Guid guid in vm.Objects.Keys) {
						if (vm.Objects[guid] == c.TargetId) {
							dest = guid;
							break;
						}
					}
					if (dest == Guid.Empty) {
						dest = Guid.NewGuid();
						vm.Objects[dest] = c.TargetId;
					}

					MemCellsConnection c2 = new MemCellsConnection(0, vm.Correlations, c.SourceId, c.TargetId,
																   c.SourceMemCellId, c.TargetMemCellId,
																   c.SourceVSEName, c.TargetVSEName, c.LineColor, c.BrushSize,
																   c.LineDescription, c.DescriptionAlwaysVisible, null, false, src, dest);

					conns2.Add(c2);
				}

				/* calculate guid for single vep */
				Guid guid2 = Guid.Empty;
				// Finds or creates the guid for the element itself, so that undo can map it back
				// to an ID.
				foreach (Guid guid in vm.Objects.Keys) {
					if (vm.Objects[guid] == prop.ID) {
						guid2 = guid;
						break;
					}
				}
				if (guid2 == Guid.Empty) {
					guid2 = Guid.NewGuid();
					vm.Objects[guid2] = prop.ID;
				}

				// TopLeft is the element's translation, and Floor is the floor selected at the
				// moment of deletion.
				deleted.Add(new ClipboardContent {
					Object = original, Connections = conns2, OriginalId = prop.VisualRepresentationId,
					TopLeft = new Point(prop.TranslateX, prop.TranslateY), Guid = guid2, Floor = vm.SelectedFloorViewModel
				});
			}

			// Registered before removal, while the connections and IDs used for the snapshot still
			// exist.
			UndoRedoManager.Singleton.RegisterCommand(new ObjectDeleteCommand(vm, deleted));
			foreach (VEInVDProperties prop in veinvds) {
				vm.RemoveVectorElementFromCurrentlySelectedFloor(prop);
				prop.Clear();
			}

			vm.SelectedFloorViewModel.UnselectAllVe();
			vm.SelectedFloorViewModel.ClearSelectedVe();
			vm.UnselectAllObjects();
		}
		#endregion

	}

	/// <summary>
	/// Undo/redo command for a deletion, holding the snapshots made by DeleteVes.
	/// </summary>
	class ObjectDeleteCommand : IOperationCommand {
		private readonly HomeDrawingViewModel _vm;
		private readonly List<ClipboardContent> _deleted;

		public ObjectDeleteCommand(HomeDrawingViewModel vm, List<ClipboardContent> deleted) {
			_vm = vm;
			_deleted = deleted;
		}

		/// <summary>
		/// Redo removes the snapshot objects from whichever floor is selected at that time.
		/// </summary>
		public bool Execute() {
			foreach (ClipboardContent cc in _deleted) {
				_vm.RemoveVectorElementFromCurrentlySelectedFloor(cc.Object);
			}
			return true;
		}

		/// <summary>
		/// Resets each snapshot's ObjectId to 0, then re-adds the snapshots through the paste path
		/// in fromDeleted mode. In that mode the (0,0) position is not used for placement or bounds
		/// checks.
		/// </summary>
		public bool Rollback() {
			foreach (ClipboardContent cc in _deleted) {
				cc.Object.StandardROMObjectProperties.ObjectId = 0;
			}
			EditToolPointer.PasteElementsFromClipboard(_vm, new Point(0, 0), _deleted, true);
			return true;
		}
	}
}
