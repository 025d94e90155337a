using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VelviBex.IL;
using VelviBex.Model.ObjectIdGenerators;
using VelviBex.Utils;
using VelviBex.ViewModel;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Helpers;
using WELLERO.Model;
using WELLERO.VectorSubElements;

namespace VelviBex.Model
{
    /// <summary>
    /// Registry of the ROM objects of one drawing: objects by id, the parent to children tree,
    /// the memory cell connections of each vector element and the object id generators. It also
    /// builds the RAM image, its index table and the ROM image sent to the controller.
    /// </summary>
    public class CorrelationsManager
    {
        #region Line defaults
        public static Color LineDefaultColor
        {
            get { return Colors.Black; }
        }

        public const string LineDefaultLineDesciption = "";
        public const double LineDefaultLineThickness = 10d;
        public const bool AnchorLineDefaultLineDesciption = false;
        #endregion

        private readonly HomeDrawing iHomeDrawing;
        private readonly RFObjectIdGenerator iRFGenerator = new RFObjectIdGenerator();
        private readonly StandardObjectIdGenerator iStandardGenerator = new StandardObjectIdGenerator();
        private readonly NoRomObjectIdGenerator iNoRomGenerator = new NoRomObjectIdGenerator();
        private readonly MemCellsConnectionObjectIdGenerator iConnectionGenerator = new MemCellsConnectionObjectIdGenerator();

        public CorrelationsManager(HomeDrawing homeDrawing)
        {
            iHomeDrawing = homeDrawing;
            IdsToReferences = new Dictionary<int, IRomObject>();
            Correlations = new Dictionary<int, List<int>>();
            Connections = new Dictionary<int, ConnectionDescriptor>();
        }

        #region Properties
        /// <summary>
        /// Every registered object by its object id.
        /// </summary>
        public Dictionary<int, IRomObject> IdsToReferences { get; private set; }

        /// <summary>
        /// Child object ids by parent object id.
        /// </summary>
        public Dictionary<int, List<int>> Correlations { get; private set; }

        /// <summary>
        /// Connections by vector element object id.
        /// </summary>
        public Dictionary<int, ConnectionDescriptor> Connections { get; private set; }

        /// <summary>
        /// True when the drawing is shown in the remote control view.
        /// </summary>
        public bool IsOnRemote
        {
            get { return iHomeDrawing.HomeDrawingViewModel != null && iHomeDrawing.HomeDrawingViewModel.IsOnRemoteControl; }
        }
        #endregion

        #region Objects
        /// <summary>
        /// Drops every object, relationship and connection and frees all ids.
        /// </summary>
        public void Clear()
        {
            IdsToReferences.Clear();
            Correlations.Clear();
            Connections.Clear();
            foreach (var generator in Generators)
                generator.Reset();
        }

        /// <summary>
        /// Registers an object under the id it already has; the generators learn of it through
        /// ReinitializeGenerators.
        /// </summary>
        public void RegisterObject(IRomObject romObject)
        {
            IdsToReferences.Add(romObject.StandardROMObjectProperties.ObjectId, romObject);
        }

        /// <summary>
        /// Gives the object a new id from its generator and registers it; an id its generator gave
        /// out for this object beforehand (as a module registered on the board holds) is kept.
        /// Throws NoFreeIdException when the generator is exhausted.
        /// </summary>
        public void RegisterAndAssignObjectId(IRomObject romObject)
        {
            IObjectIdGenerator generator = GeneratorFor(romObject);
            int id = romObject.StandardROMObjectProperties.ObjectId;
            if (IdsToReferences.ContainsKey(id) || !generator.IdsInUsePool.Contains(id))
                id = generator.GiveNextAvailableId();
            romObject.StandardROMObjectProperties.ObjectId = id;
            IdsToReferences.Add(id, romObject);
        }

        /// <summary>
        /// Gives the object, before it is placed, a new id from its generator; placing keeps it.
        /// </summary>
        public int ReserveObjectId(IRomObject romObject)
        {
            return romObject.StandardROMObjectProperties.ObjectId = GeneratorFor(romObject).GiveNextAvailableId();
        }

        /// <summary>
        /// Unregisters the object: its connections (both copies) go, it leaves its parent's child
        /// list and its id returns to its generator.
        /// </summary>
        public void RemoveObjectById(int id)
        {
            if (Connections.ContainsKey(id))
            {
                foreach (var connection in Connections[id].AllConnections)
                    RemoveConnection(connection);
                Connections.Remove(id);
            }
            foreach (var children in Correlations.Values)
                children.Remove(id);
            Correlations.Remove(id);
            IdsToReferences.Remove(id);
            ReturnId(id);
        }

        /// <summary>
        /// Gives the id back to whichever generator holds it as used.
        /// </summary>
        private void ReturnId(int id)
        {
            var generator = Generators.FirstOrDefault(g => g.IdsInUsePool.Contains(id));
            if (generator != null)
                generator.RequestReturnIdToAvailablePool(id);
        }

        public IRomObject TryToGetObjectWithId(int id)
        {
            IRomObject romObject;
            return IdsToReferences.TryGetValue(id, out romObject) ? romObject : null;
        }

        /// <summary>
        /// Re-keys objects whose object id changed since they were registered, together with
        /// their children lists, parent entries and connections; the old id is freed.
        /// </summary>
        public void RefreshObjectSearch()
        {
            foreach (var pair in IdsToReferences.Where(p => p.Key != p.Value.StandardROMObjectProperties.ObjectId).ToList())
            {
                int oldId = pair.Key;
                int newId = pair.Value.StandardROMObjectProperties.ObjectId;
                IdsToReferences.Remove(oldId);
                IdsToReferences[newId] = pair.Value;
                ReturnId(oldId);
                MoveKey(Correlations, oldId, newId);
                foreach (var children in Correlations.Values)
                    ReplaceId(children, oldId, newId);
                MoveKey(Connections, oldId, newId);
                foreach (var connection in Connections.Values.SelectMany(c => c.AllConnections))
                {
                    if (connection.SourceId == oldId) connection.SourceId = newId;
                    if (connection.TargetId == oldId) connection.TargetId = newId;
                }
            }
        }
        #endregion

        #region Parent-child relationships
        /// <summary>
        /// Makes child a child of parent and points the child's ParentId at it.
        /// </summary>
        public void CreateParentChildRelationship(IRomObject parent, IRomObject child)
        {
            int parentId = parent.StandardROMObjectProperties.ObjectId;
            int childId = child.StandardROMObjectProperties.ObjectId;
            child.StandardROMObjectProperties.ParentId = parentId;
            if (!Correlations.ContainsKey(parentId))
                Correlations.Add(parentId, new List<int>());
            if (!Correlations[parentId].Contains(childId))
                Correlations[parentId].Add(childId);
        }

        /// <summary>
        /// Moves child from its current parent to the object with newParentId.
        /// </summary>
        public void ChangeParentChildRelationShip(IRomObject child, int newParentId)
        {
            List<int> children;
            if (Correlations.TryGetValue(child.StandardROMObjectProperties.ParentId, out children))
                children.Remove(child.StandardROMObjectProperties.ObjectId);
            CreateParentChildRelationship(IdsToReferences[newParentId], child);
        }

        /// <summary>
        /// Replaces a renumbered child's old id by its new one in the parent's list.
        /// </summary>
        public void UpdateParentChildRelationShip(int parentId, int oldId, int newId)
        {
            List<int> children;
            if (Correlations.TryGetValue(parentId, out children))
                ReplaceId(children, oldId, newId);
            MoveKey(Correlations, oldId, newId);
        }

        /// <summary>
        /// The registered children of the object; empty when it has none.
        /// </summary>
        public IEnumerable<IRomObject> GetChildren(int parentId)
        {
            List<int> children;
            if (!Correlations.TryGetValue(parentId, out children))
                return Enumerable.Empty<IRomObject>();
            return children.Where(IdsToReferences.ContainsKey).Select(id => IdsToReferences[id]).ToList();
        }
        #endregion

        #region Id generators
        private IEnumerable<IObjectIdGenerator> Generators
        {
            get { return new IObjectIdGenerator[] { iRFGenerator, iStandardGenerator, iNoRomGenerator, iConnectionGenerator }; }
        }

        /// <summary>
        /// RF modules with the RF protocol take RF ids, objects that are not written to ROM take
        /// no-ROM ids, all others standard ids.
        /// </summary>
        private IObjectIdGenerator GeneratorFor(IRomObject romObject)
        {
            if (romObject is VEInVDProperties && RomHelper.VEIsRFM(romObject) &&
                romObject.StandardROMObjectProperties.Protocol == VEProtocol.RF.ToString())
                return iRFGenerator;
            return IsWritableToRomObject(romObject) ? (IObjectIdGenerator)iStandardGenerator : iNoRomGenerator;
        }

        /// <summary>
        /// Marks the ids of a loaded project, and those of the connections already made, as used.
        /// </summary>
        public void ReinitializeGenerators(IEnumerable<int> rfuObjectIds, IEnumerable<int> standardObjectIds, IEnumerable<int> noRomObjectIds)
        {
            iRFGenerator.Reset(rfuObjectIds);
            iStandardGenerator.Reset(standardObjectIds);
            iNoRomGenerator.Reset(noRomObjectIds);
            iConnectionGenerator.Reset(Connections.Values.SelectMany(c => c.InputToOutputConnections).Select(c => c.VisualRepresentationId));
        }

        public IObjectIdGenerator GetRFMObjectIdGenerator()
        {
            return iRFGenerator;
        }
        #endregion

        #region Connections
        /// <summary>
        /// Connects an input memory cell to an output memory cell. Either end may be given first:
        /// the input end becomes the source. Returns the copy that starts at the end given first,
        /// or null when the input is already connected.
        /// The connection is rich when the caller allows it and the input's ROM cell is an
        /// in/out cell.
        /// </summary>
        public MemCellsConnection EstablishConnection(int sourceId, int targetId, VectorSubElementType sourceType, VectorSubElementType targetType,
            int sourceMemCellId, int targetMemCellId, string sourceVSEName, string targetVSEName, List<Point> linePoints, bool shapeChanged,
            Color lineColor, double brushSize, string lineDescription, bool descriptionAlwaysVisible, bool isRichConnection)
        {
            bool fromOutput = sourceType == VectorSubElementType.Output || sourceType == VectorSubElementType.MeteoOutputPoint;
            if (fromOutput)
            {
                Swap(ref sourceId, ref targetId);
                Swap(ref sourceMemCellId, ref targetMemCellId);
                Swap(ref sourceVSEName, ref targetVSEName);
            }
            if (GetInputMemCellsConnectionFor(sourceId, sourceVSEName) != null)
                return null;

            var inputVe = (VEInVDProperties)IdsToReferences[sourceId];
            bool rich = isRichConnection && MemCellHelper.IsMemCellRichInputSerializable(inputVe.VE.GetROMCell(sourceMemCellId).CellSize);
            bool seeded = shapeChanged && linePoints != null && linePoints.Count > 0;
            int id = iConnectionGenerator.GiveNextAvailableId();
            try
            {
                var input = new MemCellsConnection(id, this, sourceId, targetId, sourceMemCellId, targetMemCellId, sourceVSEName, targetVSEName,
                    lineColor, brushSize, lineDescription, descriptionAlwaysVisible, linePoints, seeded, rich);
                var output = new MemCellsConnection(id, this, targetId, sourceId, targetMemCellId, sourceMemCellId, targetVSEName, sourceVSEName,
                    lineColor, brushSize, lineDescription, descriptionAlwaysVisible, linePoints, seeded, rich);
                DescriptorFor(sourceId).InputToOutputConnections.Add(input);
                DescriptorFor(targetId).OutputToInputConnections.Add(output);
                return fromOutput ? output : input;
            }
            catch
            {
                iConnectionGenerator.RequestReturnIdToAvailablePool(id);
                throw;
            }
        }

        /// <summary>
        /// Connections held on the inputs of the element, or null when it has none recorded.
        /// </summary>
        public List<MemCellsConnection> GetInputConnectionsFor(int veId)
        {
            return Connections.ContainsKey(veId) ? Connections[veId].InputToOutputConnections.ToList() : null;
        }

        /// <summary>
        /// The connection on the named input of the element, or null.
        /// </summary>
        public MemCellsConnection GetInputMemCellsConnectionFor(int veId, string vseName)
        {
            if (!Connections.ContainsKey(veId)) return null;
            return Connections[veId].InputToOutputConnections.FirstOrDefault(c => c.SourceVSEName == vseName);
        }

        /// <summary>
        /// Connections held on the outputs of the element, or null when it has none recorded.
        /// </summary>
        public List<MemCellsConnection> GetOutputConnectionsFor(int veId)
        {
            return Connections.ContainsKey(veId) ? Connections[veId].OutputToInputConnections.ToList() : null;
        }

        /// <summary>
        /// Connections leaving the named output of the element, or null when it has none recorded.
        /// </summary>
        public List<MemCellsConnection> GetOutputConnectionsFor(int veId, string vseName)
        {
            return GetOutputConnectionsFor(veId)?.Where(c => c.SourceVSEName == vseName).ToList();
        }

        /// <summary>
        /// Removes the connection on the named input. With undoredo the removal is put on the undo
        /// stack of the view model.
        /// </summary>
        public void RemoveInputConnection(int veId, string vseName, HomeDrawingViewModel homeDrawingViewModel, bool undoredo)
        {
            var connection = GetInputMemCellsConnectionFor(veId, vseName);
            if (connection == null) return;
            RemoveConnection(connection);
            if (undoredo)
                UndoRedoManager.Singleton.RegisterCommand(new ConnectionDeleteCommand(connection, homeDrawingViewModel, veId, vseName,
                    GuidOf(homeDrawingViewModel, connection.SourceId), GuidOf(homeDrawingViewModel, connection.TargetId),
                    VectorSubElementType.In, VectorSubElementType.Out));
        }

        /// <summary>
        /// Removes every connection leaving the named output.
        /// </summary>
        public void RemoveOutputConnections(int veId, string vseName)
        {
            foreach (var connection in GetOutputConnectionsFor(veId, vseName) ?? new List<MemCellsConnection>())
                RemoveConnection(connection);
        }

        /// <summary>
        /// Removes both copies of a connection and frees its id.
        /// </summary>
        private void RemoveConnection(MemCellsConnection connection)
        {
            int id = connection.VisualRepresentationId;
            foreach (int veId in new[] { connection.SourceId, connection.TargetId })
            {
                if (!Connections.ContainsKey(veId)) continue;
                Connections[veId].InputToOutputConnections.RemoveAll(c => c.VisualRepresentationId == id);
                Connections[veId].OutputToInputConnections.RemoveAll(c => c.VisualRepresentationId == id);
            }
            ReturnId(id);
        }

        private ConnectionDescriptor DescriptorFor(int veId)
        {
            if (!Connections.ContainsKey(veId))
                Connections.Add(veId, new ConnectionDescriptor());
            return Connections[veId];
        }

        /// <summary>
        /// The Guid under which the view model knows the object id; a new one is added if none.
        /// </summary>
        private static Guid GuidOf(HomeDrawingViewModel homeDrawingViewModel, int objectId)
        {
            foreach (var pair in homeDrawingViewModel.Objects)
                if (pair.Value == objectId) return pair.Key;
            var guid = Guid.NewGuid();
            homeDrawingViewModel.Objects[guid] = objectId;
            return guid;
        }
        #endregion

        #region RAM and ROM images
        /// <summary>
        /// Object writability: floors, rooms, mobile displays and vector elements are written to
        /// ROM; memory cell, user settings and description displays are not.
        /// </summary>
        public static bool IsWritableToRomObject(BrinotiaRomElementDTOBase element)
        {
            return element is BrinotiaFloorDTO || element is BrinotiaRoomDTO || element is BrinotiaMobileDisplayDTO || element is BrinotiaVectorElementDTO;
        }

        public static bool IsWritableToRomObject(IRomObject romObject)
        {
            return romObject is Floor || romObject is Room || romObject is MobileDisplayProperties || romObject is VEInVDProperties;
        }

        /// <summary>
        /// RAM address of each object id below 2048, handed out in id order from 1024 (after the
        /// RAM header): 8 bytes per floor and room, the RAM size of each vector element, 0 for
        /// objects without RAM.
        /// </summary>
        public int[] GenerateRAMIndexTable()
        {
            var ramIndexTable = new int[Consts.MaxObjectsCount];
            int ramIndex = Consts.RAMVectorHeaderSize;
            for (int id = 0; id < ramIndexTable.Length; id++)
            {
                int byteCount = RamByteCount(TryToGetObjectWithId(id));
                if (byteCount == 0) continue;
                ramIndexTable[id] = ramIndex;
                ramIndex += byteCount;
            }
            return ramIndexTable;
        }

        private static int RamByteCount(IRomObject romObject)
        {
            if (romObject == null || !IsWritableToRomObject(romObject)) return 0;
            if (romObject is Floor) return Consts.FloorRAMSize;
            if (romObject is Room) return Consts.RoomRAMSize;
            var ve = romObject as VEInVDProperties;
            return ve != null ? ve.VE.RAMSize : 0;
        }

        /// <summary>
        /// Bytes from the start of RAM to the end of the last object in the index table.
        /// </summary>
        public int RamVectorRealSize
        {
            get
            {
                int[] ramIndexTable = GenerateRAMIndexTable();
                int size = Consts.RAMVectorHeaderSize;
                for (int id = 0; id < ramIndexTable.Length; id++)
                    if (ramIndexTable[id] != 0)
                        size = System.Math.Max(size, ramIndexTable[id] + IdsToReferences[id].DesiredRAMSize);
                return size;
            }
        }

        /// <summary>
        /// The RAM image, RamVectorRealSize bytes long: the RAM header, then each object's RAM at
        /// its index table address. Dynamic cells found on the way are added to dynamicRam. Bytes
        /// nobody writes stay null.
        /// </summary>
        public MemoryVectorCellDescriptor[] GenerateRAMVector(List<DynamicRomEntry> dynamicRam)
        {
            int[] ramIndexTable = GenerateRAMIndexTable();
            var ram = new MemoryVectorCellDescriptor[Consts.RAMVectorSize];
            iHomeDrawing.HomeDrawingRamHeader.FillRam(ram, 0);
            for (int id = 0; id < ramIndexTable.Length; id++)
                if (ramIndexTable[id] != 0)
                    IdsToReferences[id].FillRam(ram, ramIndexTable[id], dynamicRam);
            Array.Resize(ref ram, RamVectorRealSize);
            return ram;
        }

        /// <summary>
        /// The quick-query mask value of every RAM byte; 0 where nothing is written.
        /// </summary>
        public byte[] GenerateRamVectorQuickQueryMask()
        {
            return GenerateRAMVector(new List<DynamicRomEntry>()).Select(c => c == null ? (byte)0 : c.MaskValue).ToArray();
        }

        /// <summary>
        /// RAM address of a RAM cell of the element: its index table entry plus the cell's offset
        /// inside the element.
        /// </summary>
        public int CalcRamVectorIndex(VEInVDProperties ve, MEMCellData memCell, int[] ramIndexTable)
        {
            return ramIndexTable[ve.StandardROMObjectProperties.ObjectId] + ve.VE.CalcRAMCellOffsetInBytes(memCell.Id);
        }

        /// <summary>
        /// The ROM image of the project as cell descriptors.
        /// </summary>
        public MemoryVectorCellDescriptor[] GenerateROMVector(BrinotiaProjectDTO projectDTO)
        {
            return new BrinotiaProjectBinarySerializer(this).SerializeBrinotiaProject(projectDTO);
        }

        /// <summary>
        /// The ROM image of the project as bytes, with its strings region.
        /// </summary>
        public byte[] GenerateRomVectorAsBytes(BrinotiaProjectDTO projectDTO)
        {
            return new BrinotiaProjectBinarySerializer(this).SerializeBrinotiaProjectAsByteArray(projectDTO);
        }
        #endregion

        #region Helpers
        private static void Swap<T>(ref T a, ref T b)
        {
            T c = a;
            a = b;
            b = c;
        }

        private static void ReplaceId(List<int> ids, int oldId, int newId)
        {
            int index = ids.IndexOf(oldId);
            if (index >= 0) ids[index] = newId;
        }

        private static void MoveKey<T>(Dictionary<int, T> dictionary, int oldId, int newId)
        {
            T value;
            if (!dictionary.TryGetValue(oldId, out value)) return;
            dictionary.Remove(oldId);
            dictionary[newId] = value;
        }
        #endregion
    }
}
