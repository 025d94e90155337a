/*
 * Works out the byte layout of a project's ROM and RAM vectors. Per-type size functions give each
 * element's raw size and pad it to a multiple of 4, and GetElementRealByteCount picks the right
 * one by element type. The two index-table generators walk object ids in ascending order and give
 * each writable element a start offset placed after a header and after every lower id's block.
 * CalcRamCellMapping turns a RAM address back into an object and offset, and CalcRomVectorRealSize
 * uses the ROM table to find where the vector ends. The dynamic-memory and DMA switches in Consts
 * change how vector element cells are counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using VelviBex.Utils;
using WELLERO.Helpers;
using WELLERO.Model;

namespace VelviBex.IL
{
    public static class BrinotiaProjectUtils
    {
        /// <summary>
        /// Size of the standard properties block: eight 2-byte fields (16 bytes) plus the
        /// requestor/responder node ids, so a nodeIdLength of 2 gives 18.
        /// </summary>
        public static int GetStandardRomObjectPropertiesByteCount(int nodeIdLength)
        {
            return
                2 + //ObjectId
                2 + //Class
                2 + //Protocol
                2 + //Instance
                2 + //ModelId
                2 + //SoftwareVersion
                2 + //MemVersion
                2 + //Role
                nodeIdLength //RequestorId; ResponderId
                ;
        }

        /// <summary>
        /// Pads the raw floor size to a multiple of 4: 18 is even but 18 % 4 = 2, so 2 is added and
        /// the result is 20; an odd size such as 19 first becomes 20 and then needs nothing more.
        /// </summary>
        public static int GetFloorRealByteCount(BrinotiaFloorDTO floorDTO)
        {
            int bs = GetFloorByteCount(floorDTO);
            if (bs%2 != 0)
            {
                bs += 1;
            }
            if (bs%4 != 0)
            {
                bs += (4 - (bs%4));
            }
            return bs;
        }

        /// <summary>
        /// A floor's ROM image is only its standard properties with 2-byte node ids; its name and
        /// visibility flag add nothing here.
        /// </summary>
        public static int GetFloorByteCount(BrinotiaFloorDTO floorDTO)
        {
            return
                GetStandardRomObjectPropertiesByteCount(2)
                ;
        }

        /// <summary>
        /// Same padding as for floors, so a room takes 18 raw bytes rounded up to 20.
        /// </summary>
        public static int GetRoomRealByteCount(BrinotiaRoomDTO roomDTO)
        {
            int bs = GetRoomByteCount(roomDTO);
            if (bs%2 != 0)
            {
                bs += 1;
            }
            if (bs%4 != 0)
            {
                bs += (4 - (bs%4));
            }
            return bs;
        }

        /// <summary>
        /// Vertices, name and label translation are not counted; only the 18-byte standard
        /// properties are.
        /// </summary>
        public static int GetRoomByteCount(BrinotiaRoomDTO roomDTO)
        {
            return
                GetStandardRomObjectPropertiesByteCount(2)
                ;
        }

        //this function is valid for objectss of type mobilegrid
        public static int GetMobileGridRealByteCount(BrinotiaMobileDisplayDTO brinotiaMobileDisplayDTO)
        {
            // Standard properties plus two Word cells and two Byte cells, and a String cell only
            // when DescriptionText is set; unlike the other record types there is no separate
            // rounding to even, only to a multiple of 4.
            int bytes = GetStandardRomObjectPropertiesByteCount(2);
            bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
            bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
            bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Byte);
            bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Byte);
            if (brinotiaMobileDisplayDTO.DescriptionText != null)
            {
                bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.String);
            }
            if (bytes%4 != 0)
            {
                bytes += (4 - (bytes%4));
            }
            return bytes;
        }

        /// <summary>
        /// Padded size of a memory-cell-in-VE record; its raw size is just the 18-byte standard
        /// properties, so this returns 20.
        /// </summary>
        public static int GetMemCellInVEPropertiesRealByteCount(BrinotiaMemCellInVEPropertiesDTO mcinveDTO)
        {
            int bs = GetMemCellInVEPropertiesByteCount(mcinveDTO);
            if (bs%2 != 0)
            {
                bs += 1;
            }
            if (bs%4 != 0)
            {
                bs += (4 - (bs%4));
            }
            return bs;
        }

        public static int GetMemCellInVEPropertiesByteCount(BrinotiaMemCellInVEPropertiesDTO mcinveDTO)
        {
            return
                GetStandardRomObjectPropertiesByteCount(2)                
                ;
        }

        /// <summary>
        /// Padded size of a user settings display record; like floors and rooms it is 18 raw bytes
        /// rounded up to 20.
        /// </summary>
        public static int GetUserSettingsDisplayRealByteCount(BrinotiaUserSettingsDisplayDTO usdDTO)
        {
            int bs = GetUserSettingsDisplayByteCount(usdDTO);
            if (bs%2 != 0)
            {
                bs += 1;
            }
            if (bs%4 != 0)
            {
                bs += (4 - (bs%4));
            }
            return bs;
        }

        public static int GetUserSettingsDisplayByteCount(BrinotiaUserSettingsDisplayDTO usdDTO)
        {
            return
                GetStandardRomObjectPropertiesByteCount(2)
                ;
        }

        /// <summary>
        /// Padded size of a VE description display record; again 18 raw bytes rounded up to 20.
        /// </summary>
        public static int GetVEDescriptionDisplayRealByteCount(BrinotiaVEDescriptionDisplayDTO veDescDto)
        {
            int bs = GetVEDescriptionDisplayByteCount(veDescDto);
            if (bs%2 != 0)
            {
                bs += 1;
            }
            if (bs%4 != 0)
            {
                bs += (4 - (bs%4));
            }
            return bs;
        }

        public static int GetVEDescriptionDisplayByteCount(BrinotiaVEDescriptionDisplayDTO veDescDto)
        {
            return
                GetStandardRomObjectPropertiesByteCount(2)
                ;
        }

        //watchout for values >=200 (these cells do not occupy ROM memory)
        public static int GetVectorElementByteCount(VEProperties ve)
        {
            // Computes a vector element's ROM footprint from the ROM cells of its definition, then
            // rounds the total up to a multiple of 4.
            int bytes = 0;

            bytes = 0;
            // With dynamic memory, cells named elementName or elementDesc and cells with Id 200 or
            // above are normally left out; the one exception is elementName on a TCP element,
            // which is counted.
            if (Consts.UseDynamicMemory)
            {
                foreach (MEMCellData cell in ve.ROMCells)
                {
                    if (cell.Name.DefaultPhrase.Equals("elementName") || cell.Name.DefaultPhrase.Equals("elementDesc") || cell.Id >= 200)
                    {
                        if (cell.Name.DefaultPhrase.Equals("elementName") && ve.Protocol == VEProtocol.TCP)
                        {
                            // A DMA-serializable cell is charged the size of a
                            // NullTerminatedString cell instead of its own size.
                            if (IsMemCellDMASerializable(cell.CellSize))
                            {
                                bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.NullTerminatedString);
                            }
                            else
                            {
                                // Displayable cells of class 512 elements are not counted; every
                                // other cell adds its full computed size.
                                if (ve.Class!=512 || !cell.IsDisplayable)
                                    bytes += MemCellHelper.CalcMemCellSizeInBytes(cell);                                   
                            }
                        }
                    }
                    else
                    {
                        if (IsMemCellDMASerializable(cell.CellSize))
                        {
                            bytes += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.NullTerminatedString); //REF
                        }
                        else
                        {
                            if(ve.Class!=512 || !cell.IsDisplayable)
                                bytes += MemCellHelper.CalcMemCellSizeInBytes(cell);
                        }
                    }
                }
            }
            else
            {
                // Without dynamic memory only the elementName and elementDesc cells are left out;
                // cells with Id 200 or above are counted at full size here.
                foreach (MEMCellData cell in ve.ROMCells)
                {                    
                    if (cell.Name.DefaultPhrase.Equals("elementName") || cell.Name.DefaultPhrase.Equals("elementDesc"))
                    {
                        bytes = bytes + 0;
                    }
                    else
                    {
                        bytes += MemCellHelper.CalcMemCellSizeInBytes(cell);
                    }
                }
            }
            
            // Round up to a multiple of 4, e.g. a total of 13 becomes 16.
            if (bytes%4 != 0)
            {
                bytes += (4 - (bytes%4));
            }
            return bytes;
        }

        public static bool IsMemCellDMASerializable(MEMCellSize MemCellSize)
        {
            // DMA applies only when UseDMAforAll is on and the size lies strictly between
            // NullTerminatedString and RichInputtedString in MEMCellSize's declared order, so
            // reordering that enum changes which cells qualify.
            if (Consts.UseDMAforAll)
            {
                if (MemCellSize > MEMCellSize.NullTerminatedString && MemCellSize < MEMCellSize.RichInputtedString)
                    return true;
                return false;
            }
            else
                return false;
        }

        public static int GetElementRealByteCount(BrinotiaRomElementDTOBase elementDTO)
        {
            // Dispatches on the runtime type; the first matching case wins, and a type not listed
            // here falls through to the exception.
            switch (elementDTO)
            {
                case BrinotiaRoomDTO roomDTO:
                    return GetRoomRealByteCount(roomDTO);

                case BrinotiaFloorDTO floorDTO:
                    return GetFloorRealByteCount(floorDTO);

                case BrinotiaMemCellInVEPropertiesDTO _mcinveDTO:
                    return GetMemCellInVEPropertiesRealByteCount(_mcinveDTO);

                case BrinotiaUserSettingsDisplayDTO _UserSettingsDTO:
                    return GetUserSettingsDisplayRealByteCount(_UserSettingsDTO);

                case BrinotiaVEDescriptionDisplayDTO _VEDescPatternDTO:
                    return GetVEDescriptionDisplayRealByteCount(_VEDescPatternDTO);

                case BrinotiaMobileDisplayDTO _mobileGridSettingsDTO:
                    return GetMobileGridRealByteCount(_mobileGridSettingsDTO);

                case BrinotiaVectorElementDTO brinotiaVectorElementDTO:
                {
                    // Vector elements are sized from the shared definition looked up by the
                    // element's Class and Protocol, not from the cell values stored in the record.
                    var originalVe = VelviBex.Model.VectorElementsManager.GetDirectVEPropertiesReferenceForTypeNumber(
                        new VelviBex.Model.VectorElementsManager.Key(
                            brinotiaVectorElementDTO.StandardRomObjectPropertiesDTO.Class,
                            brinotiaVectorElementDTO.StandardRomObjectPropertiesDTO.Protocol));
                    return GetVectorElementByteCount(originalVe);
                }
            }

            throw new System.Exception("GetElementRealByteCount:Should not be here.");
        }

        public static int[] GenerateRamIndexTable(BrinotiaProjectDTO projectDTO)
        {
            // Each slot holds the RAM byte offset where that object id's data starts, or 0 when
            // the id has no RAM data; offsets are handed out in ascending id order, so nonzero
            // entries rise with id.
            int[] ramIndexTable = new int[Consts.MaxObjectsCount];

            int ramIndex = Consts.RAMVectorHeaderSize; //the cells `behind` XRAM are at indices 1024...2047 & size=1024 ints
            for (int id = 0; id < Consts.MaxObjectsCount; id++)
            {
                if (projectDTO.RomElementDTOs.ContainsKey(id))
                {
                    int byteCount = 0;
                    BrinotiaRomElementDTOBase brinotiaElementDTOBase = projectDTO.RomElementDTOs[id];
                    // Only elements writable to a ROM object get RAM: floors and rooms take fixed
                    // sizes, vector elements take their definition's RAMSize, and the other listed
                    // record types or any unlisted type take none.
                    if (VelviBex.Model.CorrelationsManager.IsWritableToRomObject(brinotiaElementDTOBase))
                    {
                        if (brinotiaElementDTOBase is BrinotiaFloorDTO)
                            byteCount = Consts.FloorRAMSize;
                        if (brinotiaElementDTOBase is BrinotiaRoomDTO)
                            byteCount = Consts.RoomRAMSize;
                        if (brinotiaElementDTOBase is BrinotiaMemCellInVEPropertiesDTO)
                            byteCount = 0;
                        if (brinotiaElementDTOBase is BrinotiaUserSettingsDisplayDTO)
                            byteCount = 0;
                        if (brinotiaElementDTOBase is BrinotiaVEDescriptionDisplayDTO)
                            byteCount = 0;

                        if (brinotiaElementDTOBase is BrinotiaVectorElementDTO)
                        {
                            //goto VE Definition
                            BrinotiaVectorElementDTO brinotiaElementDTO = (BrinotiaVectorElementDTO) brinotiaElementDTOBase;
                            var ve =
                                VelviBex.Model.VectorElementsManager.GetDirectVEPropertiesReferenceForTypeNumber(
                                    new VelviBex.Model.VectorElementsManager.Key(
                                        brinotiaElementDTO.StandardRomObjectPropertiesDTO.Class,
                                        brinotiaElementDTO.StandardRomObjectPropertiesDTO.Protocol));
                            byteCount = ve.RAMSize;
                        }
                    }

                    // Example: with header size H, a floor at id 3 and a room at id 5, slot 3 gets
                    // H and slot 5 gets H + FloorRAMSize; ids without RAM keep 0 and do not move
                    // the running offset.
                    if (byteCount != 0) //any byte size != 0
                    {
                        ramIndexTable[id] = ramIndex;
                        ramIndex += byteCount;
                    }
                    else
                    {
                        ramIndexTable[id] = 0;
                    }
                }
                else
                {
                    ramIndexTable[id] = 0;
                }
            }
            return ramIndexTable;
        }

        /// <summary>
        /// Finds which object's RAM block holds ramIndex by keeping the last nonzero start not past
        /// it; stopping at the first larger start relies on nonzero starts rising with id, as
        /// GenerateRamIndexTable produces.
        /// </summary>
        public static RamCellMapping CalcRamCellMapping(int ramIndex, int[] ramIndexTable)
        {
            int searchIndex = 0;
            int targetObjectId = 0;
            // Example: starts {1: H, 3: H+8} and ramIndex H+3 give object 1 with offset 3, because
            // slot 2's 0 is skipped and slot 3 is past the address and ends the scan.
            for (; searchIndex < ramIndexTable.Length; searchIndex++)
            {
                int target = ramIndexTable[searchIndex];
                if (target == ramIndex)
                {
                    targetObjectId = searchIndex;
                    break;
                }
                if (target > ramIndex)
                {
                    break;
                }
                if (target != 0) // 0 represents lack of the Element in RAM         
                    targetObjectId = searchIndex;
            }
            //RamCell offset is in BYTES!!!
            var ramCellOffset = ramIndex - ramIndexTable[targetObjectId];
            return new RamCellMapping {TargetObjectId= targetObjectId, RamCellOffset= ramCellOffset};
        }

        /// <summary>
        /// Built like the RAM table, but starting after the ROM vector header and using each
        /// writable element's padded ROM size from GetElementRealByteCount.
        /// </summary>
        public static int[] GenerateROMIndexTable(BrinotiaProjectDTO projectDTO)
        {
            int[] romIndexTable = new int[Consts.MaxObjectsCount];

            int romIndex = Consts.ROMVectorHeaderSize; //the cells `behind` XRAM are at indices  1024...2047 & size=1024 ints
            for (int id = 0; id < Consts.MaxObjectsCount; id++)
            {
                if (projectDTO.RomElementDTOs.ContainsKey(id))
                {
                    int byteCount = 0;
                    BrinotiaRomElementDTOBase brinotiaElementDTOBase = projectDTO.RomElementDTOs[id];
                    if (VelviBex.Model.CorrelationsManager.IsWritableToRomObject(brinotiaElementDTOBase))
                    {
                        //goto VE Definition
                        byteCount = GetElementRealByteCount(brinotiaElementDTOBase);
                    }

                    if (byteCount != 0) //any byte size != 0
                    {
                        romIndexTable[id] = romIndex;
                        romIndex += byteCount;
                    }
                    else
                    {
                        romIndexTable[id] = 0; // pt obiecte fara scriere/citire rom
                    }
                }
                else
                {
                    romIndexTable[id] = 0;
                }
            }

            // Writes one "rom[id]=offset" line per slot to romIndex_modbus.txt in the user's
            // Personal folder, replacing any earlier file; any exception is swallowed, so the
            // table is returned even when the file can't be written.
            try
            {
                int index = 0;
                var sb = new StringBuilder();
                foreach (var r in romIndexTable)
                {
                    string line = "";
                    line = string.Format("rom[{0}]={1}", index, r);
                    sb.AppendLine(line);
                    index++;
                }

                var p = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                using (StreamWriter outputFile = new StreamWriter(Path.Combine(p, "romIndex_modbus.txt")))
                {
                    outputFile.Write(sb.ToString());
                }
            }
            catch (Exception)
            {
            }

            return romIndexTable;
        }

        /// <summary>
        /// Returns the byte length of the whole ROM vector, header included: the start of the
        /// highest id with a nonzero ROM offset plus that element's padded size. Each call
        /// regenerates the table and rewrites the dump file.
        /// </summary>
        public static int CalcRomVectorRealSize(BrinotiaProjectDTO projectDTO)
        {
            //search last romObject from end of index table
            int[] romIndex = GenerateROMIndexTable(projectDTO); //generate... and use it
            // If every slot is 0, the search falls back to id 0.
            int lastObjectId = 0;
            for (int i = romIndex.Length - 1; i >= 0; --i)
            {
                if (romIndex[i] != 0)
                {
                    lastObjectId = i;
                    break;
                }
            }
            //return last romObject's index in rom + size in bytes
            return romIndex[lastObjectId] + GetElementRealByteCount(projectDTO.RomElementDTOs[lastObjectId]);
        }

        /// <summary>
        /// True only for RichInputtedString cells.
        /// </summary>
        public static bool IsMemCellRichInputSerializable(MEMCellSize cellSize)
        {
            return cellSize == MEMCellSize.RichInputtedString;
        }
    }

    /// <summary>
    /// Result of CalcRamCellMapping: the object owning a RAM address and the byte offset of that
    /// address inside the object's block.
    /// </summary>
    public class RamCellMapping
    {
        public int TargetObjectId { get; set; }
        public int RamCellOffset { get; set; }
    }
}
