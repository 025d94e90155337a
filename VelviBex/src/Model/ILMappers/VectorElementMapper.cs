/*
 * Converts a vector element placed in a drawing to its DTO and back. Export overrides the common
 * position and rotation with the element's own transform and lists its ROM cells and variable-size
 * RAM cells as name/value text. It makes sure name and description entries exist and adds outgoing
 * connections from the correlations manager. Import parses each cell back by name onto an existing
 * element, creating missing name and description cells with GetNewNameRom and
 * GetNewDescriptionRom.
 */
using System;
using System.Linq;
using VelviBex.IL;
using VelviBex.Utils;
using WELLERO.Helpers;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using log4net;
using PropertiesOfVisuals = WELLERO.PropertiesOfVisuals;
using System.Text;
using Utils.Localisation;

namespace VelviBex.Model.ILMappers
{
    public static class VectorElementMapper
    {
        /// <summary>
        /// correlations may be null; in that case the element is exported without connections.
        /// </summary>
        public static BrinotiaVectorElementDTO ToDTO(VEInVDProperties ve, CorrelationsManager correlations)
        {
            var dto = new BrinotiaVectorElementDTO
                          {
                              StandardRomObjectPropertiesDTO =
                                  StandardRomObjectPropertiesMapper.ToDTO(ve.StandardROMObjectProperties),
                              VEFileName = ve.VE.VectorElementFileName
                          };
            // The DTO position comes from the element's translation rather than the stored
            // PosX/PosY, and the short cast drops any fractional part.
            dto.StandardRomObjectPropertiesDTO.PosX = (short) ve.TranslateX;
            dto.StandardRomObjectPropertiesDTO.PosY = (short) ve.TranslateY;
            dto.StandardRomObjectPropertiesDTO.Rotate = ve.Rotate;

            // These flags record whether the element already had name and description cells, so
            // the steps after the loops know whether to add empty entries.
            bool nameVeWasSaved = false;
            bool descriptionVeWasSaved = false;
            for (int i = Consts.FirstNonStandardHeaderRomCellIndex; i < ve.VE.ROMCells.Count; i++)
            {
                MEMCellData c = ve.VE.ROMCells[i];
                // Name and description cells are matched by their default-language name and
                // exported as plain text rather than through MemCellHelper.
                if (c.Name.DefaultPhrase.Equals("elementName"))
                {
                    nameVeWasSaved = true;
                    // The value bytes are read as UTF-16 little-endian text, and trailing '\0'
                    // characters are trimmed, so a value of "Pump" followed by zero characters
                    // exports as "Pump".
                    MemCellDTO memCellDTO = new MemCellDTO
                                                {
                        CellName = "elementName",
                        CellValue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, c.Value)).TrimEnd('\0')
                    };
                    dto.MemCells.Add(memCellDTO);
                }
                else if (c.Name.DefaultPhrase.Equals("elementDesc"))
                {
                    descriptionVeWasSaved = true;
                    MemCellDTO memCellDTO = new MemCellDTO
                    {
                        CellName = "elementDesc",
                        CellValue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8,c.Value)).TrimEnd('\0')
                    };
                    dto.MemCells.Add(memCellDTO);
                }
                else
                {
                    // Other ROM cells use MemCellHelper's text form; SubType is kept only for
                    // variable-size cells and set to Undefined for fixed-size ones.
                    MemCellDTO cell = new MemCellDTO
                                          {
                                              CellName = c.Name.DefaultPhrase,
                                              CellValue = MemCellHelper.MemCellValueToString(c),
                                              SubType = (c.CellSize == MEMCellSize.CS_Variable) ? c.SubType : MemCellSubType.Undefined,
                                          };
                    dto.MemCells.Add(cell);
                }
            }
            // Only variable-size RAM cells are exported, so the SubType test below always takes
            // c.SubType.
            foreach (MEMCellData c in ve.VE.RAMCells.Where(t => t.CellSize == MEMCellSize.CS_Variable))
            {
                var cell = new MemCellDTO
                               {
                                   CellName = c.Name.DefaultPhrase,
                                   CellValue = MemCellHelper.MemCellValueToString(c),
                                   SubType = (c.CellSize == MEMCellSize.CS_Variable) ?  c.SubType : MemCellSubType.Undefined
                               };
                dto.RamMemCells.Add(cell);
            }

            //add missing ve name and description
            if (!nameVeWasSaved && ve.VE.Class != 907)
            {
                // An element with no name cell gets an empty elementName entry unless its Class is
                // 907; an existing name cell is exported whatever the class.
                var nameVe = new MemCellDTO() {CellName = "elementName", CellValue = ""};
                dto.MemCells.Add(nameVe);    
            }
            if (!descriptionVeWasSaved)
            {
                // A missing description always gets an empty elementDesc entry, so every exported
                // element carries one.
                var descriptionVe = new MemCellDTO() {CellName = "elementDesc", CellValue = ""};
                dto.MemCells.Add(descriptionVe);
            }
            
            int realObjId = ve.StandardROMObjectProperties.ObjectId;

            // If there are no correlations, no entry for this element, or no outgoing connection
            // list, the DTO is returned without connections.
            if (correlations == null || !correlations.Connections.ContainsKey(realObjId) ||
                correlations.Connections[realObjId].InputToOutputConnections == null) return dto;

            foreach (MemCellsConnection c in correlations.Connections[realObjId].InputToOutputConnections)
            {
                var connTo = new ConnectionDTO {TargetObjectId = c.TargetId};
                // The target must be a VEInVDProperties; the cast throws for any other kind of
                // object.
                var target = (VEInVDProperties) correlations.IdsToReferences[c.TargetId];
                // A rich connection ends on a ROM cell of the target and a plain one on a RAM
                // cell; the source side is always read from this element's ROM cells.
                connTo.TargetCellName = c.IsRichConnection
                                            ? target.VE.GetROMCell(c.TargetMemCellId).Name.DefaultPhrase
                                            : target.VE.GetRAMCell(c.TargetMemCellId).Name.DefaultPhrase;
                connTo.SourceCellName = ve.VE.GetROMCell(c.SourceMemCellId).Name.DefaultPhrase;
                connTo.FlagConnectionDesignatedChange = !c.VEMoved;
                connTo.ColorLine = c.LineColor;
                connTo.Name = c.LineDescription;
                connTo.AnchorName = c.DescriptionAlwaysVisible;
                connTo.ThicknessBrush = c.BrushSize;
                connTo.PointConnection = c.MemPointsPosition;
                connTo.IsRichConnection = c.IsRichConnection;
                dto.Connections.Add(connTo);
            }
            return dto;
        }

        /// <summary>
        /// Import writes onto an element that already exists with its cells loaded, rather than
        /// building a new one.
        /// </summary>
        public static void ToRealObject(VEInVDProperties ve, BrinotiaVectorElementDTO veDTO)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(ve.StandardROMObjectProperties,
                                                           veDTO.StandardRomObjectPropertiesDTO);
            // The translation is taken from the just-restored PosX/PosY, so the common properties
            // must be restored first; export wrote the translation into those fields.
            ve.TranslateX = ve.StandardROMObjectProperties.PosX;
            ve.TranslateY = ve.StandardROMObjectProperties.PosY;
            ve.Rotate = veDTO.StandardRomObjectPropertiesDTO.Rotate;
            // Preset is converted through its text form. Enum.Parse accepts a ComposePreset member
            // name or a numeric string and throws otherwise. This call sits outside the per-cell
            // try, so such a failure ends the import.
            ve.VE.Preset = (ComposePreset) Enum.Parse(typeof (ComposePreset),
                                                      ve.StandardROMObjectProperties.Preset.ToString());

            // Set when a name or description cell is written, so the fallbacks after the loop add
            // default cells only for what is still missing.
            bool nameVEWasExported = false;
            bool descriptionVEWasExported = false;
            foreach (var dtocell in veDTO.MemCells)
            {
                // Each cell has its own try block, so a cell that cannot be applied is logged and
                // the remaining cells are still processed.
                try
                {
                    if (dtocell.CellName.Equals("elementName"))
                    {
                        // The name is applied unless the element is both a CommonIndicators
                        // element and Bacnet, and never for Class 907.
                        if ((ve.VE.FilterCategory != VEFilterCategory.CommonIndicators) 
                            || (ve.VE.Protocol != VEProtocol.Bacnet))
                        {
                            if (ve.VE.Class != 907)
                            {
                                MEMCellData nameCell = GetNewNameRom();
                                // The placeholder text is replaced by a single space, and the
                                // change is written back into the DTO cell itself.
                                if(dtocell.CellValue.Equals("name_of_element")) dtocell.CellValue = " ";
                                nameCell.Value = Encoding.Unicode.GetBytes(dtocell.CellValue);
                                // If no elementName cell exists, the new one is added; otherwise
                                // only the existing cell's Value is replaced and its other
                                // settings stay.
                                if (!ve.VE.ROMCells.Any(p => p.Name.DefaultPhrase.Equals("elementName")))
                                    ve.VE.ROMCells.Add(nameCell);
                                else
                                {
                                    MEMCellData descriptionRomCell = ve.VE.GetROMCell(dtocell.CellName);
                                    descriptionRomCell.Value = nameCell.Value;
                                }
                                nameVEWasExported = true;
                            }
                        }
                    }
                    else if (dtocell.CellName.Equals("elementDesc"))
                    {
                        // A description cell is built fresh, given the DTO's SubType and appended;
                        // the same placeholder rule as for the name applies.
                        MEMCellData descriptionCell = GetNewDescriptionRom();
                        if (dtocell.CellValue.Equals("description_of_element")) dtocell.CellValue = " ";
                        descriptionCell.Value = Encoding.Unicode.GetBytes(dtocell.CellValue);
                        descriptionCell.SubType = dtocell.SubType;
                        ve.VE.ROMCells.Add(descriptionCell);
                        descriptionVEWasExported = true;
                    }
                    else
                    {
                        // Any other cell is found by name in the element's ROM cells and parsed
                        // from its text; if this lookup or the parse throws, the catch below
                        // handles it.
                        MEMCellData descriptionCell = ve.VE.GetROMCell(dtocell.CellName);
                        descriptionCell.SubType = dtocell.SubType;
                        MemCellHelper.ParseMemCellValueFromString(dtocell.CellValue, descriptionCell);
                    }
                }
                catch (Exception exc)
                {
                    // the next logic is for NameProperty and DescriptionProperty because of absence of this mem cells inside scheme
                    if (dtocell.CellName.Equals("elementName") &&
                      ((ve.VE.FilterCategory != VEFilterCategory.CommonIndicators) ||
                      ve.VE.Protocol != VEProtocol.Bacnet))
                    {
                        // When applying the name threw, a new name cell is appended, subject to
                        // the same category and protocol rule but without the Class check.
                        MEMCellData nameCell = GetNewNameRom();
                        if(dtocell.CellValue.Equals("name_of_element")) dtocell.CellValue = " ";
                        nameCell.Value = Encoding.Unicode.GetBytes(dtocell.CellValue);
                        ve.VE.ROMCells.Add(nameCell); 
                        nameVEWasExported = true;
                    }
                    if (dtocell.CellName.Equals("elementDesc"))
                    {
                        // A description whose handling threw is likewise appended as a fresh cell,
                        // here without copying SubType.
                        MEMCellData descriptionCell = GetNewDescriptionRom();
                        if (dtocell.CellValue.Equals("description_of_element")) dtocell.CellValue = " ";
                        descriptionCell.Value = Encoding.Unicode.GetBytes(dtocell.CellValue);
                        ve.VE.ROMCells.Add(descriptionCell);
                        descriptionVEWasExported = true;
                    }
                    // Every caught exception is logged at Debug level on the CurrentAppFlowLog
                    // logger, and the loop moves on to the next cell.
                    LogManager.GetLogger("CurrentAppFlowLog").Debug(exc);
                }
            }

            //need to add name and description because
            if (!nameVEWasExported && (ve.VE.FilterCategory != VEFilterCategory.CommonIndicators ||
                                       ve.VE.Protocol != VEProtocol.Bacnet) && (ve.VE.Class != 907))
            {
                // A default name cell holding a single space is added when none was written and
                // the category, protocol and Class rules allow a name.
                MEMCellData elementNameNewCell = GetNewNameRom();
                ve.VE.ROMCells.Add(elementNameNewCell);
            }
            if (!descriptionVEWasExported)
            {
                MEMCellData elementDescNewCell = GetNewDescriptionRom();
                ve.VE.ROMCells.Add(elementDescNewCell);      
            }
        }

        /// <summary>
        /// Each call returns a new cell, so cells added to different elements are never shared. The
        /// cell has Id and MemCellOrder 101, size CS_11 and a single-space UTF-16 value, and it is
        /// not displayable.
        /// </summary>
        public static MEMCellData GetNewDescriptionRom()
        {
           MEMCellData descriptionCell = new MEMCellData()
                                              {
                                                  Name = new XmlLocalString
                                                             {
                                                                 Id = "elementDesc",
                                                                 DefaultPhrase = "elementDesc"
                                                             },
                                                  Id = 101,
                                                  MemCellOrder = 101,
                                                  CellSize =  MEMCellSize.CS_11,
                                                  Value = Encoding.Unicode.GetBytes(" "),
                                                  MemCellValueEditor = MemCellValueEditorTypes.Combobox,
                                                  MemCellValueEditorParameter = {DefaultPhrase = "Description", Type = XmlLocalStringType.LongText},
                                                  Description = {DefaultPhrase = "Description", Id = "elementDesc", Type = XmlLocalStringType.ShortText},
                                                  IsDisplayable = false
                                              };
            return descriptionCell;
        }

        /// <summary>
        /// Builds the name cell the same way, with Id and MemCellOrder taken from
        /// VEProperties.NameRomId and size CS_8. Its value is UTF-16, matching the decoding used in
        /// ToDTO.
        /// </summary>
        public static MEMCellData GetNewNameRom()
        {
            MEMCellData nameCell = new MEMCellData()
                                              {
                                                  Name = new XmlLocalString
                                                             {
                                                                 Id = "elementName",
                                                                 DefaultPhrase = "elementName"
                                                             },
                                                  Id = VEProperties.NameRomId,
                                                  MemCellOrder = VEProperties.NameRomId,
                                                  CellSize = MEMCellSize.CS_8,
                                                  Value = Encoding.Unicode.GetBytes(" "),
                                                  MemCellValueEditor = MemCellValueEditorTypes.Combobox,
                                                  MemCellValueEditorParameter = { DefaultPhrase = "Name:", Type = XmlLocalStringType.ShortText },
                                                  Description = { DefaultPhrase = "Name:", Id = "elementName", Type = XmlLocalStringType.ShortText },
                                                  IsDisplayable = false
                                              };
            return nameCell;
        }
    }
}
