/*
 * Holds the editable state of a home drawing: floor view models and the selected floor, the edit
 * tool that receives pointer and key input, view filter flags, and an event broker through which
 * the view is asked to redraw or open dialogs. Loading a project DTO runs in passes: objects are
 * created and registered, mobile displays with ids of 2048 or more get fresh ids, then parents,
 * cells and connections are restored and floors are attached in saved order. Objects are found by
 * id through HomeDrawing.Correlations, and the reorder and remove methods keep each floor's
 * ParentId equal to its index in Floors. Setting SelectedFloorViewModel unselects everything, so
 * several methods switch floors only briefly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading;
using System.Resources;

using VelviBex.ViewModel.Tools;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.ViewModel.Tools.UndoRedo;
using VelviBex.Utils;
using Math = System.Math;
using VelviBex.IL;
using VelviBex.ViewModel.MainWorkArea;
using VelviBex.Command;
using VelviBex.Mediator;
using WELLERO.Model;
using Wintellect.PowerCollections;
using log4net;
using System.Globalization;
using VelviBex.UsersManagement.Model;

namespace VelviBex.ViewModel
{
    public class HomeDrawingViewModel : ViewModelBase
    {
        /// <summary>
        /// Per-class logger named after the declaring type; it carries the debug traces of object
        /// creation during loading, load errors at fatal level and security errors.
        /// </summary>
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Named logger kept apart from Log; it records application-flow events such as floors
        /// being created and vector elements, rooms or floors being removed.
        /// </summary>
        private static readonly ILog AppFlowLog = LogManager.GetLogger("CurrentAppFlowLog");

        #region CTOR

        /// <summary>
        /// Builds a view model with one regular floor plus the system floor, loads the three
        /// special-display templates from XML, and wires floor and projection change notifications.
        /// startEditTool picks the first tool: PointerForRemoteControl gives
        /// EditToolPointerForRemoteControl, and every other value gives EditToolPointer. The view
        /// filters start with everything shown because ViewAllCommand_Executed runs last.
        /// </summary>
        public HomeDrawingViewModel(IContextMenuViewModel contextMenuImpl, EditToolTypes startEditTool, bool isOnRemoteControl,
            Action<WELLERO.Model.VEInVDProperties, IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>, bool> veAdornerPaintCallback)
        {

            Cloud = new Cloud();
            Cloud.users = new List<CloudEntry>();
            Objects = new Dictionary<Guid, int>();
            IsOnRemoteControl = isOnRemoteControl;
            VEAdornerPaintCallback = veAdornerPaintCallback;

            // Floors must exist before CreateAndAddFloorViewModel runs, because that method
            // appends to it and uses its Count as the new floor's ParentId.
            Floors = new ObservableCollection<FloorViewModel>();

            // Graphics template for user-settings displays; each UserSettingsDisplayVEProperties
            // created later takes CloneAsVEProperties of it. The next two lines load the templates
            // for VE description displays and cell value displays in the same way.
            UserSettingsSpecialVE = WELLERO.Model.VEProperties.XmlDeserialize(new global::Utils.IO.ResourceDescriptor(@"VectorElements\Pencil.xml", global::Utils.IO.ResourceLookupType.FileSystemCurrentDir, "", @"Resources\Library", Assembly.GetExecutingAssembly(), false));
            VEDescriptionSpecialVE = WELLERO.Model.VEProperties.XmlDeserialize(new global::Utils.IO.ResourceDescriptor(@"VectorElements\Description.xml", global::Utils.IO.ResourceLookupType.FileSystemCurrentDir, "", @"Resources\Library", Assembly.GetExecutingAssembly(), false));
            DisplayRamCellValueSpecialVE = WELLERO.Model.VEProperties.XmlDeserialize(new global::Utils.IO.ResourceDescriptor(@"VectorElements\Display.xml", global::Utils.IO.ResourceLookupType.FileSystemCurrentDir, "", @"Resources\Library", Assembly.GetExecutingAssembly(), false));

            // The first regular floor is created before the system floor, so it sits at index 0
            // and becomes the selected floor below. systemFloor is still null here, so the
            // system-floor move inside that call returns at once.
            CreateAndAddFloorViewModel(HomeDrawingViewModel_Res.CreateAndAdFloorViewModel_Floor1);
            // Finds or creates the system floor; in a fresh model it is appended after the regular
            // floor, at index 1.
            CheckSystemFloor();

            // Subscribed after the initial floors exist, so only later additions, removals and
            // moves raise a Floors change.
            Floors.CollectionChanged += Floors_CollectionChanged;

            // The field is set directly, so no DTP change notification is raised during
            // construction; from now on every projection change is forwarded as a DTP change plus
            // a full invalidate.
            fDTP = new DisplayTransformProjection();
            fDTP.PropertyChanged += DTP_PropertyChanged;

            // The context menu view model gets a reference back to this instance before any input
            // can reach it.
            ContextMenuViewModel = contextMenuImpl;
            ContextMenuViewModel.AttachHomeDrawingViewModel(this);

            // The tool is chosen before SelectedFloorViewModel is set, because that setter
            // unselects through the current tool and replaces any tool that is not one of the two
            // pointers.
            switch (startEditTool)
            {
                case EditToolTypes.PointerForRemoteControl:
                    SelectedEditTool = new EditToolPointerForRemoteControl();
                    break;
                default:
                    SelectedEditTool = new EditToolPointer(this);
                    break;
            }

            SelectedFloorViewModel = Floors[0];

            ViewAllCommand_Executed();
        }
        #endregion

        #region Clear (Brinotia Project)

        /// <summary>
        /// Resets to an empty model. The selection is dropped first so the old floor unselects its
        /// VEs; then the projection and HomeDrawing are cleared, every floor view model is detached
        /// and removed, the view is told to clear, and all view filters are turned back on. No
        /// floor remains afterwards, so SelectedFloorViewModel stays null until floors are added
        /// again, as LoadBrinotiaProject does before it selects Floors[0].
        /// </summary>
        public void Clear()
        {
            SelectedFloorViewModel = null;
            DTP.Clear();
            HomeDrawing.Clear();

            ClearFloors();

            Events.SuggestClear();
            ViewAllCommand_Executed();
        }
        #endregion

        /// <summary>
        /// Invokes the optional loading callback with d; a null callback turns every progress
        /// report into a no-op.
        /// </summary>
        private void ProcessProgress(double d, Action<double> progressCallback)
        {
            if (progressCallback != null)
                progressCallback(d);
        }

        #region Load From Brinotia Project

        /// <summary>
        /// Loads model from BrinotiaProjectDTO.
        /// </summary>
        /// <param name="projectDTO">Project to load.</param>
        /// <param name="applyRamBindings">True if Ram bindings have to be applied. Use true for RC project. Use false for local project.</param>
        public void LoadBrinotiaProject(BrinotiaProjectDTO projectDTO, bool applyRamBindings)
        {
            // Same as the three-argument overload, without progress reporting.
            LoadBrinotiaProject(projectDTO, applyRamBindings, null);
        }

        /// <summary>
        /// Rebuilds the model from a project DTO in passes. Pass one creates every element whose
        /// class is not 0, registers it (mobile displays with ids of 2048 or more are held back)
        /// and checks that ids are unique within each category. The id generators are then
        /// reinitialized, held-back displays get fresh ids, and pass two finishes parent links,
        /// display cells and connections. Floors are added in ParentId order, visuals redrawn and
        /// the system floor ensured. An uncaught exception ends the load where it happened; objects
        /// created before it stay registered.
        /// </summary>
        public void LoadBrinotiaProject(BrinotiaProjectDTO projectDTO, bool applyRamBindings, Action<double> LoadingProgressCallback)
        {
            // i counts items across all three loops below, so progress is reported on every
            // hundredth item overall rather than per loop. class_type keeps the last class read in
            // pass one and is the value formatted into the error messages.
            int i = 0;
            int class_type = 0;
            try
            {
                // The same 0.03 is passed on every report, not a running total. Example: with 250
                // DTOs, pass one reports at i = 100 and 200, and i goes on counting in the later
                // loops.
                double interval = 0.03;
                ProcessProgress(interval, LoadingProgressCallback);
                // The header is taken from the DTO first; the system-element block further down
                // may overwrite BaudRate, Parity, StopBits, Timeout and IntervalModbus.
                HomeDrawing.HomeDrawingRomHeader.AssignBrinotiaRomHeaderDTO(projectDTO.HeaderDTO);

                ProcessProgress(interval, LoadingProgressCallback);
                // Ids already seen, one list per id generator: RF modules, objects writable to
                // ROM, and objects not writable to ROM. They catch duplicates within a category
                // and later seed Correlations.ReinitializeGenerators. The capacities are only
                // initial sizes.
                var rfuObjectIds = new List<int>(1024);
                var standardObjectIds = new List<int>(4096);
                var noRomObjectIds = new List<int>(4096);
                // Mobile displays with ids of 2048 or more, paired with their DTOs; they are
                // registered only after the generators have been reinitialized.
                var PostponedCreationIRomObjects = new List<KeyValuePair<BrinotiaRomElementDTOBase, IRomObject>>(4096);
                // Maps a held-back display's id from the file to the id it receives on
                // registration, so that VEs attached to it can find their new parent.
                var MobileDisplayNewIDConverter = new Dictionary<int, int>(4096);



                // Floors collected in pass one; they go into HomeDrawing.Floors and get view
                // models only after every object has been finished.
                var floors = new List<Floor>(4096);

                // Filled by CreateIRomObjectFromTypeNumber for each mobile display: VE object id
                // to the pair (display id as stored in the file, cell id).
                Dictionary<int, KeyValuePair<int, int>> VEInVDPropertiesOnMobileDisplay = new Dictionary<int, KeyValuePair<int, int>>(4096); // [VE_ID, [MD_ID, CELL_ID]]

                ProcessProgress(interval, LoadingProgressCallback);
                foreach (var brinotiaElementDTO in projectDTO.RomElementDTOs)
                {
                    if ((++i) % 100 == 0)
                    {
                        ProcessProgress(interval, LoadingProgressCallback);
                    }

                    var brinotiaElementDTOBase = brinotiaElementDTO.Value;

                    class_type = brinotiaElementDTOBase.StandardRomObjectPropertiesDTO.Class;
                    Log.Debug("Creating type with Class " + class_type);
                    // Class 0 entries are skipped here and in the later loop over the same DTOs.
                    if (class_type == 0)
                    {
                        Log.Debug("Class 0. Skipping.");
                        continue;
                    }

                    // The lookup key pairs the class with the protocol string from the DTO; a
                    // combination that matches no branch throws and ends the load through the
                    // outer catch.
                    var iROM = CreateIRomObjectFromTypeNumber(new VectorElementsManager.Key(class_type, brinotiaElementDTOBase.StandardRomObjectPropertiesDTO.Protocol), brinotiaElementDTOBase, VEInVDPropertiesOnMobileDisplay);

                    // Floors are only collected here; attaching them to HomeDrawing waits until
                    // every child has been finished.
                    if (iROM is Floor)
                        floors.Add(iROM as Floor);

                    // mobile displays with ids from the mobile range get their ids after all other objects are registered
                    if (iROM is WELLERO.Model.MobileDisplayProperties && iROM.StandardROMObjectProperties.ObjectId >= 2048)
                    {
                        // The display is not registered yet; the postponed loop below registers it
                        // once the generators know every stored id.
                        PostponedCreationIRomObjects.Add(new KeyValuePair<BrinotiaRomElementDTOBase, IRomObject>(brinotiaElementDTOBase, iROM));
                    }
                    else
                    {
                        // Registers the object under the id stored in the file. Objects also
                        // records that id under a fresh Guid; RotateCommand uses this table to
                        // find objects again.
                        Correlations.RegisterObject(iROM);

                        Objects.Add(Guid.NewGuid(), iROM.StandardROMObjectProperties.ObjectId);


                        // check ids and reinitialize current id generators
                        if (RomHelper.VEIsRFM(iROM) &&
                            iROM.StandardROMObjectProperties.Protocol == VEProtocol.RF.ToString())
                        {
                            if (rfuObjectIds.Contains(iROM.StandardROMObjectProperties.ObjectId))
                                throw new Exception(HomeDrawingViewModel_Res.Exception_DuplicationOfRFObjectIds);
                            rfuObjectIds.Add(iROM.StandardROMObjectProperties.ObjectId);
                        }
                        else
                        {
                            // Other objects are split by
                            // CorrelationsManager.IsWritableToRomObject. Each list is checked on
                            // its own, so a ROM-writable object and a non-writable one may share
                            // an id, but two objects in the same list may not.
                            if (!CorrelationsManager.IsWritableToRomObject(iROM))
                            {
                                if (noRomObjectIds.Contains(iROM.StandardROMObjectProperties.ObjectId))
                                    throw new Exception(HomeDrawingViewModel_Res.Exception_DuplicationOfNoRoMObjectIds);
                                noRomObjectIds.Add(iROM.StandardROMObjectProperties.ObjectId);

                            }
                            else
                            {
                                if (standardObjectIds.Contains(iROM.StandardROMObjectProperties.ObjectId))
                                    throw new Exception(HomeDrawingViewModel_Res.DuplicationOfStandardObjectIds);
                                standardObjectIds.Add(iROM.StandardROMObjectProperties.ObjectId);
                            }
                        }
                    }
                }


                // Copies serial settings from the first object of class SYSTEM_ELEMENT_CLASS_ID:
                // ROM cells 13 to 17, in that order, go into BaudRate, Parity, StopBits, Timeout
                // and IntervalModbus. Any failure here, such as a missing cell, a cell id that
                // occurs twice or a first element that is not a VEInVDProperties, is swallowed,
                // and the fields not yet assigned keep their DTO values.
                try
                {
                    var systemElements = Correlations.IdsToReferences.Values.Where(p => p.StandardROMObjectProperties.Class == Consts.SYSTEM_ELEMENT_CLASS_ID);
                    if (systemElements.Any())
                    {
                        var first = systemElements.First() as VEInVDProperties;
                        HomeDrawing.HomeDrawingRomHeader.BaudRate = first.VE.ROMCells.Single(p => p.Id == 13).Value;
                        HomeDrawing.HomeDrawingRomHeader.Parity = first.VE.ROMCells.Single(p => p.Id == 14).Value;
                        HomeDrawing.HomeDrawingRomHeader.StopBits = first.VE.ROMCells.Single(p => p.Id == 15).Value;
                        HomeDrawing.HomeDrawingRomHeader.Timeout = first.VE.ROMCells.Single(p => p.Id == 16).Value;
                        HomeDrawing.HomeDrawingRomHeader.IntervalModbus = first.VE.ROMCells.Single(p => p.Id == 17).Value;
                    }
                }
                catch (Exception) { }

                // Runs after pass one has seen every stored id and before the postponed displays
                // ask RegisterAndAssignObjectId for new ids.
                Correlations.ReinitializeGenerators(rfuObjectIds, standardObjectIds, noRomObjectIds);

                // after all, finish creation of mobiles
                foreach (var IObj in PostponedCreationIRomObjects)
                {
                    if ((++i) % 100 == 0)
                    {
                        ProcessProgress(interval, LoadingProgressCallback);
                    }

                    // Worked example: a display stored as 2050 is registered under a newly
                    // generated id, say 37. The DTO's ObjectId is overwritten with 37, so pass
                    // two, which looks objects up by DTO id, finds it. Parent-child links move
                    // from 2050 to 37, and the converter records 2050 to 37 so attached VEs are
                    // re-parented in FinishCreationIRomObject.
                    var oripid  = IObj.Value.StandardROMObjectProperties.ObjectId;
                    Correlations.RegisterAndAssignObjectId(IObj.Value);
                    IObj.Key.StandardRomObjectPropertiesDTO.ObjectId = IObj.Value.StandardROMObjectProperties.ObjectId;
                    Correlations.UpdateParentChildRelationShip(IObj.Value.StandardROMObjectProperties.ParentId, oripid, IObj.Value.StandardROMObjectProperties.ObjectId);
                    MobileDisplayNewIDConverter.Add(oripid, IObj.Value.StandardROMObjectProperties.ObjectId);
                }

                // Pass two walks the DTOs in the same order; every object, including the
                // renumbered displays, is found by its DTO id in IdsToReferences.
                foreach (var brinotiaElementDTO in projectDTO.RomElementDTOs)
                {
                    if ((++i) % 100 == 0)
                    {
                        ProcessProgress(interval, LoadingProgressCallback);
                    }

                    var brinotiaElementDTOBase = brinotiaElementDTO.Value;
                    if (brinotiaElementDTOBase.StandardRomObjectPropertiesDTO.Class == 0) continue;
                    var oripid = brinotiaElementDTOBase.StandardRomObjectPropertiesDTO.ObjectId;
                    // Every remaining DTO id was registered in pass one or in the postponed loop;
                    // an id that was not throws KeyNotFoundException and ends the load.
                    var iROM = Correlations.IdsToReferences[oripid];
                    // Links the object to its parent before connections are rebuilt, using the
                    // mobile-display map to redirect VEs that sit in a display cell.
                    FinishCreationIRomObject(iROM, VEInVDPropertiesOnMobileDisplay, MobileDisplayNewIDConverter);

                    if (iROM is VEInVDProperties)
                    {
                        #region establish connections with neighbours - part II
                        var sourceVE = iROM as VEInVDProperties;
                        var fromVeJid = sourceVE.ID;
                        var brinotiaVectorElementDTO = (BrinotiaVectorElementDTO)brinotiaElementDTOBase;
                        foreach (var connection in brinotiaVectorElementDTO.Connections)
                        {
                            // Each stored connection is rebuilt on its own: a failure is logged,
                            // shown in a message box and skipped, and the remaining connections
                            // and objects still load.
                            try
                            {
                                // The target is looked up by its stored id; a missing id, or a
                                // target that is not a VEInVDProperties, makes the steps below
                                // throw into the catch.
                                int destinationVeId = connection.TargetObjectId;
                                VEInVDProperties targetVE = Correlations.IdsToReferences[destinationVeId] as VEInVDProperties;

                                MEMCellData revisedSourceMEMCell = sourceVE.VE.GetROMCell(connection.SourceCellName);

                                // A rich connection ends on a ROM cell of the target, any other
                                // connection on a RAM cell; the source side always uses a ROM
                                // cell. Both cells are looked up by name.
                                MEMCellData revisedTargetMEMCell = connection.IsRichConnection ? targetVE.VE.GetROMCell(connection.TargetCellName) : targetVE.VE.GetRAMCell(connection.TargetCellName);

                                int sourceMemCellId = revisedSourceMEMCell.Id;
                                int targetMemCellId = revisedTargetMEMCell.Id;

                                // Exactly one driver VSE (horizontal or vertical) bound to the
                                // source cell must be visible in the source's current preset, and
                                // likewise exactly one receiver on the target. Single throws on
                                // none or on several, so that connection is skipped. Example: a
                                // source with two visible horizontal drivers on the same cell
                                // fails here.
                                var sourceVse = sourceVE.VE.VectorSubElements.Where(vse =>
                                    (vse.Type == WELLERO.VectorSubElements.VectorSubElementType.HorizontalDriver || vse.Type == WELLERO.VectorSubElements.VectorSubElementType.VerticalDriver)
                                     && vse.MemCellId != null && vse.MemCellId == sourceMemCellId && sourceVE.VE.GetCurrentPreset().GetChangeFor(vse.Name).IsVisible)
                                     .Single();

                                var targetVse = targetVE.VE.VectorSubElements.Where(vse =>
                                    (vse.Type == WELLERO.VectorSubElements.VectorSubElementType.HorizontalReceiver || vse.Type == WELLERO.VectorSubElements.VectorSubElementType.VerticalReceiver)
                                     && vse.MemCellId != null && vse.MemCellId == targetMemCellId && targetVE.VE.GetCurrentPreset().GetChangeFor(vse.Name).IsVisible)
                                     .Single();

                                // The point list is passed only when it holds at least one point;
                                // an empty list goes in as null.
                                Correlations.EstablishConnection(fromVeJid, destinationVeId, sourceVse.Type, targetVse.Type, sourceMemCellId, targetMemCellId, sourceVse.Name, targetVse.Name, (connection.PointConnection != null && connection.PointConnection.Count > 0) ? connection.PointConnection : null, connection.FlagConnectionDesignatedChange, connection.ColorLine, connection.ThicknessBrush, connection.Name, connection.AnchorName, true);
                            }
                            catch (Exception e)
                            {
                                Log.Fatal(e);
                                MessageBox.Show(String.Format(HomeDrawingViewModel_Res.ProblemsWithProjectImport, class_type, e.StackTrace));
                            }
                        }
                        #endregion
                    }
                }



                // Floors are ordered by ParentId, which holds each floor's saved position, so
                // adding them in this order reproduces the saved order. Example: floors with
                // ParentIds 2, 0, 1 are added as 0, 1, 2.
                floors.Sort((floor1, floor2) => floor1.StandardROMObjectProperties.ParentId.CompareTo(floor2.StandardROMObjectProperties.ParentId));
                Log.Debug("Recreating floors.");
                foreach (var floor in floors)
                {
                    // In the project editor every floor is added; under the remote-control parent
                    // only floors marked IsVisibleOnRemoteControl are. Any other parent type gets
                    // no loaded floors, and a system floor left out here is recreated by
                    // CheckSystemFloor below.
                    if (ParentViewModel is ProjectViewModel || (ParentViewModel is RemoteControlViewModel && floor.IsVisibleOnRemoteControl))
                    {
                        HomeDrawing.Floors.Add(floor);
                        CreateAndAddFloorViewModel(floor);
                    }
                }

                // RAM bindings are triggered only after every object, parent link and connection
                // has been created.
                if (applyRamBindings)
                {
                    ApplyRamBindings();
                }

                // RedrawAllVisuals selects each floor in turn while it builds the invalidate
                // lists; Floors[0] is selected again a few lines below.
                RedrawAllVisuals();
                ProcessProgress(interval, LoadingProgressCallback);

                // Reuses a loaded system floor, for which CreateAndAddFloorViewModel(Floor)
                // already made a SystemFloorViewModel, or creates a new one, then refreshes it
                // while it is briefly selected.
                CheckSystemFloor();
                RefreshSystemFloor();

                SelectedFloorViewModel = Floors[0];



                // security
                try
                {
                    // A project without stored security gets a new object built from the current
                    // correlations; in both cases it subscribes to correlation events. Failures
                    // here are only logged and do not abort the load.
                    Security = projectDTO.Security ?? Security.CreateNew(Correlations, this);
                    Security.SubscribeToEvents(Correlations);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                // security
            }
            catch (Exception e)
            {
                Log.Fatal(e);
                MessageBox.Show(String.Format(HomeDrawingViewModel_Res.ProblemsWithProjectImport, class_type, e.StackTrace));
            }
        }

        /// <summary>
        /// Completes one object after all objects exist. The parent is normally the stored
        /// ParentId, but a VE listed in the mobile-display map takes the display's id, translated
        /// through the converter when the display was renumbered. A VE is added to its floor's
        /// drawing: the parent if that is a floor, otherwise the parent's own parent, and a
        /// mobile-display parent also gets the VE attached to its cell. Failures while creating the
        /// parent-child relationship are logged at debug level and ignored.
        /// </summary>
        private void FinishCreationIRomObject(IRomObject objectToFinish, Dictionary<int, KeyValuePair<int, int>> vEInVDPropertiesOnMobileDisplay, Dictionary<int, int> mobileDisplayNewIDConverter)
        {
            IRomObject parent;
            var parentID = objectToFinish.StandardROMObjectProperties.ParentId;
            KeyValuePair<int, int> keyValuePair;
            if (vEInVDPropertiesOnMobileDisplay.TryGetValue(objectToFinish.StandardROMObjectProperties.ObjectId, out keyValuePair))
            {
                int newParentID;
                // Example: map entry (2050, 3) with converter entry 2050 to 37 gives parent 37;
                // without a converter entry the stored display id is used unchanged.
                parentID = mobileDisplayNewIDConverter.TryGetValue(keyValuePair.Key, out newParentID) ? newParentID : keyValuePair.Key;
            }

            if (Correlations.IdsToReferences.TryGetValue(parentID, out parent))
            {
                // From here on the object returned by FinishCreation is used as the parent, in
                // place of the one looked up.
                parent = objectToFinish.FinishCreation(parent);
            }

            if (objectToFinish is VEInVDProperties)
            {
                var veinvd = objectToFinish as VEInVDProperties;

                Floor parentFloor = null;
                if (parent is Floor)
                {
                    parentFloor = (parent as Floor);
                }
                else
                {
                    // For a VE inside a room or a mobile display the floor is one level further
                    // up; the cast expects that grandparent to be a Floor and throws otherwise.
                    parentFloor = (Floor)Correlations.IdsToReferences[parent.StandardROMObjectProperties.ParentId];
                    if (parent is WELLERO.Model.MobileDisplayProperties)
                    {
                        WELLERO.Model.MobileDisplayProperties mobile = (WELLERO.Model.MobileDisplayProperties)parent;
                        // keyValuePair.Value is the cell id recorded for this VE when its display
                        // was created.
                        mobile.AttachVeToCell(keyValuePair.Value, veinvd);
                    }
                }

                parentFloor.VectorDrawing.VectorElements.Add(objectToFinish as VEInVDProperties);
            }

            if (parent != null)
            {
                try
                {
                    Correlations.CreateParentChildRelationship(parent, objectToFinish);
                }
                catch (Exception e)
                {
                    Log.Debug("Exception caught\tFinishCreationIRomObject class: " + objectToFinish.StandardROMObjectProperties.Class + " object ID " + objectToFinish.StandardROMObjectProperties.ObjectId + " " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Marks every floor's content as Added and sends one invalidate per floor. Rooms and
        /// mobile displays are added together with the objects below them, and VEs lying directly
        /// on the floor are added with their special displays and input-to-output connections. Each
        /// floor's view model is selected before its invalidate is raised, so after the loop the
        /// last floor visited remains selected.
        /// </summary>
        public void RedrawAllVisuals()
        {
            if (Correlations.Correlations.Keys.Count == 0)
            {
                // mandatory project has only floor, but HomeDrawingCalculator assume correlations
                SelectedFloorViewModel = SelectFloorViewModelWithSpecifiedModel(Floors[0].FloorModel);
            }

            // Only keys that resolve to a Floor are processed here; other parents are reached as
            // children of their floor.
            foreach (var jidPidi in Correlations.Correlations.Keys) //pid = parent id, //jid = Object Id
            {
                var pROMo = Correlations.IdsToReferences[jidPidi];
                if (pROMo is VelviBex.Model.Floor)
                {
                    HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs seia = new HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs();
                    var floorModel = pROMo as VelviBex.Model.Floor;

                    if (!Correlations.Correlations.ContainsKey(jidPidi)) continue;
                    var currentFloorObjects = Correlations.Correlations[jidPidi];
                    foreach (var cfo in currentFloorObjects)
                    {
                        var cfoROMo = Correlations.IdsToReferences[cfo];
                        if (cfoROMo is VelviBex.Model.Room || cfoROMo is WELLERO.Model.MobileDisplayProperties)
                        {
                            ((WELLERO.Model.IVisualRepresentation)cfoROMo).VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Added;
                            seia.AddVisualRepresentation((WELLERO.Model.IVisualRepresentation)cfoROMo);
                            if (!Correlations.Correlations.ContainsKey(cfo)) continue;
                            // Children of a room or display are handled as VEs; the continue below
                            // keeps the room or display itself from also going to
                            // RedrawVEInVDProperties.
                            foreach (var grandChild in Correlations.Correlations[cfo])
                            {
                                var grandChildROMo = Correlations.IdsToReferences[grandChild];
                                RedrawVEInVDProperties(grandChildROMo as WELLERO.Model.VEInVDProperties, seia);
                            }
                            continue;
                        }
                        if (cfoROMo is WELLERO.Model.VEInVDProperties)
                            RedrawVEInVDProperties(cfoROMo as WELLERO.Model.VEInVDProperties, seia);
                    }
                    SelectedFloorViewModel = SelectFloorViewModelWithSpecifiedModel(floorModel);

                    this.Events.SuggestInvalidate(seia);
                }
            }
        }

        /// <summary>
        /// Triggers the bindings of every RAM cell of every registered VE, by cell id, in registry
        /// order.
        /// </summary>
        private void ApplyRamBindings()
        {
            foreach (int jid in Correlations.IdsToReferences.Keys)
            {
                var romObject = Correlations.IdsToReferences[jid];
                if (romObject is VEInVDProperties)
                {
                    var veinvd = romObject as VEInVDProperties;
                    foreach (var ramCell in veinvd.VE.RAMCells)
                    {
                        veinvd.VE.TriggerBindings(ramCell.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the VE, each attached special display and the VE's InputToOutputConnections to ea,
        /// all marked Added.
        /// </summary>
        private void RedrawVEInVDProperties(VEInVDProperties prop, HomeDrawingViewModel.EventBroker.SuggestedInvalidateEventArgs ea)
        {
            prop.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Added;
            ea.AddVisualRepresentation(prop);

            foreach (WELLERO.Model.SpecialVEProperties sp in prop.AllAttachedSpecialVEProperties)
            {
                sp.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Added;
                ea.AddVisualRepresentation(sp);
            }

            // A VE without any connection has no entry in Connections and stops here.
            if (!Correlations.Connections.ContainsKey(prop.StandardROMObjectProperties.ObjectId)) return;
            var m2mCon = Correlations.Connections[prop.StandardROMObjectProperties.ObjectId].InputToOutputConnections;
            foreach (var connection in m2mCon)
            {
                connection.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Added;
                ea.AddVisualRepresentation(connection);
            }
        }

        /// <summary>
        /// Linear search by reference; returns null when no view model holds that floor, for
        /// example a floor left out on remote control.
        /// </summary>
        private FloorViewModel SelectFloorViewModelWithSpecifiedModel(Floor floor)
        {
            foreach (FloorViewModel fv in Floors)
            {
                if (fv.FloorModel == floor) return fv;
            }
            return null;
        }

        /// <summary>
        /// Creates the runtime object for one DTO, chosen by class: floor, room, cell value
        /// display, user-settings display, VE description display, mobile display, or any class in
        /// the standard VE range, which is cloned from the library entry for the key. Each branch
        /// copies DTO data through its mapper; the display types also get graphics cloned from the
        /// constructor's templates and a z-order priority. A key matching none of these throws.
        /// </summary>
        private IRomObject CreateIRomObjectFromTypeNumber(VectorElementsManager.Key element, BrinotiaRomElementDTOBase brinotiaElementDTO, Dictionary<int, KeyValuePair<int, int>> vEInVDPropertiesOnMobileDisplay)
        {
            Log.Debug("Creating IRomObject from Class " + element.Class);
            IRomObject romObject = null;
            if (element.Class == Consts.FloorTypeNumber)
            {
                Floor floor = new Floor(HomeDrawing);
                Log.Debug("Created Floor.");
                FloorMapper.ToRealObject(floor, (BrinotiaFloorDTO)brinotiaElementDTO);
                romObject = floor;
            }
            else if (element.Class == Consts.RoomTypeNumber)
            {
                Room room = new Room();
                Log.Debug("Created Room.");
                // Room coordinates are mapped with the current projection, DTP.
                RoomMapper.ToRealObject(room, (BrinotiaRoomDTO)brinotiaElementDTO, DTP);
                romObject = room;
            }
            else if (element.Class == Consts.MemCellInVEPropertiesTypeNumber)
            {
                MemCellInVEProperties memCellInVEProperties = new MemCellInVEProperties(Consts.DisplayDefaultFontSize, Consts.DisplayMinFontSize, Consts.DisplayMaxFontSize);
                romObject = memCellInVEProperties;
                Log.Debug("Created MemCellInVEProperties.");
                MemCellInVEPropertiesMapper.ToRealObject(memCellInVEProperties, brinotiaElementDTO as BrinotiaMemCellInVEPropertiesDTO);
                memCellInVEProperties.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                memCellInVEProperties.Graphics = DisplayRamCellValueSpecialVE.CloneAsVEProperties();
            }
            else if (element.Class == Consts.UserSettingsDisplayVEPropertiesTypeNumber)
            {
                UserSettingsDisplayVEProperties usdVeProperties = new UserSettingsDisplayVEProperties();
                Log.Debug("Created UserSettingsDisplayVEProperties.");
                UserSettingsDisplayMapper.ToRealObject(usdVeProperties, brinotiaElementDTO as BrinotiaUserSettingsDisplayDTO);
                usdVeProperties.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                usdVeProperties.Graphics = UserSettingsSpecialVE.CloneAsVEProperties();
                romObject = usdVeProperties;
            }
            else if (element.Class == Consts.VEDescriptionDisplayVEPropertiesTypeNumber)
            {
                VEDescriptionDisplayVEProperties veDescProps = new VEDescriptionDisplayVEProperties();
                Log.Debug("Created VEDescriptionDisplayVEProperties.");
                VEDescriptionDisplayMapper.ToRealObject(veDescProps, brinotiaElementDTO as BrinotiaVEDescriptionDisplayDTO);
                veDescProps.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                veDescProps.Graphics = VEDescriptionSpecialVE.CloneAsVEProperties();
                romObject = veDescProps;
            }
            else if (element.Class == Consts.MobileDisplayPropertiesTypeNumber)
            {
                WELLERO.Model.MobileDisplayProperties mobileDisplayProperties = new WELLERO.Model.MobileDisplayProperties();
                Log.Debug("Created MobileDisplayProperties.");
                BrinotiaMobileDisplayDTO mobileDisplayDTO = brinotiaElementDTO as BrinotiaMobileDisplayDTO;
                MobileDisplayPropertiesMapper.ToRealObject(mobileDisplayProperties, mobileDisplayDTO);
                // AttachedVeObjectIds maps cell id to VE id. Example: display 2050 with entry {3:
                // 112} records VE 112 as (2050, 3). A VE id listed twice, in one display or across
                // displays, makes Dictionary.Add throw, since the map is shared for the whole
                // load.
                foreach (var attachedVe in mobileDisplayDTO.AttachedVeObjectIds)
                {
                    int veObjectId = attachedVe.Value;
                    var mobileAndCell = new KeyValuePair<int, int>(mobileDisplayDTO.StandardRomObjectPropertiesDTO.ObjectId, attachedVe.Key);
                    vEInVDPropertiesOnMobileDisplay.Add(veObjectId, mobileAndCell);
                }
                mobileDisplayProperties.DisplayZOrderPriority = Consts.MobileDisplayPropertiesDisplayZOrderPriority;
                romObject = mobileDisplayProperties;
            }
            else if (RomHelper.VEIsFromStandardRange(element))
            {
                VEProperties veProperties = VectorElementsManager.GetVEPropertiesCloneForTypeNumber(element);
                // The CompatMode of this view model is copied onto each loaded VE's properties
                // before mapping.
                veProperties.CompatMode = CompatMode;
                Log.Debug("Creating VEInVDProperties with FileName " + veProperties.VectorElementFileName);
                VEInVDProperties veinvd = new VEInVDProperties();
                veinvd.AttachVEProperties(veProperties);
                BrinotiaVectorElementDTO vectorElementDTO = (BrinotiaVectorElementDTO)brinotiaElementDTO;
                VectorElementMapper.ToRealObject(veinvd, vectorElementDTO);
                romObject = veinvd;
                Log.Debug("Created VEInVDProperties.");
                // FixBoundingRect(true) runs after the DTO values are mapped; the paint
                // subscription below forwards the VE's adorner painting to VEAdornerPaintCallback.
                veinvd.FixBoundingRect(true);
                veinvd.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                AttachAdornerPaintEvent(veinvd);
            }

            if (romObject == null)
            {
                throw new Exception(String.Format(HomeDrawingViewModel_Res.Exception_UnableToCreateIRomObject, element.Class, element.Protocol.ToString()));
            }
            return romObject;
        }

        #endregion

        #region FloorManagement

        /// <summary>
        /// Floor view models in display order; the reorder and remove methods keep each floor
        /// model's ParentId equal to its index here.
        /// </summary>
        private ObservableCollection<FloorViewModel> fFloors;
        public ObservableCollection<FloorViewModel> Floors
        {
            get { return fFloors; }
            set
            {
                if (fFloors == value) return;
                fFloors = value;
                OnPropertyChanged("Floors");
            }
        }

        /// <summary>
        /// Detaches each floor view model from its model and its change handler, then empties both
        /// HomeDrawing.Floors and Floors. systemFloor is reset, so the next CheckSystemFloor looks
        /// for or builds a system floor again.
        /// </summary>
        public void ClearFloors()
        {
            foreach (var floorVM in Floors)
            {
                floorVM.DetachFloorModel();
                floorVM.PropertyChanged -= AnyFloor_PropertyChanged;
                floorVM.Clear();
            }
            HomeDrawing.Floors.Clear();
            Floors.Clear();
            systemFloor = null;
        }

        /// <summary>
        /// Creates, registers and appends a new regular floor, then moves the system floor back to
        /// the end. Example: with [F1, System] the new floor gets ParentId 2 and is appended, then
        /// the move gives [F1, F2, System] with ParentIds 0, 1, 2. If RegisterAndAssignObjectId
        /// finds no free id, nothing is added, the user gets an error message and null is returned.
        /// </summary>
        public FloorViewModel CreateAndAddFloorViewModel(String name)
        {
            Floor floorModel = new Floor(HomeDrawing) { Name = name };
            try
            {
                Correlations.RegisterAndAssignObjectId(floorModel);
                floorModel.StandardROMObjectProperties.ParentId = Floors.Count;
                HomeDrawing.Floors.Add(floorModel);

                FloorViewModel newFloorModel = new FloorViewModel(name, this);
                newFloorModel.PropertyChanged += AnyFloor_PropertyChanged;
                newFloorModel.AttachFloorModel(floorModel);

                Floors.Add(newFloorModel);
                AppFlowLog.Debug("Created Floor: " + floorModel.ToString());

                MoveSystemFloorDownHierarchy();

                return newFloorModel;
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException e)
            {
                floorModel.Clear();
                var errorMsg = e.Message;
                var err = e.ToString() + " Generator: " + e.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }

            return null;
        }

        public void CheckSystemFloor()
        {
            // The system floor is recognised only by its fixed name; a floor with that name whose
            // view model is not a SystemFloorViewModel counts as missing, and a new one is
            // created.
            systemFloor = Floors.Where(a => a.FloorModel.Name == "34a7c5GHL2wA65CC").FirstOrDefault() as SystemFloorViewModel;
            if (systemFloor == null)
            {
                systemFloor = CreateAndAddSystemFloorViewModel();
            }
            InitSystemFloor();
        }

        /// <summary>
        /// In the project editor, makes sure a system VE exists: if no registered VE is a system
        /// object, the first system-object VE in the picker's module lists is cloned and added to
        /// the system floor as a gateway. The system floor is selected during AddGateway and the
        /// previous selection is restored. Outside the project editor, or when no such module
        /// exists, nothing happens.
        /// </summary>
        private void InitSystemFloor()
        {
            if (ParentViewModel is ProjectViewModel)
            {
                var vemodel = (ParentViewModel as ProjectViewModel).VEPickerViewModel;
                var existingSystemObject = Correlations.IdsToReferences.Values.OfType<VEInVDProperties>().Where(v => v != null && RomHelper.VEIsSystemObject(v)).FirstOrDefault();
                if (existingSystemObject == null)
                {
                    var systemModule = vemodel.AddModuleVEs.SelectMany(a => a.Value, (a, b) => new { a, b }).Where(a => RomHelper.VEIsSystemObject(a.b.VEProperties)).Select(a => a.b).FirstOrDefault();

                    if (systemModule != null)
                    {
                        var oldSelectedFloorVM = SelectedFloorViewModel;
                        this.SelectedFloorViewModel = systemFloor;
                        VEInVDProperties systemObject = new VEInVDProperties();
                        systemObject.AttachVEProperties(systemModule.VEProperties.CloneAsVEProperties());
                        systemFloor.AddGateway(systemObject);
                        this.SelectedFloorViewModel = oldSelectedFloorVM;
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as CreateAndAddFloorViewModel(String) with a SystemFloorViewModel and the
        /// fixed system name; the new floor is appended last, so it is not moved. Returns null
        /// after reporting when no id is free.
        /// </summary>
        public SystemFloorViewModel CreateAndAddSystemFloorViewModel()
        {
            Floor floorModel = new Floor(HomeDrawing) { Name = "34a7c5GHL2wA65CC" };
            try
            {
                Correlations.RegisterAndAssignObjectId(floorModel);
                floorModel.StandardROMObjectProperties.ParentId = Floors.Count;
                HomeDrawing.Floors.Add(floorModel);

                SystemFloorViewModel newFloorModel = new SystemFloorViewModel("34a7c5GHL2wA65CC", this);
                newFloorModel.PropertyChanged += AnyFloor_PropertyChanged;
                newFloorModel.AttachFloorModel(floorModel);

                Floors.Add(newFloorModel);
                AppFlowLog.Debug("Created Floor: " + floorModel.ToString());

                return newFloorModel;
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException e)
            {
                floorModel.Clear();
                var errorMsg = e.Message;
                var err = e.ToString() + " Generator: " + e.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }

            return null;
        }

        /// <summary>
        /// Adds a VE as a gateway of the system floor while that floor is selected. With quietly
        /// true the previous floor is selected again; with false the system floor stays selected.
        /// Each selection change unselects all objects, as the SelectedFloorViewModel setter does.
        /// </summary>
        internal void AddToSystemFloor(VEInVDProperties veinvd, bool quietly = true)
        {
            FloorViewModel lastFloor = SelectedFloorViewModel;
            SelectedFloorViewModel = systemFloor;
            systemFloor.AddGateway(veinvd);
            if (quietly)
            {
                SelectedFloorViewModel = lastFloor;
            }
        }

        /// <summary>
        /// Project editor only: refreshes the system floor while it is selected, then restores the
        /// previous selection.
        /// </summary>
        internal void RefreshSystemFloor()
        {
            if (ParentViewModel is ProjectViewModel)
            {
                FloorViewModel lastFloor = SelectedFloorViewModel;
                SelectedFloorViewModel = systemFloor;
                systemFloor.Refresh();
                SelectedFloorViewModel = lastFloor;
            }
        }

        /// <summary>
        /// Wraps a floor model that already exists, as during loading. Unlike the name overload it
        /// registers no id, does not add to HomeDrawing.Floors and does not move the system floor.
        /// A floor carrying the system name gets a SystemFloorViewModel, which also becomes
        /// systemFloor.
        /// </summary>
        public void CreateAndAddFloorViewModel(Floor floorModel)
        {
            FloorViewModel newFloorModel = null;
            if (floorModel.Name.Equals("34a7c5GHL2wA65CC"))
            {
                systemFloor = new SystemFloorViewModel(floorModel.Name, this);
                newFloorModel = systemFloor;
            }
            else
            {
                newFloorModel = new FloorViewModel(floorModel.Name, this);
            }

            newFloorModel.PropertyChanged += AnyFloor_PropertyChanged;
            newFloorModel.AttachFloorModel(floorModel);

            Floors.Add(newFloorModel);
        }

        private FloorViewModel fSelectedFloorViewModel;
        /// <summary>
        /// Setting the same value does nothing. Otherwise the old floor unselects its VEs, the
        /// current tool unselects its objects, and any tool other than the two pointers is replaced
        /// by the pointer tool before the new value is stored and announced. Null is accepted;
        /// Clear uses it.
        /// </summary>
        public FloorViewModel SelectedFloorViewModel
        {
            get
            {
                return fSelectedFloorViewModel;
            }
            set
            {
                if (fSelectedFloorViewModel == value) return;
                if (fSelectedFloorViewModel != null)
                    fSelectedFloorViewModel.UnselectAllVe();
                UnselectAllObjects();
                if (!(SelectedEditTool is EditToolPointer) && !(SelectedEditTool is EditToolPointerForRemoteControl))
                {
                    DeselectAllTools();
                    SelectPointerTool();
                }

                fSelectedFloorViewModel = value;
                OnPropertyChanged("SelectedFloorViewModel");
            }
        }

        /// <summary>
        /// Any property change of any floor view model is reported as a change of Floors.
        /// </summary>
        private void AnyFloor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Floors");
        }

        /// <summary>
        /// Add, remove and move on the collection all surface as the same Floors change
        /// notification.
        /// </summary>
        private void Floors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Floors");
        }

        /// <summary>
        /// During selecting second VE (when creating or removing connection) HDVM itself changes floor.
        /// But when p2p connection is created, VEs often is on different floors.
        /// During creating connection user can change floors manually.
        /// This function is to react on this changes.
        /// </summary>
        /// <param name="floorNumber">New floor number</param>
        public void FloorChangedDuringConnectionCreation(Int32 floorNumber)
        {
            // Precondition: the selected tool must be an EditToolPointer; any other tool makes
            // this cast throw.
            EditToolPointer pointer = (EditToolPointer)SelectedEditTool;
            pointer.FloorChangedDuringConnectionCreation(this, floorNumber);
        }

        /// <summary>
        /// Floor view model that holds the gateways; null after ClearFloors until CheckSystemFloor
        /// or loading sets it again.
        /// </summary>
        private SystemFloorViewModel systemFloor = null;
        /// <summary>
        /// Moves system floor to bottom, called each time after adding floor
        /// </summary>
        private void MoveSystemFloorDownHierarchy()
        {
            if (systemFloor == null) return;
            // FloorViewModelNumber is used as the system floor's index in Floors. After the move
            // every floor's ParentId is rewritten to its new index. Example: [A, System, B]
            // becomes [A, B, System] with ParentIds 0, 1, 2.
            int systemFloorNumber = systemFloor.FloorViewModelNumber;
            if (systemFloorNumber == Floors.Count - 1) return;
            Floors.Move(systemFloorNumber, Floors.Count - 1);

            int i = 0;
            foreach (var flViewModel in Floors)
            {
                flViewModel.FloorModel.StandardROMObjectProperties.ParentId = i++;
            }
        }

        /// <summary>
        /// Swaps the selected floor with the one before it and renumbers ParentId to match list
        /// order; the floor at index 0 stays put. Example: selecting C in [A, B, C] gives [A, C,
        /// B], and ParentIds become 0, 1, 2 in that new order.
        /// </summary>
        public void MoveSelectedFloorUpHierarchy()
        {
            int selectedFloorIndex = SelectedFloorViewModel.FloorViewModelNumber;
            if (selectedFloorIndex < 1) return;
            Floors.Move(selectedFloorIndex, selectedFloorIndex - 1);

            int i = 0;
            foreach (var flViewModel in Floors)
            {
                flViewModel.FloorModel.StandardROMObjectProperties.ParentId = i++;
            }
        }

        /// <summary>
        /// Mirror of the upward move; the last floor stays put. Example: selecting A in [A, B, C]
        /// gives [B, A, C].
        /// </summary>
        public void MoveSelectedFloorDownHierarchy()
        {
            int selectedFloorIndex = SelectedFloorViewModel.FloorViewModelNumber;
            if (selectedFloorIndex == Floors.Count - 1) return; // currently selected floor is the last one in the list
            Floors.Move(selectedFloorIndex, selectedFloorIndex + 1);

            int i = 0;
            foreach (var flViewModel in Floors)
            {
                flViewModel.FloorModel.StandardROMObjectProperties.ParentId = i++;
            }
        }
        #endregion

        #region HomeDrawing & Correlations
        private HomeDrawing fHomeDrawing;
        /// <summary>
        /// Created on first access, so reading HomeDrawing or Correlations never yields null;
        /// creation also subscribes to its property changes.
        /// </summary>
        public HomeDrawing HomeDrawing
        {
            get
            {
                if (fHomeDrawing == null) CreateHomeDrawing();
                return fHomeDrawing;
            }
        }

        private void CreateHomeDrawing()
        {
            fHomeDrawing = new HomeDrawing(this);
            fHomeDrawing.PropertyChanged += HomeDrawing_PropertyChanged;
        }

        /// <summary>
        /// Registry of objects by id, of parent-child lists and of connections, owned by
        /// HomeDrawing; the lookups in this class go through it.
        /// </summary>
        public VelviBex.Model.CorrelationsManager Correlations
        {
            get { return HomeDrawing.Correlations; }
        }

        /// <summary>
        /// Only ROMIndexTable and RAMIndexTable changes are forwarded, under the same names; other
        /// HomeDrawing changes are ignored here.
        /// </summary>
        private void HomeDrawing_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ROMIndexTable":
                    OnPropertyChanged("ROMIndexTable");
                    break;
                case "RAMIndexTable":
                    OnPropertyChanged("RAMIndexTable");
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Edit tool

        /// <summary>
        /// Pointer input arrives in view coordinates and is converted with
        /// DTP.TransformByRealInversedScale before the selected tool sees it; PointerButtonUp,
        /// PointerMove, ProcessKey and Doubleclick use the same conversion.
        /// </summary>
        public void PointerButtonDown(PointerButtonsEnum button, Point point)
        {
            point = DTP.TransformByRealInversedScale(point);
            SelectedEditTool.PointerButtonDown(this, button, point);
        }

        public void PointerButtonUp(PointerButtonsEnum button, Point point)
        {
            point = DTP.TransformByRealInversedScale(point);
            SelectedEditTool.PointerButtonUp(this, button, point);
        }

        public void PointerMove(PointerButtonsEnum button, Point point)
        {
            point = DTP.TransformByRealInversedScale(point);
            SelectedEditTool.PointerMove(this, button, point);
        }

        private EditTool fSelectedEditTool;
        /// <summary>
        /// Tool that receives all pointer, key and double-click input. Each tool-select command
        /// replaces it with a new instance, so a tool's state does not survive a switch.
        /// </summary>
        private EditTool SelectedEditTool
        {
            get { return fSelectedEditTool; }
            set
            {
                if (fSelectedEditTool == value) return;
                fSelectedEditTool = value;
            }
        }

        private OptionCommandViewModel<EditToolTypes> fEditToolPointer;
        /// <summary>
        /// Toolbar option objects are created on first access; only the two pointer options set
        /// IsSelected when they are created.
        /// </summary>
        public OptionCommandViewModel<EditToolTypes> EditToolPointerOCVM
        {
            get
            {
                if (fEditToolPointer == null)
                {
                    fEditToolPointer = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.Pointer), EditToolTypes.Pointer, EditToolPointerCommand);
                    fEditToolPointer.IsSelected = true;
                }
                return fEditToolPointer;
            }
        }

        /// <summary>
        /// Executes the pointer option's own command with the option as parameter, which ends in
        /// SelectToolPointer.
        /// </summary>
        internal void SelectPointerTool()
        {
            if (EditToolPointerOCVM != null)
                EditToolPointerOCVM.Command.Execute(EditToolPointerOCVM);
        }

        /// <summary>
        /// Only the pointer tool and the room mover-editor keep selections; with any other tool
        /// this does nothing.
        /// </summary>
        internal void UnselectAllObjects()
        {
            if (SelectedEditTool is EditToolPointer)
            {
                EditToolPointer ep = (EditToolPointer)SelectedEditTool;
                ep.UnselectAll(this);
            }
            if (SelectedEditTool is EditToolRoomMoverEditer)
            {
                EditToolRoomMoverEditer ermc = (EditToolRoomMoverEditer)SelectedEditTool;
                ermc.UnselectAll(this);
            }
        }

        private ICommand fEditToolPointerCommand;
        private ICommand EditToolPointerCommand
        {
            get
            {
                if (fEditToolPointerCommand == null)
                    fEditToolPointerCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolPointer, CanSelectToolPointer);
                return fEditToolPointerCommand;
            }
        }

        private bool CanSelectToolPointer(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        /// <summary>
        /// Every tool switch follows the same order: the old tool clears its selection, all toolbar
        /// options are unselected, the chosen option is marked, and a new tool instance takes over.
        /// UnselectAllObjects must run first because it dispatches on the tool being replaced.
        /// </summary>
        private void SelectToolPointer(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolPointer(this);
        }

        private OptionCommandViewModel<EditToolTypes> fEditToolPointerForRemoteControl;
        public OptionCommandViewModel<EditToolTypes> EditToolPointerForRemoteControlOCVM
        {
            get
            {
                if (fEditToolPointerForRemoteControl == null)
                {
                    fEditToolPointerForRemoteControl = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.PointerForRemoteControl), EditToolTypes.PointerForRemoteControl, EditToolPointerForRemoteControlCommand);
                    fEditToolPointerForRemoteControl.IsSelected = true;
                }
                return fEditToolPointerForRemoteControl;
            }
        }

        private ICommand fEditToolPointerForRemoteControlCommand;
        private ICommand EditToolPointerForRemoteControlCommand
        {
            get
            {
                if (fEditToolPointerForRemoteControlCommand == null)
                    fEditToolPointerForRemoteControlCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolPointerForRemoteControl, CanSelectToolPointerForRemoteControl);
                return fEditToolPointerForRemoteControlCommand;
            }
        }

        private bool CanSelectToolPointerForRemoteControl(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        /// <summary>
        /// The remote-control pointer is constructed without a reference to this view model, unlike
        /// EditToolPointer.
        /// </summary>
        private void SelectToolPointerForRemoteControl(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolPointerForRemoteControl();
        }

        private OptionCommandViewModel<EditToolTypes> fEditToolRoomCreator;
        public OptionCommandViewModel<EditToolTypes> EditToolRoomCreatorOCVM
        {
            get
            {
                if (fEditToolRoomCreator == null)
                {
                    fEditToolRoomCreator = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.RoomCreator), EditToolTypes.RoomCreator, EditToolRoomCreatorCommand);
                }
                return fEditToolRoomCreator;
            }
        }

        private ICommand fEditToolRoomCreatorCommand;
        private ICommand EditToolRoomCreatorCommand
        {
            get
            {
                if (fEditToolRoomCreatorCommand == null)
                    fEditToolRoomCreatorCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolRoomCreator, CanSelectToolRoomCreator);
                return fEditToolRoomCreatorCommand;
            }
        }

        private bool CanSelectToolRoomCreator(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolRoomCreator(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolRoom();
        }

        private OptionCommandViewModel<EditToolTypes> fEditToolRoomEditer;
        public OptionCommandViewModel<EditToolTypes> EditToolRoomEditerOCVM
        {
            get
            {
                if (fEditToolRoomEditer == null)
                {
                    fEditToolRoomEditer = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.RoomEditer), EditToolTypes.RoomEditer, EditToolRoomEditerCommand);
                }
                return fEditToolRoomEditer;
            }
        }

        private ICommand fEditToolRoomEditerCommand;
        private ICommand EditToolRoomEditerCommand
        {
            get
            {
                if (fEditToolRoomEditerCommand == null)
                    fEditToolRoomEditerCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolRoomEditer, CanSelectToolRoomEditer);
                return fEditToolRoomEditerCommand;
            }
        }

        private bool CanSelectToolRoomEditer(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolRoomEditer(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolRoomMoverEditer();
        }

        private OptionCommandViewModel<EditToolTypes> fEditToolRoomDeleter;
        public OptionCommandViewModel<EditToolTypes> EditToolRoomDeleterOCVM
        {
            get
            {
                if (fEditToolRoomDeleter == null)
                {
                    fEditToolRoomDeleter = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.RoomDeleter), EditToolTypes.RoomDeleter, EditToolRoomDeleterCommand);
                }
                return fEditToolRoomDeleter;
            }
        }

        private ICommand fEditToolRoomDeleterCommand;
        private ICommand EditToolRoomDeleterCommand
        {
            get
            {
                if (fEditToolRoomDeleterCommand == null)
                    fEditToolRoomDeleterCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolRoomDeleter, CanSelectToolRoomDeleter);
                return fEditToolRoomDeleterCommand;
            }
        }

        private bool CanSelectToolRoomDeleter(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolRoomDeleter(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolRoomDeleter();
        }

        private OptionCommandViewModel<EditToolTypes> fAdjustSchematicImage;
        public OptionCommandViewModel<EditToolTypes> AdjustSchematicImageOCVM
        {
            get
            {
                if (fAdjustSchematicImage == null)
                {
                    fAdjustSchematicImage = new OptionCommandViewModel<EditToolTypes>(
                        EnumLocalization.GetLocalizedString(EditToolTypes.AdjustSchematicImage),
                        EditToolTypes.AdjustSchematicImage, AdjustSchematicImageCommand);
                }
                return fAdjustSchematicImage;
            }
        }

        private ICommand fAdjustSchematicImageCommand;
        private ICommand AdjustSchematicImageCommand
        {
            get
            {
                if (fAdjustSchematicImageCommand == null)
                    fAdjustSchematicImageCommand =
                        new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(
                            AdjustSchematicImage, CanAdjustSchematicImage);
                return fAdjustSchematicImageCommand;
            }
        }

        /// <summary>
        /// The only tool option with a real condition: it is enabled only while a floor is selected
        /// and that floor has a schematic image. The other CanSelect methods always return true.
        /// </summary>
        private bool CanAdjustSchematicImage(OptionCommandViewModel<EditToolTypes> param)
        {
            return SelectedFloorViewModel != null && SelectedFloorViewModel.HasSchematicImage;
        }

        private void AdjustSchematicImage(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();
            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolSchematicImageAdjuster();
        }

        //================= Mobile

        // mobile creator
        private OptionCommandViewModel<EditToolTypes> fEditToolMobileCreator;
        public OptionCommandViewModel<EditToolTypes> EditToolMobileCreatorOCVM
        {
            get
            {
                if (fEditToolMobileCreator == null)
                {
                    fEditToolMobileCreator = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.MobileDisplayCreator), EditToolTypes.MobileDisplayCreator, EditToolMobileCreatorCommand);
                }
                return fEditToolMobileCreator;
            }
        }

        private ICommand fEditToolMobileCreatorCommand;
        private ICommand EditToolMobileCreatorCommand
        {
            get
            {
                if (fEditToolMobileCreatorCommand == null)
                    fEditToolMobileCreatorCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolMobileCreator, CanSelectToolMobileCreator);
                return fEditToolMobileCreatorCommand;
            }
        }

        private bool CanSelectToolMobileCreator(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolMobileCreator(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolMobile();
        }

        // mobile editor
        private OptionCommandViewModel<EditToolTypes> fEditToolMobileEditor;
        public OptionCommandViewModel<EditToolTypes> EditToolMobileEditorOCVM
        {
            get
            {
                if (fEditToolMobileEditor == null)
                {
                    fEditToolMobileEditor = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.MobileDisplayEditer), EditToolTypes.MobileDisplayEditer, EditToolMobileEditorCommand);
                }
                return fEditToolMobileEditor;
            }
        }

        private ICommand fEditToolMobileEditorCommand;
        private ICommand EditToolMobileEditorCommand
        {
            get
            {
                if (fEditToolMobileEditorCommand == null)
                    fEditToolMobileEditorCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolMobileEditor, CanSelectToolMobileEditor);
                return fEditToolMobileEditorCommand;
            }
        }

        private bool CanSelectToolMobileEditor(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolMobileEditor(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolMobileMoverEditer();
        }

        // mobile deleter
        private OptionCommandViewModel<EditToolTypes> fEditToolMobileDeleter;
        public OptionCommandViewModel<EditToolTypes> EditToolMobileDeleterOCVM
        {
            get
            {
                if (fEditToolMobileDeleter == null)
                {
                    fEditToolMobileDeleter = new OptionCommandViewModel<EditToolTypes>(EnumLocalization.GetLocalizedString(EditToolTypes.MobileDisplayDeleter), EditToolTypes.MobileDisplayDeleter, EditToolMobileDeleterCommand);
                }
                return fEditToolMobileDeleter;
            }
        }

        private ICommand fEditToolMobileDeleterCommand;
        private ICommand EditToolMobileDeleterCommand
        {
            get
            {
                if (fEditToolMobileDeleterCommand == null)
                    fEditToolMobileDeleterCommand = new Command.RelayCommand<OptionCommandViewModel<EditToolTypes>>(SelectToolMobileDeleter, CanSelectToolMobileDeleter);
                return fEditToolMobileDeleterCommand;
            }
        }

        private bool CanSelectToolMobileDeleter(OptionCommandViewModel<EditToolTypes> param)
        {
            return true;
        }

        private void SelectToolMobileDeleter(OptionCommandViewModel<EditToolTypes> param)
        {
            UnselectAllObjects();

            DeselectAllTools();
            param.IsSelected = true;
            SelectedEditTool = new EditToolMobileDeleter();
        }


        //================

        private void DeselectAllTools()
        {
            // Reading each option property creates any option not created yet, so after this call
            // all nine options exist and none is selected.
            EditToolPointerOCVM.IsSelected = false;
            EditToolPointerForRemoteControlOCVM.IsSelected = false;
            EditToolRoomCreatorOCVM.IsSelected = false;
            EditToolRoomEditerOCVM.IsSelected = false;
            AdjustSchematicImageOCVM.IsSelected = false;
            EditToolRoomDeleterOCVM.IsSelected = false;
            // mobiles
            EditToolMobileCreatorOCVM.IsSelected = false;
            EditToolMobileEditorOCVM.IsSelected = false;
            EditToolMobileDeleterOCVM.IsSelected = false;
        }
        #endregion

        #region Events & DTP

        private EventBroker fEvents;
        public EventBroker Events
        {
            get
            {
                if (fEvents == null) fEvents = new EventBroker(this);
                return fEvents;
            }
        }

        private DisplayTransformProjection fDTP;
        /// <summary>
        /// Projection between view and model coordinates, used for pointer input and for mapping
        /// loaded rooms.
        /// </summary>
        public DisplayTransformProjection DTP
        {
            get { return fDTP; }
            set
            {
                if (fDTP == value) return;
                fDTP = value;
                OnPropertyChanged("DTP");
            }
        }

        /// <summary>
        /// Any projection change is reported as a DTP change and followed by an invalidate with
        /// null arguments, so there is no Changes list for handlers to read.
        /// </summary>
        private void DTP_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("DTP");
            Events.SuggestInvalidate(null);
        }

        /// <summary>
        /// Keys carry no position, so the view is asked for the current mouse position through
        /// QueryWorkAreaMousePosition, whose handler fills MousePos in the args. Without a handler
        /// MousePos stays the default point (0, 0). The point is converted like pointer input and
        /// passed to the tool's KeyDown.
        /// </summary>
        internal void ProcessKey(Key key)
        {
            if (SelectedEditTool != null)
            {
                var mousePositionArgs = new EventBroker.QueryWorkAreaMousePositionEventArgs();
                Events.DoQueryWorkAreaMousePosition(mousePositionArgs);
                Point point = DTP.TransformByRealInversedScale(mousePositionArgs.MousePos);
                SelectedEditTool.KeyDown(this, key, point);
            }
        }

        /// <summary>
        /// Set once, from the constructor argument.
        /// </summary>
        public bool IsOnRemoteControl { get; private set; }

        #endregion

        #region Events
        /// <summary>
        /// Channel from the view model to the view. Each event has a protected On method that
        /// raises it with the owning HomeDrawingViewModel as sender, and a public Suggest, Do or
        /// Fire method that builds the arguments. Raising with no subscriber does nothing. Query
        /// and question events return data through their arguments: the handler writes into the
        /// args object the caller passed in.
        /// </summary>
        public class EventBroker
        {
            #region CTOR
            public EventBroker(HomeDrawingViewModel hdvm) { VM = hdvm; }
            #endregion

            #region Events
            public event EventHandler PointerCaptureSuggested;
            protected void OnPointerCaptureSuggested(EventArgs ea)
            {
                if (PointerCaptureSuggested != null) PointerCaptureSuggested(VM, ea);
            }
            public void SuggestPointerCapture()
            {
                OnPointerCaptureSuggested(EventArgs.Empty);
            }

            public event EventHandler PointerReleaseSuggested;
            protected void OnPointerReleaseSuggested(EventArgs ea)
            {
                if (PointerReleaseSuggested != null) PointerReleaseSuggested(VM, ea);
            }
            public void SuggestPointerRelease()
            {
                OnPointerReleaseSuggested(EventArgs.Empty);
            }

            public event EventHandler<SuggestedInvalidateEventArgs> InvalidateSuggested;
            protected void OnInvalidateSuggested(SuggestedInvalidateEventArgs ea)
            {
                if (InvalidateSuggested != null) InvalidateSuggested(VM, ea);
            }
            /// <summary>
            /// ea may be null, as DTP_PropertyChanged passes it; handlers must accept that.
            /// </summary>
            public void SuggestInvalidate(SuggestedInvalidateEventArgs ea)
            {
                OnInvalidateSuggested(ea);
            }

            /// <summary>
            /// This helper and the five below overwrite the item's VisualRepresentationState with
            /// their own state and raise an invalidate that holds only that item.
            /// </summary>
            public void SuggestInvalidateForAdded(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Added;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public void SuggestInvalidateForDeleted(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Deleted;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public void SuggestInvalidateForMoved(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.MovedSolid;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public void SuggestInvalidateForHidden(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Hidden;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public void SuggestInvalidateForShown(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Shown;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public void SuggestInvalidateForRefresh(WELLERO.Model.IVisualRepresentation vr)
            {
                var ea = new SuggestedInvalidateEventArgs();
                vr.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Refreshed;
                ea.AddVisualRepresentation(vr);
                SuggestInvalidate(ea);
            }

            public event EventHandler ClearSuggested;
            protected void OnClearSuggested(EventArgs ea)
            {
                if (ClearSuggested != null) ClearSuggested(VM, ea);
            }
            public void SuggestClear()
            {
                OnClearSuggested(EventArgs.Empty);
            }

            public event EventHandler<SuggestedCursorEventArgs> CursorChangeSuggested;
            protected void OnCursorChangeSuggested(SuggestedCursorEventArgs ea)
            {
                if (CursorChangeSuggested != null) CursorChangeSuggested(VM, ea);
            }
            public void SuggestCursorChange(Cursor suggestedCursor)
            {
                OnCursorChangeSuggested(new SuggestedCursorEventArgs() { SuggestedCursor = suggestedCursor });
            }

            public event EventHandler<PanByVectorEventArgs> PanByVectorSuggested;
            protected void OnPanByVectorSuggested(PanByVectorEventArgs ea)
            {
                if (PanByVectorSuggested != null) PanByVectorSuggested(VM, ea);
            }
            public void SuggestPanByVector(Vector suggestedPanVector)
            {
                OnPanByVectorSuggested(new PanByVectorEventArgs() { SuggestedPanVector = suggestedPanVector });
            }

            public event EventHandler<SuggestedCursorSnapArgs> CursorSnapSuggested;
            protected void OnCursorSnapSuggested(SuggestedCursorSnapArgs ea)
            {
                if (CursorSnapSuggested != null) CursorSnapSuggested(VM, ea);
            }
            public void SuggestCursorSnap(Point snapPoint)
            {
                OnCursorSnapSuggested(new SuggestedCursorSnapArgs() { SnapPoint = snapPoint });
            }

            public event EventHandler<SuggestedProjectionEventArgs> ProjectionSuggested;
            protected void OnProjectionSuggested(SuggestedProjectionEventArgs ea)
            {
                if (ProjectionSuggested != null) ProjectionSuggested(VM, ea);
            }
            public void SuggestProjection(String suggestedProjection)
            {
                OnProjectionSuggested(new SuggestedProjectionEventArgs() { SuggestedProjection = suggestedProjection });
            }

            public event EventHandler ContextMenuSuggested;
            protected void OnContextMenuSuggested(EventArgs ea)
            {
                if (ContextMenuSuggested != null) ContextMenuSuggested(VM, ea);
            }
            public void SuggestContextMenu()
            {
                OnContextMenuSuggested(EventArgs.Empty);
            }

            public event EventHandler<SuggestedMemCellsEditorWindowEventArgs> MemCellsEditorWindowSuggested;
            protected void OnMemCellsEditorWindowSuggested(SuggestedMemCellsEditorWindowEventArgs ea)
            {
                if (MemCellsEditorWindowSuggested != null) MemCellsEditorWindowSuggested(VM, ea);
            }
            /// <summary>
            /// Asks the view to open the cell editor; the args carry an AcceptCommand for the
            /// editor to run, as ShowUserSettingsDialog sets up.
            /// </summary>
            public void SuggestMemCellsEditorWindow(SuggestedMemCellsEditorWindowEventArgs eventArgs)
            {
                OnMemCellsEditorWindowSuggested(eventArgs);
            }

            public event EventHandler<SuggestedStartHintOnVisualsEventArgs> StartHintOnVisualsSuggested;
            protected void OnStartHintOnVisualsSuggested(SuggestedStartHintOnVisualsEventArgs ea)
            {
                if (StartHintOnVisualsSuggested != null) StartHintOnVisualsSuggested(VM, ea);
            }
            public void SuggestStartHintOnVisuals(SuggestedStartHintOnVisualsEventArgs ea)
            {
                OnStartHintOnVisualsSuggested(ea);
            }

            public event EventHandler StopHintOnVisualsSuggested;
            protected void OnStopHintOnVisualsSuggested(EventArgs ea)
            {
                if (StopHintOnVisualsSuggested != null) StopHintOnVisualsSuggested(VM, ea);
            }
            public void SuggestStopHintOnVisuals()
            {
                OnStopHintOnVisualsSuggested(EventArgs.Empty);
            }

            public event EventHandler<QueryWorkAreaMousePositionEventArgs> QueryWorkAreaMousePosition;
            protected void OnQueryWorkAreaMousePosition(QueryWorkAreaMousePositionEventArgs ea)
            {
                if (QueryWorkAreaMousePosition != null) QueryWorkAreaMousePosition(VM, ea);
            }
            /// <summary>
            /// Query event; ProcessKey uses it to read the mouse position from the view.
            /// </summary>
            public void DoQueryWorkAreaMousePosition(QueryWorkAreaMousePositionEventArgs ea)
            {
                OnQueryWorkAreaMousePosition(ea);
            }

            public event EventHandler<QueryAppWindowMousePositionEventArgs> QueryAppWindowMousePosition;
            protected void OnQueryAppWindowMousePosition(QueryAppWindowMousePositionEventArgs ea)
            {
                if (QueryAppWindowMousePosition != null) QueryAppWindowMousePosition(VM, ea);
            }
            public void DoQueryAppWindowMousePosition(QueryAppWindowMousePositionEventArgs ea)
            {
                OnQueryAppWindowMousePosition(ea);
            }

            public event EventHandler<StartMoveInAdornerLayerEventArgs> StartMoveInAdornerLayer;
            protected void OnStartMoveInAdornerLayer(StartMoveInAdornerLayerEventArgs ea)
            {
                if (StartMoveInAdornerLayer != null) StartMoveInAdornerLayer(VM, ea);
            }
            public void DoStartMoveInAdornerLayer(StartMoveInAdornerLayerEventArgs ea)
            {
                OnStartMoveInAdornerLayer(ea);
            }

            public event EventHandler MoveInAdornerLayer;
            protected void OnMoveInAdornerLayer(EventArgs ea)
            {
                if (MoveInAdornerLayer != null) MoveInAdornerLayer(VM, ea);
            }
            public void DoMoveInAdornerLayer()
            {
                OnMoveInAdornerLayer(EventArgs.Empty);
            }

            public event EventHandler StopMoveInAdornerLayer;
            protected void OnStopMoveInAdornerLayer(EventArgs ea)
            {
                if (StopMoveInAdornerLayer != null) StopMoveInAdornerLayer(VM, ea);
            }
            public void DoStopMoveInAdornerLayer()
            {
                OnStopMoveInAdornerLayer(EventArgs.Empty);
            }

            public event EventHandler<SnapToGuidelinesEventArgs> SnapToGuidelines;
            protected void OnSnapToGuidelines(SnapToGuidelinesEventArgs ea)
            {
                if (SnapToGuidelines != null) SnapToGuidelines(VM, ea);
            }
            /// <summary>
            /// X and Y are nullable, so either axis can be sent without a value.
            /// </summary>
            public void DoSnapToGuidelines(double? x, double? y, bool snapPointer)
            {
                var args = new SnapToGuidelinesEventArgs() { X = x, Y = y, SnapPointer = snapPointer };
                OnSnapToGuidelines(args);
            }

            public event EventHandler<SuggestedMemCellInVEConfigurationEventArgs> MemCellInVEConfigurationSuggested;
            protected void OnMMemCellInVEConfigurationSuggested(SuggestedMemCellInVEConfigurationEventArgs ea)
            {
                if (MemCellInVEConfigurationSuggested != null) MemCellInVEConfigurationSuggested(VM, ea);
            }
            public void SuggestMemCellInVEConfiguration(SuggestedMemCellInVEConfigurationEventArgs eventArgs)
            {
                OnMMemCellInVEConfigurationSuggested(eventArgs);
            }

            public event EventHandler<SuggestedVEDescriptionDisplayConfigurationEventArgs> VeDescriptionDisplayConfigurationSuggested;
            protected void OnVeDescriptionDisplayConfigurationSuggested(SuggestedVEDescriptionDisplayConfigurationEventArgs ea)
            {
                if (VeDescriptionDisplayConfigurationSuggested != null) VeDescriptionDisplayConfigurationSuggested(VM, ea);
            }
            public void SuggestVeDescriptionDisplayConfiguration(SuggestedVEDescriptionDisplayConfigurationEventArgs eventArgs)
            {
                OnVeDescriptionDisplayConfigurationSuggested(eventArgs);
            }

            public event EventHandler<MouseMoveDuringCreatingConnectionEventArgs> MouseMoveDuringCreatingConnection;
            protected void OnMouseMoveDuringCreatingConnection(MouseMoveDuringCreatingConnectionEventArgs ea)
            {
                if (MouseMoveDuringCreatingConnection != null) MouseMoveDuringCreatingConnection(VM, ea);
            }
            public void FireMouseMoveDuringCreatingConnection(Point mousePos)
            {
                OnMouseMoveDuringCreatingConnection(new MouseMoveDuringCreatingConnectionEventArgs()
                {
                    MousePos = mousePos
                });
            }

            public event EventHandler<ProgramRFMDialogSuggestedEventArgs> ProgramRFMDialogSuggested;
            protected void OnProgramRFMDialogSuggested(ProgramRFMDialogSuggestedEventArgs ea)
            {
                if (ProgramRFMDialogSuggested != null) ProgramRFMDialogSuggested(VM, ea);
            }
            public void SuggestProgramRFMDialog(ProgramRFMDialogSuggestedEventArgs eventArgs)
            {
                OnProgramRFMDialogSuggested(eventArgs);
            }

            public event EventHandler<UnregisterDialogSuggestedEventArgs> UnregisterDialogSuggested;
            protected void OnUnregisterDialogSuggested(UnregisterDialogSuggestedEventArgs ea)
            {
                if (UnregisterDialogSuggested != null) UnregisterDialogSuggested(VM, ea);
            }
            public void SuggestUnregisterDialog(UnregisterDialogSuggestedEventArgs eventArgs)
            {
                OnUnregisterDialogSuggested(eventArgs);
            }

            public event EventHandler<SetIdForRFMDialogSuggestedEventArgs> SetIdForRFMDialogSuggested;
            protected void OnSetIdForRFMDialogSuggested(SetIdForRFMDialogSuggestedEventArgs ea)
            {
                if (SetIdForRFMDialogSuggested != null) SetIdForRFMDialogSuggested(VM, ea);
            }
            public void SuggestSetIdForRFMDialog(SetIdForRFMDialogSuggestedEventArgs eventArgs)
            {
                OnSetIdForRFMDialogSuggested(eventArgs);
            }

            public event EventHandler<ShowInfoDialogSuggestedEventArgs> ShowInfoDialogSuggested;
            protected void OnShowInfoDialogSuggested(ShowInfoDialogSuggestedEventArgs ea)
            {
                if (ShowInfoDialogSuggested != null) ShowInfoDialogSuggested(VM, ea);
            }
            public void SuggestShowInfoDialog(ShowInfoDialogSuggestedEventArgs eventArgs)
            {
                OnShowInfoDialogSuggested(eventArgs);
            }

            public event EventHandler<DeleteDialogSuggestedEventArgs> DeleteDialogSuggested;
            public void SuggestDeleteDialog(DeleteDialogSuggestedEventArgs eventArgs)
            {
                OnDeleteDialogSuggested(eventArgs);
            }
            protected void OnDeleteDialogSuggested(DeleteDialogSuggestedEventArgs ea)
            {
                if (DeleteDialogSuggested != null) DeleteDialogSuggested(VM, ea);
            }

            public event EventHandler<GroupDialogSuggestedEventArgs> GroupDialogSuggested;
            public void SuggestGroupDialog(GroupDialogSuggestedEventArgs eventArgs)
            {
                OnGroupDialogSuggested(eventArgs);
            }
            protected void OnGroupDialogSuggested(GroupDialogSuggestedEventArgs ea)
            {
                if (GroupDialogSuggested != null) GroupDialogSuggested(VM, ea);
            }

            public event EventHandler<SetRoomNameSuggestedEventArgs> SetRoomNameSuggested;
            protected void OnSetRoomNameSuggested(SetRoomNameSuggestedEventArgs ea)
            {
                if (SetRoomNameSuggested != null) SetRoomNameSuggested(VM, ea);
            }
            public void SuggestSetRoomName(SetRoomNameSuggestedEventArgs eventArgs)
            {
                OnSetRoomNameSuggested(eventArgs);
            }

            public event EventHandler<RefreshIVisualElementEventArgs> RefreshIVisualElementsSuggested;
            protected void OnRefreshIVisualElementsSuggested(RefreshIVisualElementEventArgs ea)
            {
                if (RefreshIVisualElementsSuggested != null) RefreshIVisualElementsSuggested(VM, ea);
            }
            public void SuggestRefreshIVisualElements(RefreshIVisualElementEventArgs eventArgs)
            {
                OnRefreshIVisualElementsSuggested(eventArgs);
            }

            public event EventHandler<ConnectionImpossibleEventArgs> ConnectionImpossible;
            protected void OnConnectionImpossible(ConnectionImpossibleEventArgs ea)
            {
                if (ConnectionImpossible != null) ConnectionImpossible(VM, ea);
            }
            public void FireConnectionImpossible(ConnectionImpossibleEventArgs eventArgs)
            {
                OnConnectionImpossible(eventArgs);
            }

            public event EventHandler<AskForRoomDeleteEventArgs> AskForRoomDelete;
            protected void OnAskForRoomDelete(AskForRoomDeleteEventArgs ea)
            {
                if (AskForRoomDelete != null) AskForRoomDelete(VM, ea);
            }
            /// <summary>
            /// The handler can answer by setting DoDeleteRoom on the args, which the caller reads
            /// after this returns.
            /// </summary>
            public void FireAskForRoomDelete(AskForRoomDeleteEventArgs eventArgs)
            {
                OnAskForRoomDelete(eventArgs);
            }

            public event EventHandler<VETooltipSuggestedEventArgs> VETooltipSuggested;
            protected void OnVETooltipSuggested(VETooltipSuggestedEventArgs ea)
            {
                if (VETooltipSuggested != null) VETooltipSuggested(VM, ea);
            }
            public void FireVETooltipSuggested(String veTooltip)
            {
                OnVETooltipSuggested(new VETooltipSuggestedEventArgs()
                {
                    Tooltip = veTooltip
                });
            }

            public event EventHandler<VisualIdChangeRequestEventArgs> VisualIdChangeRequest;
            protected void OnVisualIdChangeRequest(VisualIdChangeRequestEventArgs ea)
            {
                if (VisualIdChangeRequest != null) VisualIdChangeRequest(VM, ea);
            }
            public void FireVisualIdChangeRequest(int oldId, int newId)
            {
                OnVisualIdChangeRequest(new VisualIdChangeRequestEventArgs() { OldId = oldId, NewId = newId });
            }

            public event EventHandler<VisualsFilterChangedEventArgs> VisualsFilterChanged;
            protected void OnVisualsFilterChanged(VisualsFilterChangedEventArgs ea)
            {
                if (VisualsFilterChanged != null) VisualsFilterChanged(VM, ea);
            }
            public void FireVisualsFilterChanged(WELLERO.Visuals.DisplayOnly.VisualRole visRole)
            {
                OnVisualsFilterChanged(new VisualsFilterChangedEventArgs() { VisualRole = visRole});
            }

            public event EventHandler<VisualsOpacityChangeRequestArgs> VisualsOpacityChangeRequest;
            protected void OnVisualsOpacityChangeRequest(VisualsOpacityChangeRequestArgs ea)
            {
                if (VisualsOpacityChangeRequest != null) VisualsOpacityChangeRequest(VM, ea);
            }
            public void FireVisualsOpacityChangeRequest(WELLERO.Visuals.DisplayOnly.VisualRole visRole, double newOpacity)
            {
                OnVisualsOpacityChangeRequest(new VisualsOpacityChangeRequestArgs() { VisualRole = visRole, NewOpacity = newOpacity });
            }

            public event EventHandler<AskForMobileGridDeleteEventArgs> AskForMobileGridDelete;
            protected void OnAskForMobileGridDelete(AskForMobileGridDeleteEventArgs ea)
            {
                if (AskForMobileGridDelete != null) AskForMobileGridDelete(VM, ea);
            }
            public void FireAskForMobileGridDelete(AskForMobileGridDeleteEventArgs eventArgs)
            {
                OnAskForMobileGridDelete(eventArgs);
            }



            public event EventHandler<ChooseMobileGridPropertiesEventArgs> ChooseMobileGridProperties;
            protected void OnChooseMobileGridProperties(ChooseMobileGridPropertiesEventArgs ea)
            {
                if (ChooseMobileGridProperties != null) ChooseMobileGridProperties(VM, ea);
            }
            public void FireChooseMobileGridProperties(ChooseMobileGridPropertiesEventArgs eventArgs)
            {
                OnChooseMobileGridProperties(eventArgs);
            }

            #endregion

            #region VM
            /// <summary>
            /// Sender of every event; set once in the constructor.
            /// </summary>
            private HomeDrawingViewModel VM { get; set; }
            #endregion

            #region Event Args
            /// <summary>
            /// Changes stays null until the first AddVisualRepresentation, so an args object with
            /// no items has Changes null rather than an empty list.
            /// </summary>
            public class SuggestedInvalidateEventArgs : EventArgs
            {
                public List<WELLERO.Model.IVisualRepresentation> Changes { get; set; }

                public void AddVisualRepresentation(WELLERO.Model.IVisualRepresentation vis)
                {
                    if (Changes == null) Changes = new List<WELLERO.Model.IVisualRepresentation>();
                    Changes.Add(vis);
                }
            }

            public class SuggestedCursorEventArgs : EventArgs
            {
                public Cursor SuggestedCursor { get; set; }
            }

            public class PanByVectorEventArgs : EventArgs
            {
                public Vector SuggestedPanVector { get; set; }
            }

            public class SuggestedCursorSnapArgs : EventArgs
            {
                public Point SnapPoint { get; set; }
            }

            public class SuggestedProjectionEventArgs : EventArgs
            {
                public String SuggestedProjection { get; set; }
            }

            public class SuggestedMemCellsEditorWindowEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
                public ReadOnlyCollection<WELLERO.Model.MEMCellData> MemCells { get; set; }
                public WELLERO.Model.MemCellType CellType { get; set; }
                public ICommand AcceptCommand { get; set; }
                public bool NewVe { get; set; }
                /// <summary>
                /// Settable only inside this assembly; MemCellsEditorAcceptCommandExecuted returns
                /// without any change when it is true.
                /// </summary>
                public bool HasErrors { get; internal set; }
            }

            public class SuggestedStartHintOnVisualsEventArgs : EventArgs
            {
                public Dictionary<Int32, List<String>> Visuals { get; set; }
            }

            public class QueryWorkAreaMousePositionEventArgs : EventArgs
            {
                public Point MousePos { get; set; }
            }

            public class QueryAppWindowMousePositionEventArgs : EventArgs
            {
                public Point MousePos { get; set; }
            }

            public class StartMoveInAdornerLayerEventArgs : EventArgs
            {
                public SelectedVeViewModel SelectedVEVM { get; set; }
                public Point TranslateVector { get; set; }
            }

            public class SnapToGuidelinesEventArgs : EventArgs
            {
                public double? X { get; set; }
                public double? Y { get; set; }
                public bool SnapPointer { get; set; }
            }

            public class SuggestedMemCellInVEConfigurationEventArgs : EventArgs
            {
                public WELLERO.Model.MemCellInVEProperties MemCellInVEProperties { get; set; }
                public ICommand AcceptCommand { get; set; }
                public String TextBeforeValue { get; set; }
                public String TextAfterValue { get; set; }
                public ReadOnlyCollection<int> TextFontSizes { get; set; }
                public int SelectedTextFontSize { get; set; }
            }

            public class SuggestedVEDescriptionDisplayConfigurationEventArgs : EventArgs
            {
                public WELLERO.Model.VEDescriptionDisplayVEProperties VeDescriptionDisplayVeProperties { get; set; }
                public ICommand AcceptCommand { get; set; }
                /// <summary>
                /// It is a text IN the VeDescriptionDisplayVEProperties.DescriptionText.
                /// </summary>
                public string DescriptionText { get; set; }
                public bool VisibleForUser { get; set; }
            }

            public class MouseMoveDuringCreatingConnectionEventArgs : EventArgs
            {
                public Point MousePos { get; set; }
            }

            public class ProgramRFMDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
                public ICommand AcceptCommand { get; set; }
            }

            public class UnregisterDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
                public ICommand AcceptCommand { get; set; }
            }

            public class SetIdForRFMDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
                public VelviBex.Model.ObjectIdGenerators.IObjectIdGenerator IDGenerator { get; set; }
            }

            public class ShowInfoDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
            }

            public class DeleteDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE { get; set; }
            }

            public class GroupDialogSuggestedEventArgs : EventArgs
            {
                public WELLERO.Model.VEInVDProperties VE;
            }

            public class SetRoomNameSuggestedEventArgs : EventArgs
            {
                public Room Room { get; set; }
            }

            public class RefreshIVisualElementData
            {
                public WELLERO.Model.IVisualRepresentation VisualRepresentation { get; set; }
                public Int32 ParentFloorId { get; set; }
            }

            /// <summary>
            /// Unlike SuggestedInvalidateEventArgs the list is created in the constructor, so it is
            /// never null, and its private setter keeps the list object from being replaced.
            /// </summary>
            public class RefreshIVisualElementEventArgs : EventArgs
            {
                public RefreshIVisualElementEventArgs()
                {
                    VisualElementsToRefreshList = new List<RefreshIVisualElementData>();
                }

                public void AddVisualElement(RefreshIVisualElementData ve)
                {
                    VisualElementsToRefreshList.Add(ve);
                }

                public List<RefreshIVisualElementData> VisualElementsToRefreshList
                {
                    get;
                    private set;
                }
            }

            public class ConnectionImpossibleEventArgs : EventArgs
            {
                public String Title { get; set; }
                public String Message { get; set; }
            }

            public class AskForRoomDeleteEventArgs : EventArgs
            {
                public Boolean DoDeleteRoom { get; set; }
            }

            public class VETooltipSuggestedEventArgs : EventArgs
            {
                public string Tooltip { get; set; }
            }

            public class VisualIdChangeRequestEventArgs : EventArgs
            {
                public int OldId { get; set; }
                public int NewId { get; set; }
            }
            public class VisualsFilterChangedEventArgs : EventArgs
            {
                public WELLERO.Visuals.DisplayOnly.VisualRole VisualRole { get; set; }
            }
            public class VisualsOpacityChangeRequestArgs : EventArgs
            {
                public double NewOpacity { get; set; }
                public WELLERO.Visuals.DisplayOnly.VisualRole VisualRole { get; set; }
            }

            public class AskForMobileGridDeleteEventArgs : EventArgs
            {
                public Boolean DoDeleteMobileGrid { get; set; }
            }

            /// <summary>
            /// Starts the grid dialog model at 3 rows and 3 columns; WasCancel is left for the
            /// handler to set.
            /// </summary>
            public class ChooseMobileGridPropertiesEventArgs : EventArgs
            {
                public ChooseMobileGridPropertiesEventArgs()
                {
                    MobileGridConfigViewModel = new VelviBex.ViewModel.Dialogs.MobileGridConfigViewModel();
                    MobileGridConfigViewModel.RowCount = 3;
                    MobileGridConfigViewModel.ColumnCount = 3;
                }
                public bool WasCancel { get; set; }
                public VelviBex.ViewModel.Dialogs.MobileGridConfigViewModel MobileGridConfigViewModel { get; set; }
            }

            #endregion
        }
        #endregion

        #region RedrawAllConnections
        /// <summary>
        /// Redraws every connection of a moved or rotated VE: each is marked MovedSolid and sent in
        /// one invalidate. For each one, UpdateCellsOnDifferentFloors finds the counterpart stored
        /// under another VE with the same VisualRepresentationId: input-to-output entries are
        /// matched in other descriptors' output-to-input lists, and the reverse. After the
        /// invalidate each counterpart's TargetStepsIconRect takes the moved connection's
        /// SourceStepsIconRect, read once the invalidate handlers have returned. A VE without
        /// connections is left alone.
        /// </summary>
        internal void RedrawAllConnectionsFor(VEInVDProperties vectorElement)
        {
            if (Correlations.Connections.ContainsKey(vectorElement.StandardROMObjectProperties.ObjectId))
            {
                ConnectionDescriptor vectorElementConnections = Correlations.Connections[vectorElement.StandardROMObjectProperties.ObjectId];
                EventBroker.SuggestedInvalidateEventArgs internalSeia = new EventBroker.SuggestedInvalidateEventArgs();
                Dictionary<MemCellsConnection, MemCellsConnection> cellsToUpdate = new Dictionary<MemCellsConnection, MemCellsConnection>();
                // inputs
                foreach (MemCellsConnection movedMemCell in vectorElementConnections.InputToOutputConnections)
                {
                    movedMemCell.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.MovedSolid;
                    internalSeia.AddVisualRepresentation(movedMemCell);
                    UpdateCellsOnDifferentFloors(cellsToUpdate, vectorElementConnections, movedMemCell, false);
                }
                // outputs

                foreach (MemCellsConnection movedMemCell in vectorElementConnections.OutputToInputConnections)
                {
                    movedMemCell.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.MovedSolid;
                    internalSeia.AddVisualRepresentation(movedMemCell);
                    UpdateCellsOnDifferentFloors(cellsToUpdate, vectorElementConnections, movedMemCell, true);
                }
                Events.SuggestInvalidate(internalSeia);
                foreach (KeyValuePair<MemCellsConnection, MemCellsConnection> item in cellsToUpdate)
                {
                    item.Value.TargetStepsIconRect = item.Key.SourceStepsIconRect;
                }
            }
        }

        /// <summary>
        /// Runs RedrawAllConnectionsFor, then marks each attached special display MovedSolid and
        /// sends them in a second invalidate, which is skipped when the VE has none.
        /// </summary>
        internal void RedrawAllConnectionsAndSpecialVesFor(WELLERO.Model.VEInVDProperties vectorElement)
        {
            RedrawAllConnectionsFor(vectorElement);
            EventBroker.SuggestedInvalidateEventArgs seia = new EventBroker.SuggestedInvalidateEventArgs();
            foreach (var special in vectorElement.AllAttachedSpecialVEProperties)
            {
                special.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.MovedSolid;
                seia.AddVisualRepresentation(special);
            }

            if (seia.Changes != null && seia.Changes.Count > 0) Events.SuggestInvalidate(seia);
        }

        /// <summary>
        /// Scans every other ConnectionDescriptor, its InputToOutputConnections when inputs is true
        /// and otherwise its OutputToInputConnections, pairing movedMemCell with each entry of
        /// equal VisualRepresentationId. At most one match per moved connection is allowed, because
        /// a second Add with the same key throws.
        /// </summary>
        private void UpdateCellsOnDifferentFloors(IDictionary<MemCellsConnection, MemCellsConnection> cellsToUpdate, ConnectionDescriptor movedCD, MemCellsConnection movedMemCell, Boolean inputs)
        {
            foreach (var item in Correlations.Connections.Values)
            {
                if (item == movedCD) continue;
                if (inputs)
                {
                    foreach (MemCellsConnection visibleMemCell in item.InputToOutputConnections)
                    {
                        if (visibleMemCell.VisualRepresentationId == movedMemCell.VisualRepresentationId)
                        {
                            cellsToUpdate.Add(movedMemCell, visibleMemCell);
                        }
                    }
                }
                else
                {
                    foreach (MemCellsConnection visibleMemCell in item.OutputToInputConnections)
                    {
                        if (visibleMemCell.VisualRepresentationId == movedMemCell.VisualRepresentationId)
                        {
                            cellsToUpdate.Add(movedMemCell, visibleMemCell);
                        }
                    }
                }
            }
        }
        #endregion

        #region Vector Elements
        /// <summary>
        /// Adds a display showing one RAM or ROM cell of a VE, placed 200 below the bottom and 200
        /// left of the left edge of the VE's bounding rectangle, cast to Int16. Example: left 1000
        /// and bottom 500 give PosX 800 and PosY 700. A cell type other than Ram or Rom leaves
        /// cellData null. If no object id is free, the display is cleared and an error is shown
        /// instead.
        /// </summary>
        internal void CreateMemCellInVEProperties(Int32 veID, MemCellType memCellType, int cellId)
        {
            var veInVDProperties = (VEInVDProperties)Correlations.IdsToReferences[veID];

            /*these values are relative, they will be added to ve position while drawing*/
            var y = (Int16)(veInVDProperties.FixedBoundingRect.Bottom + 200);
            var x = (Int16)(veInVDProperties.FixedBoundingRect.Left - 200);

            MEMCellData cellData = null;
            switch (memCellType)
            {
                case MemCellType.Ram:
                    cellData = veInVDProperties.VE.GetRAMCell(cellId);
                    break;
                case MemCellType.Rom:
                    cellData = veInVDProperties.VE.GetROMCell(cellId);
                    break;
                default:
                    break;
            }

            MemCellInVEProperties memCellInVEProperties = new MemCellInVEProperties(veInVDProperties, cellData, memCellType, Consts.DisplayDefaultFontSize, Consts.DisplayMinFontSize, Consts.DisplayMaxFontSize)
            {
                StandardROMObjectProperties = { Class = Consts.MemCellInVEPropertiesTypeNumber }
            };

            try
            {
                Correlations.RegisterAndAssignObjectId(memCellInVEProperties);
                veInVDProperties.AddMemCellInVEProperties(memCellInVEProperties);

                memCellInVEProperties.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                memCellInVEProperties.StandardROMObjectProperties.PosY = y;
                memCellInVEProperties.StandardROMObjectProperties.PosX = x;

                memCellInVEProperties.Graphics = DisplayRamCellValueSpecialVE.CloneAsVEProperties();

                memCellInVEProperties.Visible = true;

                Events.SuggestInvalidateForAdded(memCellInVEProperties);
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException e)
            {
                memCellInVEProperties.Clear();
                var errorMsg = e.Message;
                var err = e.ToString() + " Generator: " + e.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }
        }

        /// <summary>
        /// Finds the first display on the VE matching both cell type and cell id; if there is none,
        /// nothing happens. The view is told before the object leaves the registry, then the
        /// display is cleared and dropped from the VE's list.
        /// </summary>
        internal void DeleteMemCellInVEProperties(Int32 veID, MemCellType memCellType, int cellId)
        {
            MemCellInVEProperties memCellInVEProperties = null;
            var veInVDProperties = (VEInVDProperties)Correlations.IdsToReferences[veID];
            foreach (MemCellInVEProperties item in veInVDProperties.MemCellInVEPropertiesList)
            {
                if (item.MemCellType.Equals(memCellType) && item.MemCell.Id.Equals(cellId))
                {
                    memCellInVEProperties = item;
                    break;
                }
            }
            if (memCellInVEProperties != null)
            {
                Events.SuggestInvalidateForDeleted(memCellInVEProperties);
                Correlations.RemoveObjectById(memCellInVEProperties.StandardROMObjectProperties.ObjectId);
                memCellInVEProperties.Clear();
                veInVDProperties.MemCellInVEPropertiesList.Remove(memCellInVEProperties);
            }
        }

        /// <summary>
        /// Lazy walk over the floors in HomeDrawing.Floors and their drawings; each enumeration
        /// reads the lists as they are at that moment, and nothing is copied. Unlike
        /// GetAllVeInVDProperties it sees only VEs placed on a floor drawing.
        /// </summary>
        public IEnumerable<VEInVDProperties> AllVectorElements
        {
            get
            {
                foreach (VelviBex.Model.Floor level in HomeDrawing.Floors)
                {
                    foreach (VEInVDProperties ve in level.VectorDrawing.VectorElements)
                    {
                        yield return ve;
                    }
                }
            }
        }

        /// <summary>
        /// Removes a VE taken to lie on the selected floor. It is taken out of that floor's
        /// drawing; it, its connections in both directions and its special displays are marked
        /// Deleted and sent in one invalidate; and it is detached from every mobile display cell.
        /// Only then is it made immovable and removed from the registry by id.
        /// </summary>
        public void RemoveVectorElementFromCurrentlySelectedFloor(VEInVDProperties ve)
        {
            AppFlowLog.Debug(String.Format("Removing VE: {0}", ve.ToShortString()));
            SelectedFloorViewModel.FloorModel.VectorDrawing.VectorElements.Remove(ve);

            EventBroker.SuggestedInvalidateEventArgs seia = new EventBroker.SuggestedInvalidateEventArgs();
            ve.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Deleted;
            seia.AddVisualRepresentation(ve);

            Int32 parentObjectJid = ve.StandardROMObjectProperties.ObjectId;

            if (Correlations.Connections.ContainsKey(parentObjectJid))
            {
                List<MemCellsConnection> m2mCons = Correlations.Connections[parentObjectJid].InputToOutputConnections;
                List<MemCellsConnection> m2mConsReversed = Correlations.Connections[parentObjectJid].OutputToInputConnections;

                foreach (MemCellsConnection cell in m2mCons)
                {
                    cell.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Deleted;
                    seia.AddVisualRepresentation(cell);
                }

                foreach (MemCellsConnection cell in m2mConsReversed)
                {
                    cell.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Deleted;
                    seia.AddVisualRepresentation(cell);
                }
            }

            foreach (var special in ve.AllAttachedSpecialVEProperties)
            {
                special.VisualRepresentationState = WELLERO.Model.VisualRepresentationState.Deleted;
                seia.AddVisualRepresentation(special);
            }

            // remove from mobile display
            foreach (var mob in GetAllMobileDisplayProperties())
            {
                RemoveFromMobileDisplay(ve, mob);
            }

            Events.SuggestInvalidate(seia);

            ve.IsMovable = false;
            Correlations.RemoveObjectById(ve.StandardROMObjectProperties.ObjectId);
        }

        /// <summary>
        /// The matching keys are collected with ToList before any Remove, so AttachedVeProperties
        /// is not changed while the Where is still enumerating it. A VE sitting in several cells
        /// loses all of them.
        /// </summary>
        private void RemoveFromMobileDisplay(WELLERO.Model.VEInVDProperties ve, WELLERO.Model.MobileDisplayProperties mobileDisplay)
        {
            var keys = mobileDisplay.AttachedVeProperties.Where(attachedVe => ve == attachedVe.Value).Select(attachedVe => attachedVe.Key).ToList();
            foreach (var key in keys)
            {
                mobileDisplay.AttachedVeProperties.Remove(key);
            }
        }

        /// <summary>
        /// Deletes a room on the selected floor together with the VEs registered as its children.
        /// The children are copied into a list first, then each VE is removed through
        /// RemoveVectorElementFromCurrentlySelectedFloor; other children are dropped only with the
        /// correlation entry. Afterwards the room is invalidated as deleted, removed from the
        /// floor's rooms and from the registry, and cleared.
        /// </summary>
        public void RemoveRoomFromCurrentlySelectedFloor(Room roomToRemove)
        {
            AppFlowLog.Debug("Room removed: " + roomToRemove);
            var oid = roomToRemove.StandardROMObjectProperties.ObjectId;

            if (Correlations.Correlations.ContainsKey(oid))
            {
                // cascade del
                List<WELLERO.Model.IRomObject> toDelete = new List<WELLERO.Model.IRomObject>();
                foreach (var item in Correlations.Correlations[oid])
                {
                    toDelete.Add(Correlations.IdsToReferences[item]);
                }

                foreach (var del in toDelete)
                {
                    if (del is WELLERO.Model.VEInVDProperties) { RemoveVectorElementFromCurrentlySelectedFloor(del as WELLERO.Model.VEInVDProperties); }
                }

                Correlations.Correlations[oid].Clear();
                Correlations.Correlations.Remove(oid);
            }

            Events.SuggestInvalidateForDeleted(roomToRemove);
            SelectedFloorViewModel.FloorModel.Rooms.Remove(roomToRemove);
            Correlations.RemoveObjectById(oid);
            roomToRemove.Clear();
        }

        /// <summary>
        /// Deletes the selected floor and everything under it; with one floor or fewer it does
        /// nothing. Children of mobile displays are queued before the display itself, then rooms
        /// with their VEs, VEs and displays are removed. Finally the floor leaves the registry,
        /// HomeDrawing and Floors, and the remaining floors' ParentIds are renumbered in list
        /// order. Example: removing B from [A, B, System] leaves [A, System] with ParentIds 0 and
        /// 1.
        /// </summary>
        public void RemoveCurrentlySelectedFloor()
        {
            if (Floors.Count <= 1) return;
            AppFlowLog.Debug("Removing Floor: " + SelectedFloorViewModel.FloorModel);
            var oid = SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;

            if (Correlations.Correlations.ContainsKey(oid))
            {
                // cascade del
                List<WELLERO.Model.IRomObject> toDelete = new List<WELLERO.Model.IRomObject>();
                foreach (var item in Correlations.Correlations[oid])
                {
                    var IromItem = Correlations.IdsToReferences[item];
                    if (IromItem is WELLERO.Model.MobileDisplayProperties)
                    {
                        if (Correlations.Correlations.ContainsKey(IromItem.StandardROMObjectProperties.ObjectId))
                        {
                            foreach (var attachedToMobileVE in Correlations.Correlations[IromItem.StandardROMObjectProperties.ObjectId])
                            {
                                toDelete.Add(Correlations.IdsToReferences[attachedToMobileVE]);
                            }
                        }
                    }

                    toDelete.Add(Correlations.IdsToReferences[item]);
                }

                foreach (var del in toDelete)
                {
                    if (del is Room) RemoveRoomFromCurrentlySelectedFloor(del as Room);
                    if (del is WELLERO.Model.VEInVDProperties) RemoveVectorElementFromCurrentlySelectedFloor(del as WELLERO.Model.VEInVDProperties);
                    if (del is WELLERO.Model.MobileDisplayProperties)
                    {
                        WELLERO.Model.MobileDisplayProperties mobile = (del as WELLERO.Model.MobileDisplayProperties);
                        Correlations.RemoveObjectById(mobile.StandardROMObjectProperties.ObjectId);
                    }
                }

                Correlations.Correlations[oid].Clear();
                Correlations.Correlations.Remove(oid);
            }

            Correlations.RemoveObjectById(oid);

            HomeDrawing.Floors.Remove(SelectedFloorViewModel.FloorModel);
            SelectedFloorViewModel.FloorModel.Clear();
            SelectedFloorViewModel.PropertyChanged -= AnyFloor_PropertyChanged;
            SelectedFloorViewModel.Clear();
            Floors.Remove(SelectedFloorViewModel);

            int i = 0;
            foreach (var flViewModel in Floors)
            {
                flViewModel.FloorModel.StandardROMObjectProperties.ParentId = i++;
            }
        }

        /// <summary>
        /// Adds the user-settings display of a VE, placed 300 below the bottom and 300 left of the
        /// left edge of its bounding rectangle. A VE may have only one: if one is already set, a
        /// plain exception is thrown, which the catch below, limited to NoFreeIdException, does not
        /// handle.
        /// </summary>
        internal void CreateUserSettingsDisplayVEProperties(VEInVDProperties ve)
        {
            var y = (Int16)(ve.FixedBoundingRect.Bottom + 300);
            var x = (Int16)(ve.FixedBoundingRect.Left - 300);
            UserSettingsDisplayVEProperties usdVeProperties = new UserSettingsDisplayVEProperties(ve)
            {
                StandardROMObjectProperties = { Class = Consts.UserSettingsDisplayVEPropertiesTypeNumber }
            };

            try
            {
                Correlations.RegisterAndAssignObjectId(usdVeProperties);

                if (ve.UserSettingsDisplayVEProperties != null) throw new Exception("UserSettingsDisplayVEProperties is already set!");
                ve.UserSettingsDisplayVEProperties = usdVeProperties;

                usdVeProperties.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                usdVeProperties.StandardROMObjectProperties.PosY = y;
                usdVeProperties.StandardROMObjectProperties.PosX = x;

                usdVeProperties.Graphics = UserSettingsSpecialVE.CloneAsVEProperties();
                usdVeProperties.Visible = true;
                Events.SuggestInvalidateForAdded(usdVeProperties);
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException e)
            {
                usdVeProperties.Clear();
                var errorMsg = e.Message;
                var err = e.ToString() + " Generator: " + e.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }
        }

        /// <summary>
        /// Inverse of CreateUserSettingsDisplayVEProperties: throws if the VE has none, otherwise
        /// invalidates, unregisters, clears and unlinks the display, in that order.
        /// </summary>
        internal void DeletedUserSettingsDisplayVEProperties(VEInVDProperties ve)
        {
            if (ve.UserSettingsDisplayVEProperties == null) throw new Exception("UserSettingsDisplayVEProperties is null!");
            Events.SuggestInvalidateForDeleted(ve.UserSettingsDisplayVEProperties);
            Correlations.RemoveObjectById(ve.UserSettingsDisplayVEProperties.StandardROMObjectProperties.ObjectId);
            ve.UserSettingsDisplayVEProperties.Clear();
            ve.UserSettingsDisplayVEProperties = null;
        }

        /// <summary>
        /// Adds a description display 300 below the bottom and 600 right of the left edge of the
        /// VE's bounding rectangle. A caller may pass an existing instance, which is then
        /// registered and placed as a new one would be; otherwise one is built here. As with the
        /// user-settings display, a second one throws a plain exception that is not caught here.
        /// </summary>
        internal void CreateVEDescriptionDisplayVEProperties(VEInVDProperties ve, VEDescriptionDisplayVEProperties veDescProps = null)
        {
            var y = (Int16)(ve.FixedBoundingRect.Bottom + 300);
            var x = (Int16)(ve.FixedBoundingRect.Left + 600);

            if (veDescProps == null)
            {
                veDescProps = new VEDescriptionDisplayVEProperties(ve)
                {
                    StandardROMObjectProperties = { Class = Consts.VEDescriptionDisplayVEPropertiesTypeNumber }
                };
            }

            try
            {
                Correlations.RegisterAndAssignObjectId(veDescProps);

                if (ve.VEDescriptionDisplayVEProperties != null) throw new Exception("VEDescriptionDisplayVEProperties is already set!");
                ve.VEDescriptionDisplayVEProperties = veDescProps;

                veDescProps.DisplayZOrderPriority = Consts.VEDisplayZOrderPriority;
                veDescProps.StandardROMObjectProperties.PosY = y;
                veDescProps.StandardROMObjectProperties.PosX = x;

                veDescProps.Graphics = VEDescriptionSpecialVE.CloneAsVEProperties();
                veDescProps.Visible = true;
                Events.SuggestInvalidateForAdded(veDescProps);
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException e)
            {
                veDescProps.Clear();
                var errorMsg = e.Message;
                var err = e.ToString() + " Generator: " + e.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }
        }

        /// <summary>
        /// Inverse of CreateVEDescriptionDisplayVEProperties, in the same order as the
        /// user-settings variant.
        /// </summary>
        internal void DeletedVEDescriptionDisplayVEProperties(VEInVDProperties ve)
        {
            if (ve.VEDescriptionDisplayVEProperties == null) throw new Exception("VEDescriptionDisplayVEProperties is null!");
            Events.SuggestInvalidateForDeleted(ve.VEDescriptionDisplayVEProperties);
            Correlations.RemoveObjectById(ve.VEDescriptionDisplayVEProperties.StandardROMObjectProperties.ObjectId);
            ve.VEDescriptionDisplayVEProperties.Clear();
            ve.VEDescriptionDisplayVEProperties = null;
        }

        /// <summary>
        /// Creates a grid display at (x, y) using the dialog's rows, columns and description, on
        /// the BidirectionalUart protocol. Right after registration it becomes a child of the
        /// selected floor.
        /// </summary>
        internal void CreateMobileDisplayProperties(Int16 x, Int16 y, VelviBex.ViewModel.Dialogs.MobileGridConfigViewModel mobileGridConfigViewModel)
        {
            WELLERO.Model.MobileDisplayProperties mobileDisplayProperties = new WELLERO.Model.MobileDisplayProperties
            {
                StandardROMObjectProperties =
                {
                    Class = Consts.MobileDisplayPropertiesTypeNumber,
                    Protocol = VEProtocol.BidirectionalUart.ToString()
                },
                RowCount = mobileGridConfigViewModel.RowCount,
                ColumnCount = mobileGridConfigViewModel.ColumnCount,
                Description = mobileGridConfigViewModel.Description
            };

            try
            {
                Correlations.RegisterAndAssignObjectId(mobileDisplayProperties);
                Correlations.CreateParentChildRelationship(SelectedFloorViewModel.FloorModel, mobileDisplayProperties);
                mobileDisplayProperties.DisplayZOrderPriority = Consts.MobileDisplayPropertiesDisplayZOrderPriority;
                mobileDisplayProperties.StandardROMObjectProperties.PosX = x;
                mobileDisplayProperties.StandardROMObjectProperties.PosY = y;
                mobileDisplayProperties.Visible = true;
                Events.SuggestInvalidateForAdded(mobileDisplayProperties);
            }
            catch (VelviBex.Model.ObjectIdGenerators.NoFreeIdException ex)
            {
                mobileDisplayProperties.Clear();
                var errorMsg = ex.Message;
                var err = ex.ToString() + " Generator: " + ex.GeneratorName;
                Mediator.Mediator.UIMessageSend(errorMsg, err, UIMessageTypes.Error);
            }
        }

        /// <summary>
        /// Eager list of every registered VE, whatever its floor, taken from the registry; the
        /// registry may change while the returned list is in use.
        /// </summary>
        public IEnumerable<WELLERO.Model.VEInVDProperties> GetAllVeInVDProperties()
        {
            List<WELLERO.Model.VEInVDProperties> vectorElements = new List<WELLERO.Model.VEInVDProperties>();

            foreach (WELLERO.Model.IRomObject item in Correlations.IdsToReferences.Values)
            {
                if (item is WELLERO.Model.VEInVDProperties)
                {
                    WELLERO.Model.VEInVDProperties veinvd = (WELLERO.Model.VEInVDProperties)(item);
                    vectorElements.Add(veinvd);
                }
            }

            return vectorElements;
        }

        /// <summary>
        /// Same eager approach for mobile displays; RemoveVectorElementFromCurrentlySelectedFloor
        /// uses it to visit every display.
        /// </summary>
        public IEnumerable<WELLERO.Model.MobileDisplayProperties> GetAllMobileDisplayProperties()
        {
            List<WELLERO.Model.MobileDisplayProperties> mobileDisplayProperties = new List<WELLERO.Model.MobileDisplayProperties>();

            foreach (WELLERO.Model.IRomObject item in Correlations.IdsToReferences.Values)
            {
                if (item is WELLERO.Model.MobileDisplayProperties)
                {
                    WELLERO.Model.MobileDisplayProperties tempMobileDisplayProperties = (WELLERO.Model.MobileDisplayProperties)(item);
                    mobileDisplayProperties.Add(tempMobileDisplayProperties);
                }
            }

            return mobileDisplayProperties;
        }

        /// <summary>
        /// Keeps the displays whose ParentId is the selected floor's id. Every display must have a
        /// Floor as parent: one that does not makes this throw, and an unregistered ParentId throws
        /// KeyNotFoundException.
        /// </summary>
        public IEnumerable<WELLERO.Model.MobileDisplayProperties> GetAllMobileDisplayPropertiesOnCurrentFloor()
        {
            var mobileDisplayPropertiesAll = GetAllMobileDisplayProperties();
            int currentFloorId = SelectedFloorViewModel.FloorModel.StandardROMObjectProperties.ObjectId;
            var mobileDisplayPropertiesOnFloor = new List<WELLERO.Model.MobileDisplayProperties>();
            foreach (var md in mobileDisplayPropertiesAll)
            {
                Int32 parentId = md.StandardROMObjectProperties.ParentId;
                if (!(Correlations.IdsToReferences[parentId] is Floor))
                {
                    throw new Exception("Mobile Grid should lay on the Floor.");
                }

                if (currentFloorId == parentId)
                {
                    mobileDisplayPropertiesOnFloor.Add(md);
                }
            }
            return mobileDisplayPropertiesOnFloor;
        }

        /// <summary>
        /// Returns the first display on the selected floor whose bounding rectangle contains pt, or
        /// null.
        /// </summary>
        public WELLERO.Model.MobileDisplayProperties GetMobileFromPoint(Point pt)
        {
            WELLERO.Model.MobileDisplayProperties mobileDisplay = null;
            var mobileDisplayPropertiesOnFloor = this.GetAllMobileDisplayPropertiesOnCurrentFloor();
            foreach (var md in mobileDisplayPropertiesOnFloor)
            {
                if (md.BoundingRect.Contains(pt))
                {
                    mobileDisplay = md;
                    break;
                }
            }

            return mobileDisplay;
        }
        #endregion

        #region Special VE

        /// <summary>
        /// Graphics templates loaded in the constructor; each new special display gets
        /// CloneAsVEProperties of the matching one.
        /// </summary>
        private VEProperties UserSettingsSpecialVE { get; set; }
        private VEProperties VEDescriptionSpecialVE { get; set; }
        private VEProperties DisplayRamCellValueSpecialVE { get; set; }

        /// <summary>
        /// Supplied by the constructor; receives every adorner paint of a VE subscribed through
        /// AttachAdornerPaintEvent. When it is null those paints do nothing.
        /// </summary>
        private Action<WELLERO.Model.VEInVDProperties, IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual>, bool> VEAdornerPaintCallback { get; set; }

        /// <summary>
        /// Each call adds another subscription, so calling it twice for the same VE makes the
        /// callback run twice per paint.
        /// </summary>
        internal void AttachAdornerPaintEvent(WELLERO.Model.VEInVDProperties ve)
        {
            ve.AdornerPaint += VEInVDProperties_AdornerPaint;
        }

        private void VEInVDProperties_AdornerPaint(object sender, WELLERO.Model.AdornerPaintEventArgs e)
        {
            WELLERO.Model.VEInVDProperties ve = (WELLERO.Model.VEInVDProperties)sender;
            if (VEAdornerPaintCallback != null) VEAdornerPaintCallback(ve, e.VisualList, e.AddParentTranslation);
        }

        #endregion

        #region Special Connections

        #region Clear Special connection

        /// <summary>
        /// Drops connections on every VSE that the VE's current preset hides. A hidden input
        /// receiver loses its input connection through RemoveInputConnection, with undo recording;
        /// a hidden output driver has each output connection invalidated as deleted and then all of
        /// them removed in one call. Visible VSEs and other types are left as they are.
        /// </summary>
        public void RemoveAllConnectionsForInvisibleVSEsInCurrentPreset(WELLERO.Model.VEInVDProperties veinvd)
        {
            foreach (WELLERO.Model.VSEInVEProperties vse in veinvd.VE.VectorSubElements)
            {
                if (veinvd.VE.GetCurrentPreset().GetChangeFor(vse.Name).IsVisible)
                {
                    continue;
                }

                Int32 parentJid = veinvd.StandardROMObjectProperties.ObjectId;
                String vseName = vse.Name;
                if (vse.Type == WELLERO.VectorSubElements.VectorSubElementType.InputReceiver)
                {
                    RemoveInputConnection(parentJid, vseName, true);
                }
                if (vse.Type == WELLERO.VectorSubElements.VectorSubElementType.OutputDriver)
                {
                    List<MemCellsConnection> result = Correlations.GetOutputConnectionsFor(parentJid, vseName);
                    if (result != null)
                    {
                        foreach (MemCellsConnection con in result)
                        {
                            Events.SuggestInvalidateForDeleted(con);
                        }
                        Correlations.RemoveOutputConnections(parentJid, vseName);
                    }
                }
            }
        }

        /// <summary>
        /// Invalidates the connection as deleted while it still exists, then removes it; returns
        /// false when the VSE has no input connection. undoredo is passed on to
        /// CorrelationsManager.
        /// </summary>
        public bool RemoveInputConnection(Int32 veID, String vseName, bool undoredo=true)
        {
            var connWithVE = Correlations.GetInputMemCellsConnectionFor(veID, vseName);
            if (connWithVE != null)
            {
                Events.SuggestInvalidateForDeleted(connWithVE);
                Correlations.RemoveInputConnection(veID, vseName, this, undoredo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An output connection is removed from its receiving end: once a connection to targetVe
        /// and targetVse is found, the target's input connection is removed. Returns false when
        /// nothing matches.
        /// </summary>
        public bool RemoveOutputConnection(Int32 veID, String vseName, Int32 targetVe, String targetVse, bool undoredo=true)
        {
            List<MemCellsConnection> connectionsFor = Correlations.GetOutputConnectionsFor(veID, vseName);

            if (!connectionsFor.Any()) return false;

            foreach (MemCellsConnection connectionWithVE in connectionsFor)
            {
                if (connectionWithVE.TargetId == targetVe && connectionWithVE.TargetVSEName.Equals(targetVse))
                {
                    Events.SuggestInvalidateForDeleted(connectionWithVE);
                    Correlations.RemoveInputConnection(targetVe, targetVse, this, undoredo);
                    return true;
                }
            }
            return false;
        }
        #endregion


        #endregion

        #region View Commands

        RelayCommand fViewAllCommand;
        RelayCommand fViewProjectCommand;
        RelayCommand fViewUserCommand;
        RelayCommand fViewRoomsToggleCommand;
        RelayCommand fViewRFUnitsToggleCommand;
        RelayCommand fViewDriversToggleCommand;
        RelayCommand fViewConnectionsToggleCommand;
        RelayCommand fViewShapesToggleCommand;
        RelayCommand fViewDisplaysToggleCommand;

        public ICommand ViewAllCommand
        {
            get
            {
                if (fViewAllCommand == null)
                {
                    fViewAllCommand = new RelayCommand(ViewAllCommand_Executed);
                }
                return fViewAllCommand;
            }
        }

        /// <summary>
        /// Presets: View all turns every filter on with rooms fully opaque; View project hides only
        /// shapes and shows rooms at 0.3 opacity; View user hides connections, drivers and
        /// project-specific VSEs with rooms opaque. Each preset applies the filters before it sends
        /// the opacity request.
        /// </summary>
        void ViewAllCommand_Executed()
        {
            IsShowRooms = true;
            IsShowRFUnits = true;
            IsShowConnections = true;
            IsShowDisplays = true;
            IsShowShapes = true;
            IsShowDrivers = true;
            IsShowProjectSpecificVSE = true; // IsShowProjectSpecificVSE is show vse with mem cells on, not show - panel off

            UpdateViewFilters();
            Events.FireVisualsOpacityChangeRequest(WELLERO.Visuals.DisplayOnly.VisualRole.Room, 1);
        }

        public ICommand ViewProjectCommand
        {
            get
            {
                if (fViewProjectCommand == null)
                {
                    fViewProjectCommand = new RelayCommand(ViewProjectCommand_Executed);
                }
                return fViewProjectCommand;
            }
        }

        void ViewProjectCommand_Executed()
        {
            IsShowRooms = true;
            IsShowRFUnits = true;
            IsShowConnections = true;
            IsShowDisplays = true;
            IsShowShapes = false;
            IsShowDrivers = true;
            IsShowProjectSpecificVSE = true; // IsShowProjectSpecificVSE is show vse with mem cells on, not show - panel off

            UpdateViewFilters();

            Events.FireVisualsOpacityChangeRequest(WELLERO.Visuals.DisplayOnly.VisualRole.Room, 0.3);
        }

        public ICommand ViewUserCommand
        {
            get
            {
                if (fViewUserCommand == null)
                {
                    fViewUserCommand = new RelayCommand(ViewUserCommand_Executed);
                }
                return fViewUserCommand;
            }
        }

        void ViewUserCommand_Executed()
        {
            IsShowRooms = true;
            IsShowRFUnits = true;
            IsShowConnections = false;
            IsShowDisplays = true;
            IsShowShapes = true;
            IsShowDrivers = false;
            IsShowProjectSpecificVSE = false; // IsShowProjectSpecificVSE is show vse with mem cells on, not show - panel off

            UpdateViewFilters();

            Events.FireVisualsOpacityChangeRequest(WELLERO.Visuals.DisplayOnly.VisualRole.Room, 1);
        }

        public ICommand ViewRoomsToggleCommand
        {
            get
            {
                if (fViewRoomsToggleCommand == null)
                {
                    fViewRoomsToggleCommand = new RelayCommand(ViewRoomsToggleCommand_Executed);
                }
                return fViewRoomsToggleCommand;
            }
        }

        /// <summary>
        /// Each toggle flips one flag and then reapplies all filters, not only the changed one.
        /// </summary>
        void ViewRoomsToggleCommand_Executed()
        {
            IsShowRooms = !IsShowRooms;
            UpdateViewFilters();
        }

        public ICommand ViewRFUnitsToggleCommand
        {
            get
            {
                if (fViewRFUnitsToggleCommand == null)
                {
                    fViewRFUnitsToggleCommand = new RelayCommand(ViewRFUnitsToggleCommand_Executed);
                }
                return fViewRFUnitsToggleCommand;
            }
        }

        void ViewRFUnitsToggleCommand_Executed()
        {
            IsShowRFUnits = !IsShowRFUnits;
            UpdateViewFilters();
        }

        public ICommand ViewDriversToggleCommand
        {
            get
            {
                if (fViewDriversToggleCommand == null)
                {
                    fViewDriversToggleCommand = new RelayCommand(ViewDriversToggleCommand_Executed);
                }
                return fViewDriversToggleCommand;
            }
        }


        void ViewDriversToggleCommand_Executed()
        {
            IsShowDrivers = !IsShowDrivers;
            UpdateViewFilters();
        }

        public ICommand ViewConnectionsToggleCommand
        {
            get
            {
                if (fViewConnectionsToggleCommand == null)
                {
                    fViewConnectionsToggleCommand = new RelayCommand(ViewConnectionsToggleCommand_Executed);
                }
                return fViewConnectionsToggleCommand;
            }
        }


        void ViewConnectionsToggleCommand_Executed()
        {
            IsShowConnections = !IsShowConnections;
            UpdateViewFilters();
        }

        public ICommand ViewShapesToggleCommand
        {
            get
            {
                if (fViewShapesToggleCommand == null)
                {
                    fViewShapesToggleCommand = new RelayCommand(ViewShapesToggleCommand_Executed);
                }
                return fViewShapesToggleCommand;
            }
        }

        void ViewShapesToggleCommand_Executed()
        {
            IsShowShapes = !IsShowShapes;
            UpdateViewFilters();
        }

        public ICommand ViewDisplaysToggleCommand
        {
            get
            {
                if (fViewDisplaysToggleCommand == null)
                {
                    fViewDisplaysToggleCommand = new RelayCommand(ViewDisplaysToggleCommand_Executed);
                }
                return fViewDisplaysToggleCommand;
            }
        }

        void ViewDisplaysToggleCommand_Executed()
        {
            IsShowDisplays = !IsShowDisplays;
            UpdateViewFilters();
        }

        RelayCommand _viewUndoButtonClickedCommand;
        public ICommand ViewUndoButtonClickedCommand
        {
            get
            {
                if (_viewUndoButtonClickedCommand == null)
                {
                    _viewUndoButtonClickedCommand = new RelayCommand(ViewUndoButtonClickedCommand_Executed);
                }
                return _viewUndoButtonClickedCommand;
            }
        }

        /// <summary>
        /// Undo is RollbackCommand on the shared manager; redo, below, is ExecuteCommand.
        /// </summary>
        void ViewUndoButtonClickedCommand_Executed()
        {
            UndoRedoManager.Singleton.RollbackCommand();
        }

        RelayCommand _viewRedoButtonClickedCommand;
        public ICommand ViewRedoButtonClickedCommand
        {
            get
            {
                if (_viewRedoButtonClickedCommand == null)
                {
                    _viewRedoButtonClickedCommand = new RelayCommand(ViewRedoButtonClickedCommand_Executed);
                }
                return _viewRedoButtonClickedCommand;
            }
        }

        void ViewRedoButtonClickedCommand_Executed()
        {
            UndoRedoManager.Singleton.ExecuteCommand();
        }

        RelayCommand _RotateCounterclockwiseCommand;
        public ICommand RotateCounterclockwiseCommand
        {
            get
            {
                if (_RotateCounterclockwiseCommand == null)
                {
                    _RotateCounterclockwiseCommand = new RelayCommand(RotateCounterclockwiseCommand_Executed);
                }
                return _RotateCounterclockwiseCommand;
            }
        }

        RelayCommand _RotateClockwiseCommand;
        public ICommand RotateClockwiseCommand
        {
            get
            {
                if (_RotateClockwiseCommand == null)
                {
                    _RotateClockwiseCommand = new RelayCommand(RotateClockwiseCommand_Executed);
                }
                return _RotateClockwiseCommand;
            }
        }

        /// <summary>
        /// Turns the selected VE by 90 degrees, folding 360 back to 0; example: 270 + 90 gives 0.
        /// The rotation is applied first and only then registered as a RotateCommand, so undo
        /// reverses a change already made. The VE is refreshed, its bounds recomputed, its
        /// connections redrawn, and the selection view model refreshed.
        /// </summary>
        void RotateClockwiseCommand_Executed()
        {
            if (SelectedFloorViewModel.SelectedVe != null)
            {
                SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate += 90;
                if (SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate == 360)
                {
                    SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate = 0;
                }

                UndoRedoManager.Singleton.RegisterCommand(new RotateCommand(this, SelectedFloorViewModel.SelectedVe.SelectedVe, 90));
                Events.SuggestInvalidateForRefresh(SelectedFloorViewModel.SelectedVe.SelectedVe);
                SelectedFloorViewModel.SelectedVe.SelectedVe.FixBoundingRect(true);
                RedrawAllConnectionsFor(SelectedFloorViewModel.SelectedVe.SelectedVe);
                Events.SuggestInvalidateForRefresh(SelectedFloorViewModel.SelectedVe);
            }
        }

        /// <summary>
        /// Mirror image of the clockwise turn: subtracts 90 and folds -90 to 270; example: 0 - 90
        /// gives 270.
        /// </summary>
        void RotateCounterclockwiseCommand_Executed()
        {
            if (SelectedFloorViewModel.SelectedVe != null)
            {
                SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate -= 90;
                if (SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate == -90)
                {
                    SelectedFloorViewModel.SelectedVe.SelectedVe.Rotate = 270;
                }
                UndoRedoManager.Singleton.RegisterCommand(new RotateCommand(this, SelectedFloorViewModel.SelectedVe.SelectedVe, -90));
                Events.SuggestInvalidateForRefresh(SelectedFloorViewModel.SelectedVe.SelectedVe);
                SelectedFloorViewModel.SelectedVe.SelectedVe.FixBoundingRect(true);
                RedrawAllConnectionsFor(SelectedFloorViewModel.SelectedVe.SelectedVe);
                Events.SuggestInvalidateForRefresh(SelectedFloorViewModel.SelectedVe);
            }
        }

        RelayCommand _ChangeLanguageCommand;
        public ICommand ChangeLanguageCommand
        {
            get
            {
                if (_ChangeLanguageCommand == null)
                {
                    _ChangeLanguageCommand = new RelayCommand(ChangeLanguageCommand_Executed);
                }
                return _ChangeLanguageCommand;
            }
        }

        /// <summary>
        /// Applies the language stored in the application settings and restarts the application.
        /// </summary>
        void ChangeLanguageCommand_Executed()
        {
            SetCulture(VelviBex.Properties.Settings.Default.SelectedLanguage, true);
        }

        /// <summary>
        /// Does nothing for null, or when culture equals the IETF tag of the current UI culture. A
        /// non-empty tag sets both culture and UI culture of the calling thread; an unknown tag
        /// throws from the CultureInfo constructor. With closeAllWindowsReloadMain, an Exit handler
        /// starts the executable again and the application shuts down, so it is relaunched after
        /// shutdown.
        /// </summary>
        public static void SetCulture(string culture, bool closeAllWindowsReloadMain)
        {
            if (culture == null) return;
            bool cultureChanged = culture != Thread.CurrentThread.CurrentUICulture.IetfLanguageTag;
            if (!cultureChanged) return;

            if (!String.IsNullOrEmpty(culture))
            {
                CultureInfo cultureInfo = new CultureInfo(culture);
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }

            if (closeAllWindowsReloadMain)
            {
                Application.Current.Exit += (sender, e) =>
                {
                    Process.Start(Application.ResourceAssembly.Location);
                };
                Application.Current.Shutdown();
            }
        }
        #endregion

        #region View Filters Settings

        /// <summary>
        /// Property names used in change notifications, so the setters and any bindings share one
        /// spelling.
        /// </summary>
        public const string IsShowRoomsPropertyName = "IsShowRooms";
        public const string IsShowRFUnitsPropertyName = "IsShowRFUnits";
        public const string IsShowDriversPropertyName = "IsShowDrivers";
        public const string IsShowConnectionsPropertyName = "IsShowConnections";
        public const string IsShowShapesPropertyName = "IsShowShapes";
        public const string IsShowDisplaysPropertyName = "IsShowDisplays";
        bool fIsShowRooms;
        public bool IsShowRooms
        {
            get
            {
                return fIsShowRooms;
            }
            set
            {
                if (fIsShowRooms == value) return;
                fIsShowRooms = value;
                OnPropertyChanged(IsShowRoomsPropertyName);
            }
        }

        bool fIsShowRFUnits;
        public bool IsShowRFUnits
        {
            get
            {
                return fIsShowRFUnits;
            }
            set
            {
                if (fIsShowRFUnits == value) return;
                fIsShowRFUnits = value;
                OnPropertyChanged(IsShowRFUnitsPropertyName);

            }
        }

        bool fIsShowDrivers; // electric strike and in the future more
        public bool IsShowDrivers
        {
            get
            {
                return fIsShowDrivers;
            }
            set
            {
                if (fIsShowDrivers == value) return;
                fIsShowDrivers = value;
                OnPropertyChanged(IsShowDriversPropertyName);

            }
        }

        bool fIsShowConnections;
        public bool IsShowConnections
        {
            get
            {
                return fIsShowConnections;
            }
            set
            {
                if (fIsShowConnections == value) return;
                fIsShowConnections = value;
                OnPropertyChanged(IsShowConnectionsPropertyName);
            }
        }

        bool fIsShowShapes;
        public bool IsShowShapes
        {
            get
            {
                return fIsShowShapes;
            }
            set
            {
                if (fIsShowShapes == value) return;
                fIsShowShapes = value;
                OnPropertyChanged(IsShowShapesPropertyName);
            }
        }

        bool fIsShowDisplays;
        public bool IsShowDisplays
        {
            get
            {
                return fIsShowDisplays;
            }
            set
            {
                if (fIsShowDisplays == value) return;
                fIsShowDisplays = value;
                OnPropertyChanged(IsShowDisplaysPropertyName);
            }
        }

        bool fIsShowProjectSpecificVSE;
        public bool IsShowProjectSpecificVSE
        {
            get
            {
                return fIsShowProjectSpecificVSE;
            }
            set
            {
                if (fIsShowProjectSpecificVSE == value) return;
                fIsShowProjectSpecificVSE = value;
                OnPropertyChanged("IsShowProjectSpecificVSE");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Copied into each VE's properties as it is loaded.
        /// </summary>
        public Boolean CompatMode { get; set; }
        public Version Version { get; set; }
        

        private Security security;
        internal Security Security
        {
            get
            {
                return security;
            }
            set
            {
                security = value;
            }
        }

        private Cloud cloud;
        internal Cloud Cloud
        {
            get
            {
                return cloud;
            }
            set
            {
                cloud = value;
            }
        }

        public Version LibraryVersion { get; internal set; }

        /// <summary>
        /// True when any registered object's protocol string equals VEProtocol.Modbus; computed on
        /// every read.
        /// </summary>
        public Boolean ModbusOnSchema { get { return Correlations.IdsToReferences.Any(p => p.Value.StandardROMObjectProperties.Protocol == VEProtocol.Modbus.ToString()); } }

        #endregion

        #region Private Functions

        /// <summary>
        /// Applies all filter flags at once. Selection is cleared first; then each flag shows or
        /// hides its category in the model and, when off, adds its role to a mask that always
        /// contains VectorElement, and the mask is sent to the view. Example: rooms and shapes off
        /// gives VectorElement, Room and Shape combined; connections off adds ElectricStrike,
        /// Stereo and Connection together.
        /// </summary>
        private void UpdateViewFilters()
        {
            UnselectAllObjects();
            if (SelectedFloorViewModel != null)
            {
                SelectedFloorViewModel.UnselectAllVe();
                SelectedFloorViewModel.ClearSelectedVe();
            }

            var visRole = WELLERO.Visuals.DisplayOnly.VisualRole.VectorElement;

            if (IsShowRooms == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.Room;
                HideRooms();
            }
            else
                ShowRooms();

            if (IsShowShapes == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.Shape;
                HideShapes();
            }
            else
                ShowShapes();

            if (IsShowDisplays == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.Display;
                HideDisplays();
            }
            else
                ShowDisplays();

            if (IsShowDrivers == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.Driver;
                HideDrivers();
            }
            else
                ShowDrivers();

            if (IsShowRFUnits == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.RFUnit;
                HideRFUnits();
            }
            else
                ShowRFUnits();

            if (IsShowConnections == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.ElectricStrike | WELLERO.Visuals.DisplayOnly.VisualRole.Stereo | WELLERO.Visuals.DisplayOnly.VisualRole.Connection;
                HideInputAndOutputVSEs();
                HideConnections();
            }
            else
            {
                ShowInputAndOutputVSEs();
                ShowConnections();
            }

            if (IsShowProjectSpecificVSE == false)
            {
                visRole |= WELLERO.Visuals.DisplayOnly.VisualRole.ProjectSpecific;
                HideProjectSpecificVSEs();
            }
            else
                ShowProjectSpecificVSEs();

            Events.FireVisualsFilterChanged(visRole);
        }

        /// <summary>
        /// Rooms on every floor change visibility, not only those on the selected floor; ShowRooms
        /// below does the same.
        /// </summary>
        private void HideRooms()
        {
            foreach (var fvm in Floors)
            {
                foreach (var room in fvm.FloorModel.Rooms)
                {
                    room.Visible = false;
                }
            }
        }

        private void ShowRooms()
        {
            foreach (var fvm in Floors)
            {
                foreach (var room in fvm.FloorModel.Rooms)
                {
                    room.Visible = true;
                }
            }
        }

        /// <summary>
        /// Sets Visible on every connection of every VE through AllConnections of each descriptor.
        /// </summary>
        private void HideConnections()
        {
            foreach (KeyValuePair<int, ConnectionDescriptor> item in Correlations.Connections)
            {
                foreach (var conItem in item.Value.AllConnections)
                {
                    conItem.Visible = false;
                }
            }
        }

        private void ShowConnections()
        {
            foreach (KeyValuePair<int, ConnectionDescriptor> item in Correlations.Connections)
            {
                foreach (var conItem in item.Value.AllConnections)
                {
                    conItem.Visible = true;
                }
            }
        }

        private void HideRFUnits()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.RFUnit, false);
        }

        private void HideShapes()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Shape, false);
        }

        private void HideDisplays()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Display, false);
        }

        private void HideDrivers()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Driver, false);
        }

        private void ShowRFUnits()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.RFUnit, true);
        }

        private void ShowShapes()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Shape, true);
        }

        private void ShowDisplays()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Display, true);
        }

        private void ShowDrivers()
        {
            this.ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory.Driver, true);
        }

        /// <summary>
        /// Sets Visible on each floor VE of the category and on the GetTarget() end of each of its
        /// connections.
        /// </summary>
        private void ShowHideByFilterCategory(WELLERO.Model.VEFilterCategory filterCategory, bool show)
        {
            foreach (var ve in this.AllVectorElements)
            {
                if (ve.VE.FilterCategory == filterCategory)
                {
                    ve.Visible = show;
                    Int32 veIdJid = ve.StandardROMObjectProperties.ObjectId;
                    if (Correlations.Connections.ContainsKey(veIdJid))
                    {
                        foreach (var con in Correlations.Connections[veIdJid].AllConnections)
                        {
                            con.GetTarget().Visible = show;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the input and output VSEs of every VE and stores its current translation in
        /// LastPosition, which ShowInputAndOutputVSEs compares against.
        /// </summary>
        private void HideInputAndOutputVSEs()
        {
            foreach (var ve in this.AllVectorElements)
            {
                ve.VE.AreInputVSEsVisible = false;
                ve.VE.AreOutputVSEsVisible = false;
                ve.LastPosition = new Point(ve.TranslateX, ve.TranslateY);
            }
        }

        /// <summary>
        /// Shows them again and refreshes VEs on the selected floor that moved by more than 0.1 on
        /// both axes since they were hidden. Example: LastPosition (100, 200) and translation (150,
        /// 260) trigger a refresh; (100, 260) does not, since X did not change.
        /// </summary>
        private void ShowInputAndOutputVSEs()
        {
            foreach (var ve in this.AllVectorElements)
            {
                ve.VE.AreInputVSEsVisible = true;
                ve.VE.AreOutputVSEsVisible = true;

                if (SelectedFloorViewModel.FloorModel.VectorDrawing.VectorElements.Contains(ve) &&
                        Math.Abs(ve.LastPosition.X - ve.TranslateX) > 0.1 && Math.Abs(ve.LastPosition.Y - ve.TranslateY) > 0.1)
                {
                    Events.SuggestInvalidateForRefresh(ve);
                }
            }
        }

        /// <summary>
        /// Note the inversion: hiding project-specific VSEs sets AreVSEsOnUserView to true, and
        /// showing them sets it to false.
        /// </summary>
        private void HideProjectSpecificVSEs()
        {
            foreach (var ve in this.AllVectorElements)
            {
                ve.VE.AreVSEsOnUserView = true;
            }
        }

        private void ShowProjectSpecificVSEs()
        {
            foreach (var ve in this.AllVectorElements)
            {
                ve.VE.AreVSEsOnUserView = false;
            }
        }

        #endregion

        /// <summary>
        /// Builds the RAM cell list for the editor through EditToolVEMover.UpdateCells, one call
        /// per RAM cell, and asks the view to open the editor with
        /// MemCellsEditorAcceptCommandExecuted as the accept command.
        /// </summary>
        public void ShowUserSettingsDialog(WELLERO.Model.VEInVDProperties ve)
        {
            var events = new HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs();

            List<MEMCellData> memCellDatasAll = new List<MEMCellData>();
            events.CellType = MemCellType.Ram;
            foreach (MEMCellData ramMemCell in ve.VE.RAMCells)
            {
                EditToolVEMover.UpdateCells(ramMemCell, ve, memCellDatasAll, MemCellType.Ram);
            }

            events.MemCells = new ReadOnlyCollection<MEMCellData>(memCellDatasAll);

            RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs> cmd = new RelayCommand<HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs>(MemCellsEditorAcceptCommandExecuted);
            events.AcceptCommand = cmd;

            events.VE = ve;

            Events.SuggestMemCellsEditorWindow(events);
        }

        /// <summary>
        /// Writes the edited checkbox states back into the cell bytes and sends the cells to the
        /// device. For Custom and Any_Modbus editors the checkbox drives bit 7 of the first value
        /// byte; Any_Modbus cells also carry a second cell whose value becomes 1 or 0 from its own
        /// checkbox, and that cell is sent too. Only RAM cells are sent. Nothing happens when the
        /// args report errors.
        /// </summary>
        private void MemCellsEditorAcceptCommandExecuted(HomeDrawingViewModel.EventBroker.SuggestedMemCellsEditorWindowEventArgs param)
        {
            if (param.HasErrors) return;

            List<MEMCellData> memCellDatasAll = new List<MEMCellData>();
            foreach (MEMCellData memCell in param.MemCells)
            {
                if (memCell.MemCellValueEditor == MemCellValueEditorTypes.Custom)
                {
                    if (memCell.CheckboxState)
                    {
                        // Example: first byte 0x05 with the box checked becomes 0x85; 0x85 with
                        // the box unchecked becomes 0x05.
                        memCell.Value[0] |= 0x80;
                    }
                    else
                    {
                        memCell.Value[0] &= 0x7F;
                    }
                }

                if (memCell.MemCellValueEditor == MemCellValueEditorTypes.Any_Modbus)
                {
                    if (memCell.CheckboxState)
                    {
                        memCell.Value[0] |= 0x80;
                    }
                    else
                    {
                        memCell.Value[0] &= 0x7F;
                    }

                    // Any_Modbus cells are expected to be DoubleMEMCellData; the as cast gives
                    // null otherwise, and the next line then throws.
                    var memCell2 = memCell as DoubleMEMCellData;
                    memCell2.SecondMemCellData.Value = memCell2.SecondMemCellData.CheckboxState ? new byte[1] { 1 } : new byte[1] { 0 };
                    memCellDatasAll.Add(memCell2.SecondMemCellData); // add this cell

                }

                if (memCell.MemCellValueEditor == MemCellValueEditorTypes.Any_Modbus)
                {
                    memCell.Value[0] &= memCell.CheckboxState ? (Byte)0xFF : (Byte)0x7F;
                    var memCell2 = memCell as DoubleMEMCellData;
                    memCellDatasAll.Add(memCell2.SecondMemCellData); // add this cell
                }

            }
            // The edited cells follow the added second cells in the list that is sent below.
            memCellDatasAll.AddRange(param.MemCells);
            ReadOnlyCollection<MEMCellData> memCells = new ReadOnlyCollection<MEMCellData>(memCellDatasAll);
            switch (param.CellType)
            {
                case MemCellType.Ram:
                    ManuallyUpdateRamCells(memCellDatasAll, Correlations, param.VE);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes a VE's cells to the device inside the scope returned by
        /// ProtectAgainstConcurrentRamUpdate, which is disposed at the end of the using block.
        /// Order: build the RAM index table, copy the cell values into the VE, build and serialize
        /// write blocks, wait one second, send the write, update the locally held RAM image, then
        /// ask the device to save its RAM backup. The one-second wait blocks the calling thread.
        /// </summary>
        private void ManuallyUpdateRamCells(IEnumerable<MEMCellData> cells, VelviBex.Model.CorrelationsManager correlations, WELLERO.Model.VEInVDProperties ve)
        {
            using (ConToPcb.Singleton.RamQuery.ProtectAgainstConcurrentRamUpdate("HomeDrawingViewModel.ManuallyUpdateRamCells"))
            {
                int[] ramIndexTable = correlations.GenerateRAMIndexTable();
                RamOperationsHelper.UpdateVERamCellValues(cells, ve);
                RamWriteBlockData[] ramWriteBlocks = RamOperationsHelper.CreateRamWriteBlocksForVE(cells, ve, correlations, ramIndexTable);
                byte[] byteArray = RamOperationsHelper.RamWriteBlocksToRamWriteBytes(ramWriteBlocks);
                System.Threading.Thread.Sleep(1000);
                VelviBex.Model.ConToPcb.Singleton.SendWriteRamMultiAddress(byteArray);
                RamOperationsHelper.UpdateCurrentlyHoldRamVectorWithVECells(ve, correlations, ramIndexTable, ConToPcb.Singleton.RamQuery);
                ConToPcb.Singleton.SendSaveRAMbackup(new CommandHandler());
            }
        }

        /// <summary>
        /// After a preset change, moves connections off VSEs the preset hides onto another visible
        /// VSE of the same kind: input-to-output entries onto an InputReceiver, output-to-input
        /// entries onto an OutputDriver. A candidate must be visible and have either no mem cell or
        /// the connection's cell, and both ends are renamed. There is no break, so when several
        /// candidates fit, the last one in VectorSubElements wins.
        /// </summary>
        public void UpdateConnectionsForTheSameCellVSEs(WELLERO.Model.VEInVDProperties veinvd)
        {
            Int32 parentJid = veinvd.StandardROMObjectProperties.ObjectId;
            if (!Correlations.Connections.ContainsKey(parentJid))
                return;

            var preset = veinvd.VE.GetCurrentPreset();
            ConnectionDescriptor con = Correlations.Connections[parentJid];
            foreach (var connectionWithVE in con.InputToOutputConnections)
            {
                if (preset.GetChangeFor(connectionWithVE.SourceVSEName).IsVisible)
                {
                    continue;
                }

                foreach (var vse in veinvd.VE.VectorSubElements)
                {
                    if (vse.Type != WELLERO.VectorSubElements.VectorSubElementType.InputReceiver) continue;

                    if (vse.Name == connectionWithVE.SourceVSEName)
                        continue;

                    if (!preset.GetChangeFor(vse.Name).IsVisible)
                        continue;

                    // Example: a connection on hidden receiver A bound to cell 4 moves to a
                    // visible receiver bound to cell 4 or to none, but not to one bound to cell 5.
                    if (vse.MemCellId != null && vse.MemCellId != connectionWithVE.SourceMemCellId)
                        continue;

                    connectionWithVE.SourceVSEName = vse.Name;
                    connectionWithVE.GetTarget().TargetVSEName = vse.Name;

                }
            }

            foreach (var connectionWithVE in con.OutputToInputConnections)
            {
                if (preset.GetChangeFor(connectionWithVE.SourceVSEName).IsVisible)
                {
                    continue;
                }

                foreach (var vse in veinvd.VE.VectorSubElements)
                {
                    if (vse.Type != WELLERO.VectorSubElements.VectorSubElementType.OutputDriver) continue;

                    if (vse.Name == connectionWithVE.SourceVSEName)
                        continue;

                    if (!preset.GetChangeFor(vse.Name).IsVisible)
                        continue;

                    if (vse.MemCellId != null && vse.MemCellId != connectionWithVE.SourceMemCellId)
                        continue;

                    connectionWithVE.SourceVSEName = vse.Name;
                    connectionWithVE.GetTarget().TargetVSEName = vse.Name;
                }
            }
        }

        /// <summary>
        /// Finds the first display on the selected floor containing point and the index of the cell
        /// rectangle that contains it. Returns true whenever a display is hit, even if no cell is,
        /// in which case cellId stays -1; returns false with null and -1 when no display is hit.
        /// </summary>
        public bool SelectMobileDisplayUnderPoint(Point point, out WELLERO.Model.MobileDisplayProperties mobileDisplay, out int cellId)
        {
            cellId = -1;
            mobileDisplay = null;
            var mobileDisplayPropertiesOnFloor = GetAllMobileDisplayPropertiesOnCurrentFloor();
            foreach (var mobile in mobileDisplayPropertiesOnFloor)
            {
                if (mobile.BoundingRect.Contains(point))
                {
                    mobileDisplay = mobile;

                    var cellRects = mobile.CellRectangles;
                    for (int r = 0; r < cellRects.Count; r++)
                    {
                        var iRect = cellRects[r];
                        if (iRect.Contains(point))
                        {
                            cellId = r;
                            return true;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the menu only when InitializeCommands reports something to offer at that point.
        /// </summary>
        public void DoContextMenu(Point point)
        {
            if(ContextMenuViewModel.InitializeCommands(point)) Events.SuggestContextMenu();
        }

        /// <summary>
        /// An empty command map shows nothing.
        /// </summary>
        public void DoContextMenu(IDictionary<ContextMenuCommandType, IList<ViewModelBase>> commands)
        {
            if(commands.Count>0)
            {
                ContextMenuViewModel.Initialize(commands);
                Events.SuggestContextMenu();
            }
        }

        public IContextMenuViewModel ContextMenuViewModel { get; private set; }


        /// <summary>
        /// Converted like other pointer input; the selected tool decides what a double click does.
        /// </summary>
        public void Doubleclick(PointerButtonsEnum pb, Point point)
        {
            point = DTP.TransformByRealInversedScale(point);
            SelectedEditTool.DoubleClick(this, pb, point);
        }


        /// <summary>
        /// Table from Guid to object id. Loading adds one Guid per registered object, and
        /// RotateCommand adds one when it finds none for its VE; undo and redo resolve the VE
        /// through this table and IdsToReferences each time.
        /// </summary>
        public Dictionary<Guid, Int32> Objects;

        /// <summary>
        /// Undo-redo entry for a 90-degree rotation, given as +90 or -90. It keeps a Guid rather
        /// than relying on the VE reference: the constructor reuses the first Guid mapped to the
        /// VE's ID, or adds a new one.
        /// </summary>
        private class RotateCommand : IOperationCommand
        {
            int rotation;
            private WELLERO.Model.VEInVDProperties ve;
            private HomeDrawingViewModel vm;
            private Guid _guid;

            public RotateCommand(HomeDrawingViewModel homeDrawingViewModel, WELLERO.Model.VEInVDProperties selectedVeSelectedVe, int rotation)
            {
                this.ve = selectedVeSelectedVe;
                this.rotation = rotation;
                this.vm = homeDrawingViewModel;
                // jak do tej pory nie ma Guid'a (ret == Guid.Empty), to go dodajemy do tablicy
                _guid = Guid.Empty;
                foreach (var key in vm.Objects.Keys)
                {
                    if (vm.Objects[key] == this.ve.ID)
                    {
                        _guid = key;
                        break;
                    }
                }

                if (_guid == Guid.Empty)
                {
                    _guid = Guid.NewGuid();
                    vm.Objects[_guid] = this.ve.ID;
                }
            }

            /// <summary>
            /// Reapplies the rotation to the VE currently registered under the stored id and folds
            /// the angle: 270 + 90 gives 360, set to 0; 0 - 90 gives -90, set to 270. Then the VE
            /// and every selected VE view model are refreshed, and its connections redrawn.
            /// </summary>
            public bool Execute()
            {
                ve = (WELLERO.Model.VEInVDProperties)this.vm.Correlations.IdsToReferences[vm.Objects[_guid]];
                ve.Rotate += this.rotation;
                if (ve.Rotate == 360)
                {
                    ve.Rotate = 0;
                }

                if (ve.Rotate == -90)
                {
                    ve.Rotate = 270;
                }

                this.vm.Events.SuggestInvalidateForRefresh(ve);
                ve.FixBoundingRect(true);
                this.vm.RedrawAllConnectionsFor(ve);
                this.vm.Events.SuggestInvalidateForRefresh(ve);

                foreach (SelectedVeViewModel sve in this.vm.SelectedFloorViewModel.AllSelectedVEs)
                {
                    this.vm.Events.SuggestInvalidateForRefresh(sve);
                }
                    

                return true;
            }

            /// <summary>
            /// Subtracts the rotation with the same folding. Example: undoing a clockwise turn that
            /// left 0 gives -90, folded to 270; undoing a counterclockwise turn that left 270 gives
            /// 360, folded to 0.
            /// </summary>
            public bool Rollback()
            {
                //wykonujemy funkcje w przeciwna strone

                ve = (WELLERO.Model.VEInVDProperties)this.vm.Correlations.IdsToReferences[vm.Objects[_guid]];
                ve.Rotate -= this.rotation;
                if (ve.Rotate == 360)
                {
                    ve.Rotate = 0;
                }

                if (ve.Rotate == -90)
                {
                    ve.Rotate = 270;
                }

                this.vm.Events.SuggestInvalidateForRefresh(ve);
                ve.FixBoundingRect(true);
                this.vm.RedrawAllConnectionsFor(ve);
                this.vm.Events.SuggestInvalidateForRefresh(ve);

                foreach (SelectedVeViewModel sve in this.vm.SelectedFloorViewModel.AllSelectedVEs)
                {
                    this.vm.Events.SuggestInvalidateForRefresh(sve);
                }

                return true;
            }
        }
    }
}
