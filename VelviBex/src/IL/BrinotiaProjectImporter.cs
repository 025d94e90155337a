/*
 * Upgrades a deserialized Brinotia project DTO so it matches the running vector element library.
 * The public ImportProject compares the library and project versions. It may apply fixed cell
 * renames and a cell resize, then runs a fixed sequence of private steps over RomElementDTOs.
 * FindInvalidVectorElements runs first: it fills RemovedVectorElements and raises lastVEId and
 * lastNoVEId, and later steps read these to reroute connections, delete dependents and number new
 * placeholder elements. The pre-2.3 conversion flags and the panel offsets in tupleList are
 * computed in ConvertFromPre23 and consumed in ConvertTo. The header is stamped with the assembly
 * version only after every other step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelviBex.Model;
using VelviBex.Model.ILMappers;
using VelviBex.Utils;
using WELLERO.Helpers;
using WELLERO.Model;
using WELLERO.VectorSubElements;
using Exception = System.Exception;
using Version = System.Version;
using VelviBex.Model.ObjectIdGenerators;

namespace VelviBex.IL
{
    public class BrinotiaProjectImporter
    {
        /// <summary>
        /// Panel offsets as (object id, X delta, Y delta), filled by
        /// preparePanelsForReconfiguration and consumed by ConvertTo, which adds the deltas to the
        /// position of each vector element whose ObjectId equals Item1.
        /// </summary>
        private readonly List<Tuple<int, short, short>> tupleList = new List<Tuple<int, short, short>>();
        /// <summary>
        /// Set by ConvertFromPre23 from the project header before ConvertTo reads it; true for 2.0
        /// and 2.1 projects.
        /// </summary>
        private bool isProjectToBeConvertedTo22;
        /// <summary>
        /// Set by ConvertFromPre23; true for 2.2 and 2.3 projects of any build, and read by
        /// ConvertTo to rename class 837 constants elements.
        /// </summary>
        private bool isProjectToBeConvertedTo23;
        /// <summary>
        /// Highest id seen among elements that are not vector elements, never lower than its start
        /// of 2049. It is incremented before each description element is created, and new ones are
        /// only made while it stays below 4096.
        /// </summary>
        private int lastNoVEId = 2049;
        /// <summary>
        /// Highest vector element id seen, including elements later removed; incremented before
        /// each placeholder element is created, which only happens while it stays below 2048.
        /// </summary>
        private int lastVEId;
        /// <summary>
        /// True when ConvertFromPre23 finds a 2.0 to 2.2 header, or 2.3 with build 11 or lower; it
        /// makes ConvertTo apply the offsets in tupleList.
        /// </summary>
        private bool reconfigPanels;
        /// <summary>
        /// Replaced with a fresh list by each FindInvalidVectorElements run and read by every
        /// removal step after it; it stays null until an import has run.
        /// </summary>
        public List<RemovedVectorElements> RemovedVectorElements { get; private set; }

        /// <summary>
        /// Entry point: chooses between no change, a forward upgrade and the back-compat path,
        /// using the library and project versions and whether the library matches the project.
        /// </summary>
        public void ImportProject(BrinotiaProjectDTO projectDTO, Version libraryVersion, Version projectVersion, bool matchingLibrary)
        {
            // Only major, minor and build go into these strings, so two versions that differ only
            // in revision compare equal here.
            string libVer = String.Format("{0}.{1}.{2}", libraryVersion.Major,libraryVersion.Minor,libraryVersion.Build);
            string projVer = String.Format("{0}.{1}.{2}", projectVersion.Major,projectVersion.Minor,projectVersion.Build);

            if (libVer.Equals(projVer) && matchingLibrary)
                return;

            if (!matchingLibrary)
            {
                if (libVer == "2.5.1")
                    RenameVe251(projectDTO);
                // Runs before the resize below, so cells this rename produces, such as
                // InputSwitchOnTimer, already carry their new names when the resize searches for
                // them.
                if (libVer == "2.5.2")
                    RenameVe252(projectDTO);
                if(libraryVersion >= new Version(2,5,2,250) && projectVersion <= new Version(2,5,2,249))
                {
                    ChangeSx550RomCellSize(projectDTO);
                }
                // A non-matching library always gets the full upgrade pipeline, whatever the
                // relative versions.
                ImportProject(projectDTO);
            }
            else
            {
                // Reached only when the major.minor.build strings differ. A newer library
                // upgrades; an equal-or-older one takes the back-compat path.
                if (libraryVersion > projectVersion)
                    ImportProject(projectDTO);
                else
                    ImportProjectBackCompat(projectDTO);
            }
        }
        /// <summary>
        /// Widens selected timer cells of class 550 and class 675 vector elements from byte size to
        /// word size. Each stored string is parsed as a byte-size value, its bytes are copied to
        /// the start of a word-size buffer, and the buffer is written back as the new string.
        /// </summary>
        private void ChangeSx550RomCellSize(BrinotiaProjectDTO projectDTO)
        {
            foreach (var element in projectDTO.RomElementDTOs.Values)
            {
                if (element is BrinotiaVectorElementDTO)
                {
                    if (element.StandardRomObjectPropertiesDTO.Class == 550)
                    {
                        var ve = element as BrinotiaVectorElementDTO;

                        // Both the ROM and RAM cell lists are scanned. Assigning CellValue on the
                        // loop variable only compiles because the cells are reference objects, so
                        // the change lands in the element itself.
                        foreach (var cell in ve.MemCells.Concat(ve.RamMemCells))
                        {
                            if (cell.CellName.Equals("InputSwitchOnTimer"))
                            {
                                var cd = new MEMCellData(MEMCellSize.BrinotiaWordSize);
                                var oldCd = new MEMCellData(MEMCellSize.BrinotiaByteSize);
                                MemCellHelper.ParseMemCellValueFromString(cell.CellValue, oldCd);
                                // The old bytes go to index 0 of the wider buffer; the rest of the
                                // word keeps whatever MEMCellData starts with.
                                oldCd.Value.CopyTo(cd.Value,0);
                                cell.CellValue = MemCellHelper.MemCellValueToString(cd);
                            }

                            if (cell.CellName.Equals("InputMsOnTimer"))
                            {
                                var cd = new MEMCellData(MEMCellSize.BrinotiaWordSize);
                                var oldCd = new MEMCellData(MEMCellSize.BrinotiaByteSize);
                                MemCellHelper.ParseMemCellValueFromString(cell.CellValue, oldCd);
                                oldCd.Value.CopyTo(cd.Value, 0);
                                cell.CellValue = MemCellHelper.MemCellValueToString(cd);
                            }
                        }
                    }

                    // A separate if rather than else if, but an element has one Class, so at most
                    // one of the two blocks runs per element.
                    if (element.StandardRomObjectPropertiesDTO.Class == 675)
                    {
                        var ve = element as BrinotiaVectorElementDTO;

                        foreach (var cell in ve.MemCells.Concat(ve.RamMemCells))
                        {
                            if (cell.CellName.Equals("WorkTimer"))
                            {
                                var cd = new MEMCellData(MEMCellSize.BrinotiaWordSize);
                                var oldCd = new MEMCellData(MEMCellSize.BrinotiaByteSize);
                                MemCellHelper.ParseMemCellValueFromString(cell.CellValue, oldCd);
                                oldCd.Value.CopyTo(cd.Value, 0);
                                cell.CellValue = MemCellHelper.MemCellValueToString(cd);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames class 550 ROM cell names, and the cell names used by that element's outgoing
        /// connections, from an older naming scheme to the current one. Each if compares against
        /// the name as already updated by earlier ifs. No new name equals a later old name, so no
        /// name is renamed twice; both "SetInput" and "Input Power" end as "InputPower".
        /// </summary>
        private void RenameVe252(BrinotiaProjectDTO projectDTO)
        {
            foreach (var element in projectDTO.RomElementDTOs.Values)
            {
                if (element is BrinotiaVectorElementDTO)
                {
                    if (element.StandardRomObjectPropertiesDTO.Class == 550)
                    {
                        var ve = (BrinotiaVectorElementDTO)element;
                        // Only MemCells are renamed here; RamMemCells keep their names.
                        for (int i = 0; i < ve.MemCells.Count; i++)
                        {
                            if(ve.MemCells[i].CellName == "InputSw")
                                ve.MemCells[i].CellName = "InputSwitchOnOff";
                            if (ve.MemCells[i].CellName == "InputSw3")
                                ve.MemCells[i].CellName = "InputSwitchOn";
                            if (ve.MemCells[i].CellName == "InputSw2")
                                ve.MemCells[i].CellName = "InputSwitchOff";
                            if (ve.MemCells[i].CellName == "SetInput")
                                ve.MemCells[i].CellName = "InputPower";
                            if (ve.MemCells[i].CellName == "Input Power")
                                ve.MemCells[i].CellName = "InputPower";
                            if (ve.MemCells[i].CellName == "InputMS")
                                ve.MemCells[i].CellName = "InputMs";
                            if (ve.MemCells[i].CellName == "OnTime")
                                ve.MemCells[i].CellName = "InputSwitchOnTime";
                            if (ve.MemCells[i].CellName == "OnTimeMotion")
                                ve.MemCells[i].CellName = "InputMsOnTime";
                            if (ve.MemCells[i].CellName == "SwPrevInput1")
                                ve.MemCells[i].CellName = "InputSwitchOnOffPrevState";
                            if (ve.MemCells[i].CellName == "SwPrevInput2")
                                ve.MemCells[i].CellName = "InputSwitchOffPrevState";
                            if (ve.MemCells[i].CellName == "SwPrevInput3")
                                ve.MemCells[i].CellName = "InputSwitchOnPrevState";
                            if (ve.MemCells[i].CellName == "MsPrevInput")
                                ve.MemCells[i].CellName = "InputMsPrevState";
                            if (ve.MemCells[i].CellName == "PrevSetInput")
                                ve.MemCells[i].CellName = "InputPowerPrevState";
                            if (ve.MemCells[i].CellName == "SwOnTime1")
                                ve.MemCells[i].CellName = "InputSwitchOnPressTime";
                            if (ve.MemCells[i].CellName == "SwOnTime2")
                                ve.MemCells[i].CellName = "InputSwitchOnTimer";
                            if (ve.MemCells[i].CellName == "SwOnTime3")
                                ve.MemCells[i].CellName = "InputSwitchOnStatus";
                            if (ve.MemCells[i].CellName == "SwOffTime1")
                                ve.MemCells[i].CellName = "InputSwitchOffPressTime";
                            if (ve.MemCells[i].CellName == "SwOffTime2")
                                ve.MemCells[i].CellName = "InputSwitchOffTimer";
                            if (ve.MemCells[i].CellName == "SwOffTime3")
                                ve.MemCells[i].CellName = "InputSwitchOffStatus";
                            if (ve.MemCells[i].CellName == "MsOnTime")
                                ve.MemCells[i].CellName = "InputMsOnTimer";
                            if (ve.MemCells[i].CellName == "LockSceneTimer")
                                ve.MemCells[i].CellName = "InputMsDeadTimer";
                        }
                        // Source names are mapped from the first eight input names and target
                        // names from the state and timer names. Targets are matched by name alone,
                        // whatever element TargetObjectId points to.
                        for (int i = 0; i < ve.Connections.Count; i++)
                        {
                            if (ve.Connections[i].SourceCellName == "InputSw")
                                ve.Connections[i].SourceCellName = "InputSwitchOnOff";
                            if (ve.Connections[i].SourceCellName == "InputSw3")
                                ve.Connections[i].SourceCellName = "InputSwitchOn";
                            if (ve.Connections[i].SourceCellName == "InputSw2")
                                ve.Connections[i].SourceCellName = "InputSwitchOff";
                            if (ve.Connections[i].SourceCellName == "SetInput")
                                ve.Connections[i].SourceCellName = "InputPower";
                            if (ve.Connections[i].SourceCellName == "Input Power")
                                ve.Connections[i].SourceCellName = "InputPower";
                            if (ve.Connections[i].SourceCellName == "InputMS")
                                ve.Connections[i].SourceCellName = "InputMs";
                            if (ve.Connections[i].SourceCellName == "OnTime")
                                ve.Connections[i].SourceCellName = "InputSwitchOnTime";
                            if (ve.Connections[i].SourceCellName == "OnTimeMotion")
                                ve.Connections[i].SourceCellName = "InputMsOnTime";
                            if (ve.Connections[i].TargetCellName == "SwPrevInput1")
                                ve.Connections[i].TargetCellName = "InputSwitchOnOffPrevState";
                            if (ve.Connections[i].TargetCellName == "SwPrevInput2")
                                ve.Connections[i].TargetCellName = "InputSwitchOffPrevState";
                            if (ve.Connections[i].TargetCellName == "SwPrevInput3")
                                ve.Connections[i].TargetCellName = "InputSwitchOnPrevState";
                            if (ve.Connections[i].TargetCellName == "MsPrevInput")
                                ve.Connections[i].TargetCellName = "InputMsPrevState";
                            if (ve.Connections[i].TargetCellName == "PrevSetInput")
                                ve.Connections[i].TargetCellName = "InputPowerPrevState";
                            if (ve.Connections[i].TargetCellName == "SwOnTime1")
                                ve.Connections[i].TargetCellName = "InputSwitchOnPressTime";
                            if (ve.Connections[i].TargetCellName == "SwOnTime2")
                                ve.Connections[i].TargetCellName = "InputSwitchOnTimer";
                            if (ve.Connections[i].TargetCellName == "SwOnTime3")
                                ve.Connections[i].TargetCellName = "InputSwitchOnStatus";
                            if (ve.Connections[i].TargetCellName == "SwOffTime1")
                                ve.Connections[i].TargetCellName = "InputSwitchOffPressTime";
                            if (ve.Connections[i].TargetCellName == "SwOffTime2")
                                ve.Connections[i].TargetCellName = "InputSwitchOffTimer";
                            if (ve.Connections[i].TargetCellName == "SwOffTime3")
                                ve.Connections[i].TargetCellName = "InputSwitchOffStatus";
                            if (ve.Connections[i].TargetCellName == "MsOnTime")
                                ve.Connections[i].TargetCellName = "InputMsOnTimer";
                            if (ve.Connections[i].TargetCellName == "LockSceneTimer")
                                ve.Connections[i].TargetCellName = "InputMsDeadTimer";
                        }

                    }
                }
            }
        }

        private void RenameVe251(BrinotiaProjectDTO projectDTO)
        {
            
        }

        /// <summary>
        /// Upgrade pipeline, in an order each step depends on. The removal list and id counters
        /// must exist before connections are rerouted. Connections must be rerouted while both
        /// endpoints are still in RomElementDTOs. Cells and connections are pruned only after
        /// elements are gone.
        /// </summary>
        private void ImportProject(BrinotiaProjectDTO projectDTO)
        {
            // Fills RemovedVectorElements and the id counters; also overwrites Class and Protocol
            // of valid vector elements with library values, which the later class tests see.
            FindInvalidVectorElements(projectDTO);
            // Runs while the header still holds the project's own version, since UpdateHeader
            // comes last.
            ConvertFromPre23(projectDTO);
            // Must precede element removal: the target lookup reads both ends from RomElementDTOs.
            RemoveConnectionsToInvalidVectorElements(projectDTO);
            RemoveInvalidVectorElements(projectDTO);
            // Deletes every element whose ParentId is a removed id; placeholders made in the step
            // above take the parent of the element they replace, so they survive.
            RemoveSpecialVEConnectedToInvalidVectorElements(projectDTO);
            // Drops mobile display entries that point at removed element ids.
            RemovedIdsOfInvalidVectorElementsFromMobileDisplays(projectDTO);
            // After this pruning, every remaining stored cell other than elementName and
            // elementDesc names a ROM cell of the library definition, which the ROM cell lookup in
            // the next step relies on.
            RemoveNonExistentMemCells(projectDTO);
            ClearRomCellsThatAreAttachedToInputVSEs(projectDTO);
            // Connections are checked against library cells and VSEs only after stale cells are
            // gone and presets have been clamped.
            RemoveConnectionsToInvalidVSEs(projectDTO);
            RemoveMemCellInVEPropertiesThatPointToInvalidMemCell(projectDTO);
            // Renumbers non-ROM objects only after all insertions and removals are done.
            UpdateObjectIdsOfNoRomObjects(projectDTO);
            UpdateHeader(projectDTO);
        }

        private void ImportProjectBackCompat(BrinotiaProjectDTO projectDto)
        {
        }

        /// <summary>
        /// Derives the three conversion flags from the header, records panel offsets when needed,
        /// then makes one ConvertTo pass if any flag is set.
        /// </summary>
        private void ConvertFromPre23(BrinotiaProjectDTO projectDTO)
        {
            isProjectToBeConvertedTo22 = IsConvertTo22(projectDTO);
            isProjectToBeConvertedTo23 = IsConvertTo23(projectDTO);
            reconfigPanels = arePanelsToBeReconfigured(projectDTO);

            // Offsets must be collected before ConvertTo, which reads tupleList.
            if (reconfigPanels)
                preparePanelsForReconfiguration(projectDTO);

            if (isProjectToBeConvertedTo22 || isProjectToBeConvertedTo23 || reconfigPanels)
                ConvertTo(projectDTO);
        }

        /// <summary>
        /// Stamps the executing assembly's major, minor and build into the header. Convert.ToByte
        /// throws OverflowException for a part outside 0 to 255, including an undefined build of
        /// -1. VersionRevision is left as read.
        /// </summary>
        private static void UpdateHeader(BrinotiaProjectDTO projectDTO)
        {
            // upgrade the project header info
            projectDTO.HeaderDTO.VersionMajor = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Major);
            projectDTO.HeaderDTO.VersionMinor = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Minor);
            projectDTO.HeaderDTO.VersionBuild = Convert.ToByte(Assembly.GetExecutingAssembly().GetName().Version.Build);
        }

        /// <summary>
        /// True only for 2.0 and 2.1 headers. Example: 2.1.30 gives true; 2.2.0 gives false.
        /// </summary>
        private bool IsConvertTo22(BrinotiaProjectDTO projectDTO)
        {
            return projectDTO.HeaderDTO.VersionMajor == 2 &&
                   projectDTO.HeaderDTO.VersionMinor < 2;
        }

        /// <summary>
        /// Lists the four class and protocol pairs that FindInvalidVectorElements drops from 2.0
        /// and 2.1 projects, even when their file is present in the library.
        /// </summary>
        private bool IsElementToBeRemovedByConverterTo22(BrinotiaRomElementDTOBase element)
        {
            if (element.StandardRomObjectPropertiesDTO.Class == 989 &&
                element.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.ConstantsProtocol)
                return true;
            if (element.StandardRomObjectPropertiesDTO.Class == 701 &&
                element.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.ConstantsProtocol)
                return true;
            if (element.StandardRomObjectPropertiesDTO.Class == 512 &&
                element.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.DigitalIPProtocol)
                return true;
            if (element.StandardRomObjectPropertiesDTO.Class == 752 &&
                element.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.HVACProtocol)
                return true;
            return false;
        }

        /// <summary>
        /// Applies the 2.2 fixes to every vector element. An HVAC class 10 element with preset 0
        /// gets preset 1. A miscellaneous class 555 element has its ForecastDays value lowered by
        /// one and written with one decimal; example: "3" becomes 2 and then "2.0" under a culture
        /// using '.' as separator. A missing cell (First throws) or an unparsable value is caught,
        /// and the element is left as it was.
        /// </summary>
        private void ConvertTo22(BrinotiaProjectDTO projectDTO)
        {
            // Replace any VEs without behaviors.
            foreach (var element in projectDTO.RomElementDTOs.Values)
                if (element is BrinotiaVectorElementDTO)
                {
                    var ve = (BrinotiaVectorElementDTO) element;
                    if (ve.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.HVACProtocol &&
                        ve.StandardRomObjectPropertiesDTO.Class == 10 && ve.StandardRomObjectPropertiesDTO.Preset == 0)
                        ve.StandardRomObjectPropertiesDTO.Preset = 1;

                    if (ve.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.MiscellaneousProtocol &&
                        ve.StandardRomObjectPropertiesDTO.Class == 555)
                    {
                        try
                        {
                            var memCell =
                                ve.MemCells.Where(a => a.CellName == "ForecastDays").First();
                            double cellValue = Convert.ToDouble(memCell.CellValue)-1;
                            memCell.CellValue = cellValue.ToString("F1");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
        }

        /// <summary>
        /// True for 2.0 to 2.2 headers of any build, and for 2.3 headers with build 11 or lower.
        /// Examples: 2.2.40 gives true, 2.3.11 true, 2.3.12 false, 2.4.0 false, 3.0.0 false.
        /// </summary>
        private static bool arePanelsToBeReconfigured(BrinotiaProjectDTO projectDTO)
        {
            if (projectDTO.HeaderDTO.VersionMajor != 2 || projectDTO.HeaderDTO.VersionMinor > 3)
                return false;

            if (projectDTO.HeaderDTO.VersionMinor != 3)
                return true;

            return projectDTO.HeaderDTO.VersionBuild <= 11;
        }

        /// <summary>
        /// Both halves require major 2, so this is true exactly for minor 2 or 3; a 2.2 project
        /// also qualifies for panel reconfiguration, so it gets both treatments.
        /// </summary>
        private static bool IsConvertTo23(BrinotiaProjectDTO projectDTO)
        {
            return (projectDTO.HeaderDTO.VersionMajor == 2 && projectDTO.HeaderDTO.VersionMinor >= 2) && 
                (projectDTO.HeaderDTO.VersionMajor == 2 && projectDTO.HeaderDTO.VersionMinor <= 3);
        }
    
        /// <summary>
        /// For each mobile display, asks a TouchIconsMover built from its row and column counts for
        /// one (id, dx, dy) tuple per attached entry and appends it to tupleList.
        /// </summary>
        private void preparePanelsForReconfiguration(BrinotiaProjectDTO projectDTO)
        {
            foreach (var element in projectDTO.RomElementDTOs.Values)
                if (element is BrinotiaMobileDisplayDTO)
                {
                    var mobDisplay = (BrinotiaMobileDisplayDTO)element;
                    var movementParams = new TouchIconsMover(Convert.ToInt16(mobDisplay.RowCount), Convert.ToInt16(mobDisplay.ColumnCount));
                    foreach (KeyValuePair<int, int> affectedVector in mobDisplay.AttachedVeObjectIds)
                    {
                        // The dictionary key goes through Convert.ToInt16, which throws
                        // OverflowException outside the short range; the value, the attached
                        // object id, is passed as an int.
                        Tuple<int, Int16, Int16> moveToPositionInfo = movementParams.preparePositionInformationForObjectID(Convert.ToInt16(affectedVector.Key), affectedVector.Value);
                        tupleList.Add(moveToPositionInfo);
                    }
                }
        }

        /// <summary>
        /// One pass over all vector elements that applies whichever of the 2.2 fixes, the 2.3
        /// rename and the panel offsets the flags select, in that order per element.
        /// </summary>
        private void ConvertTo(BrinotiaProjectDTO projectDTO)
        {
            // Replace any VEs without behaviors.
            foreach (var element in projectDTO.RomElementDTOs.Values)
                if (element is BrinotiaVectorElementDTO)
                {
                    var ve = (BrinotiaVectorElementDTO) element;

                    if (isProjectToBeConvertedTo22)
                    {
                        if (ve.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.HVACProtocol &&
                        ve.StandardRomObjectPropertiesDTO.Class == 10 && ve.StandardRomObjectPropertiesDTO.Preset == 0)
                            ve.StandardRomObjectPropertiesDTO.Preset = 1;

                        if (ve.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.MiscellaneousProtocol &&
                           ve.StandardRomObjectPropertiesDTO.Class == 555)
                        {
                            try
                            {
                                var memCell =
                                    ve.MemCells.Where(a => a.CellName == "ForecastDays").First();
                                double cellValue = Convert.ToDouble(memCell.CellValue) - 1;
                                memCell.CellValue = cellValue.ToString("F1");
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Class 837 elements are skipped by the validation branch of
                    // FindInvalidVectorElements, so their Class here is still the one read from
                    // the project.
                    if (isProjectToBeConvertedTo23)
                    {
                        if (ve.StandardRomObjectPropertiesDTO.Protocol == VEProtocol.ConstantsProtocol &&
                            ve.StandardRomObjectPropertiesDTO.Class == 837)
                            ve.VEFileName = "samplehold";
                    }

                    // Without panel reconfiguration, the rest of the loop body is skipped for this
                    // element.
                    if (!reconfigPanels)
                    {
                        continue;
                    }
                    // Every matching tuple is applied, so offsets add up when an id occurs more
                    // than once. Example: tuple (12, 3, -1) moves element 12 from (100, 50) to
                    // (103, 49).
                    foreach (Tuple<int, Int16, Int16> mover in tupleList)
                    {
                        if (mover.Item1.Equals(ve.StandardRomObjectPropertiesDTO.ObjectId))
                        {
                            ve.StandardRomObjectPropertiesDTO.PosX += mover.Item2;
                            ve.StandardRomObjectPropertiesDTO.PosY += mover.Item3;
                        }
                    }
                }
        }

        /// <summary>
        /// Linear scan of RemovedVectorElements by ObjectId; it needs FindInvalidVectorElements to
        /// have run so the list is not null.
        /// </summary>
        private bool IsElementInListToBeRemoved(BrinotiaRomElementDTOBase element)
        {
            foreach (var removedVectorElement in RemovedVectorElements)
                if (element.StandardRomObjectPropertiesDTO.ObjectId == removedVectorElement.ObjectId)
                    return true;

            return false;
        }

        /// <summary>
        /// Builds a class 804 constants vector element DTO from a fresh clone of the library
        /// properties, with the given id and the parent of the reference element. It is placed 500
        /// units per offset step from that element. Example: reference at (1000, 2000) with offsets
        /// (-1, 2) gives (500, 3000).
        /// </summary>
        private BrinotiaVectorElementDTO GetNOP(int objectId, BrinotiaVectorElementDTO element, int offsetX, int offsetY)
        {
            VEInVDProperties vePropertiesInVD = new VEInVDProperties();
            VectorElementsManager.Key key = new VectorElementsManager.Key(804, VEProtocol.ConstantsProtocol);
            vePropertiesInVD.AttachVEProperties(VectorElementsManager.GetVEPropertiesCloneForTypeNumber(key));
            vePropertiesInVD.VERelativePath =
                VectorElementsManager.GetResourceDescriptorForTypeNumber(key).Path;
            vePropertiesInVD.TranslateX = element.StandardRomObjectPropertiesDTO.PosX + 500 * (offsetX);
            vePropertiesInVD.TranslateY = element.StandardRomObjectPropertiesDTO.PosY + 500 * (offsetY);
            vePropertiesInVD.StandardROMObjectProperties.ParentId = element.StandardRomObjectPropertiesDTO.ParentId;
            vePropertiesInVD.StandardROMObjectProperties.ObjectId = objectId;
            return VectorElementMapper.ToDTO(vePropertiesInVD, null);
        }

        /// <summary>
        /// Builds a description display at the reference element's position, parented to it by
        /// ParentId and holding the given text. The nested initializer has no new, so it fills in
        /// the StandardRomObjectPropertiesDTO instance that already exists on the new description.
        /// </summary>
        private BrinotiaVEDescriptionDisplayDTO GetDescription(string text, int objectId, BrinotiaVectorElementDTO element)
        {
            BrinotiaVEDescriptionDisplayDTO description = new BrinotiaVEDescriptionDisplayDTO
                                                           {
                                                               DescriptionText = text,
                                                               StandardRomObjectPropertiesDTO =
                                                                   {
                                                                       Class = Consts.VEDescriptionDisplayVEPropertiesTypeNumber,
                                                                       Protocol = VEProtocol.ConstantsProtocol,
                                                                       PosX =
                                                                           element.StandardRomObjectPropertiesDTO.
                                                                           PosX,
                                                                       PosY =
                                                                           element.StandardRomObjectPropertiesDTO.
                                                                               PosY,
                                                                       ParentId =
                                                                           element.StandardRomObjectPropertiesDTO.
                                                                               ObjectId,
                                                                       ObjectId = objectId
                                                                   }
                                                           };
            return description;
        }

        /// <summary>
        /// Checks each vector element other than class 837 against the library and records the ones
        /// to remove. Valid ones get their preset converted and clamped and their Class and
        /// Protocol overwritten from the library. The loop also raises lastVEId for vector elements
        /// and lastNoVEId for all other elements.
        /// </summary>
        private void FindInvalidVectorElements(BrinotiaProjectDTO projectDTO)
        {
            RemovedVectorElements = new List<RemovedVectorElements>();
            foreach (var element in projectDTO.RomElementDTOs.Values)
                if (element is BrinotiaVectorElementDTO && element.StandardRomObjectPropertiesDTO.Class != 837)
                {
                    // The id is counted before the validity check, so removed elements still push
                    // lastVEId up and placeholder ids cannot collide with them.
                    if(lastVEId < element.StandardRomObjectPropertiesDTO.ObjectId)
                        lastVEId = element.StandardRomObjectPropertiesDTO.ObjectId;

                    var ve = (BrinotiaVectorElementDTO) element;
                    // Invalid means the file name is absent from the library, or it is a 2.0 or
                    // 2.1 project and the element is one of the pairs that conversion drops.
                    if (!VectorElementsManager.IsVEWithFileNamePresent(ve.VEFileName) ||
                        (IsConvertTo22(projectDTO) && IsElementToBeRemovedByConverterTo22(element)))
                    {
                        switch (ve.StandardRomObjectPropertiesDTO.Class)
                        {
                            // Classes 130 and 148 are kept under a fixed file name instead of
                            // being removed; in this pass they skip the preset and class refresh
                            // done for valid elements.
                            case 130:
                                ve.VEFileName = "hskdali3t2x2";
                                break;
                            case 148:
                                if(ve.VEFileName != "rhr3s3")
                                    ve.VEFileName = "rhr3s3";
                                break;
                            default:
                                // Every other invalid element is recorded with its id and class,
                                // and a resource fallback name when its file name is null or
                                // empty.
                                RemovedVectorElements.Add(new RemovedVectorElements
                                {
                                    ElementName = string.IsNullOrEmpty(ve.VEFileName) ? BrinotiaProjectImporter_Res.ElementName_Unknow : ve.VEFileName,
                                    ObjectId = ve.StandardRomObjectPropertiesDTO.ObjectId,
                                    TypeNumber = ve.StandardRomObjectPropertiesDTO.Class
                                });
                                break;
                        }                        
                    }
                    else
                    {
                        ConvertPresets(ve, projectDTO);
                        // CompatMode is set on the object the library returns for this file name.
                        VEProperties veProperties = VectorElementsManager.GetDirectVEPropertiesReferenceForFileName(ve.VEFileName);
                        veProperties.CompatMode = Consts.CompatibilityMode;

                        if (projectDTO.HeaderDTO.VersionMajor == 2 && projectDTO.HeaderDTO.VersionMinor == 3 &&
                            projectDTO.HeaderDTO.VersionBuild >= 12)
                        {
                            // is this rhrsx550?
                            if (ve.StandardRomObjectPropertiesDTO.Class == 550)
                            {
                                // For 2.3 projects of build 12 or later, a class 550 element
                                // lacking OnTimeMotion gets one holding the same value string as
                                // OnTime. Single throws unless exactly one OnTime cell exists, and
                                // nothing here catches it.
                                if (!ve.MemCells.Any(p=>p.CellName.Equals("OnTimeMotion")))
                                {
                                    MemCellDTO onTime = ve.MemCells.Single(p=>p.CellName.Equals("OnTime"));
                                    MemCellDTO onTimeMotion = new MemCellDTO()
                                                                  {
                                                                      CellName = "OnTimeMotion",
                                                                      CellValue = onTime.CellValue
                                                                  };
                                    ve.MemCells.Add(onTimeMotion);
                                }
                            }
                        }
                        
                        // Presets beyond the library's active presets fall back to 0. Example:
                        // with 3 active presets, preset 5 becomes 0 and preset 2 stays.
                        if (ve.StandardRomObjectPropertiesDTO.Preset >= veProperties.ActivePresets.Count())
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 0;
                        }

                        // Later lookups by type number, such as in
                        // RemoveMemCellInVEPropertiesThatPointToInvalidMemCell, use these library
                        // values.
                        ve.StandardRomObjectPropertiesDTO.Class = veProperties.Class;
                        ve.StandardRomObjectPropertiesDTO.Protocol = veProperties.Protocol;
                    }
                }
                else if (element is BrinotiaVectorElementDTO)
                {
                    // Class 837 vector elements only count toward lastVEId.
                    if (lastVEId < element.StandardRomObjectPropertiesDTO.ObjectId)
                        lastVEId = element.StandardRomObjectPropertiesDTO.ObjectId;
                }
                else
                {
                    // No ROM object
                    if (lastNoVEId < element.StandardRomObjectPropertiesDTO.ObjectId)
                        lastNoVEId = element.StandardRomObjectPropertiesDTO.ObjectId;
                }
        }

        // Convert preset for SX801, 802 VE
        // * presets 1..3 become 0
        // * presets 4..7 become 1
        // * presets 8..11 become 2
        private void ConvertPresets(BrinotiaVectorElementDTO ve, BrinotiaProjectDTO projectDTO)
        {
            // Runs only for 2.3 headers and 2.4 headers with revision below 47; it tests
            // VersionRevision, unlike the other checks, which use VersionBuild. Preset 0 and
            // presets of 12 or more stay unchanged.
            switch (ve.StandardRomObjectPropertiesDTO.Class)
            {
                case 802:
                    // Only for broadcast project file
                    if (projectDTO.HeaderDTO.VersionMajor == 2 &&
                        ((projectDTO.HeaderDTO.VersionMinor == 4 && projectDTO.HeaderDTO.VersionRevision < 47) ||
                         projectDTO.HeaderDTO.VersionMinor == 3))
                    {
                        if (ve.StandardRomObjectPropertiesDTO.Preset > 0 && ve.StandardRomObjectPropertiesDTO.Preset < 4)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 0;
                        }
                        else if (ve.StandardRomObjectPropertiesDTO.Preset > 3 && ve.StandardRomObjectPropertiesDTO.Preset < 8)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 1;
                        }
                        else if (ve.StandardRomObjectPropertiesDTO.Preset > 7 && ve.StandardRomObjectPropertiesDTO.Preset < 12)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 2;
                        }
                    }
                    break;
                // The version if has no braces, but the whole if / else if chain is its single
                // statement, so class 801 behaves like class 802.
                case 801:
                    // Only for broadcast project file
                    if (projectDTO.HeaderDTO.VersionMajor == 2 &&
                        ((projectDTO.HeaderDTO.VersionMinor == 4 && projectDTO.HeaderDTO.VersionRevision < 47) ||
                         projectDTO.HeaderDTO.VersionMinor == 3))

                        if (ve.StandardRomObjectPropertiesDTO.Preset > 0 && ve.StandardRomObjectPropertiesDTO.Preset < 4)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 0;
                        }
                        else if (ve.StandardRomObjectPropertiesDTO.Preset > 3 && ve.StandardRomObjectPropertiesDTO.Preset < 8)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 1;
                        }
                        else if (ve.StandardRomObjectPropertiesDTO.Preset > 7 && ve.StandardRomObjectPropertiesDTO.Preset < 12)
                        {
                            ve.StandardRomObjectPropertiesDTO.Preset = 2;
                        }
                    break;
            }
        }

        /// <summary>
        /// Deletes each recorded element by its object id key; run only after connections were
        /// rerouted and before dependents are removed.
        /// </summary>
        private void RemoveInvalidVectorElements(BrinotiaProjectDTO projectDTO)
        {
            foreach (RemovedVectorElements element in RemovedVectorElements)
                projectDTO.RomElementDTOs.Remove(element.ObjectId);
        }

        /// <summary>
        /// Reroutes connections that touch a removed element through new placeholder elements, each
        /// paired with a description naming the lost cell, element and class. New elements are
        /// collected and inserted after the loop, so the collection is not changed while its values
        /// are enumerated. Connections are walked from the end so RemoveAt(i) leaves the lower
        /// indices valid.
        /// </summary>
        private void RemoveConnectionsToInvalidVectorElements(BrinotiaProjectDTO projectDTO)
        {
            var list = new List<BrinotiaRomElementDTOBase>();
            var translationTable = new Dictionary<int, int>();
            foreach (var element in projectDTO.RomElementDTOs.Values)
                if (element is BrinotiaVectorElementDTO) // we can have connection then
                {
                    try
                    {
                        var current = (BrinotiaVectorElementDTO) element;

                        for (int i = current.Connections.Count - 1; i >= 0; i--)
                        {
                            // The cast assumes the target is a vector element; a missing or other
                            // target throws and is caught below.
                            var dest =
                                (BrinotiaVectorElementDTO)
                                projectDTO.RomElementDTOs[current.Connections[i].TargetObjectId];
                            // When the source itself is removed, that check wins even if the
                            // target is removed too.
                            if (IsElementInListToBeRemoved(element))
                            {
                                var connection = current.Connections[i];
                                // Both counters are pre-incremented; with &&, lastNoVEId is not
                                // touched once lastVEId reaches 2048. When either limit is hit,
                                // the connection stays unchanged. Example: lastVEId 300 and
                                // lastNoVEId 2100 give placeholder 301 and description 2101.
                                if (++lastVEId < 2048 && ++lastNoVEId < 4096)
                                {
                                    // The placeholder sits one step left of the source and i steps
                                    // down, so each rerouted connection gets its own row.
                                    var firstNOP = GetNOP(lastVEId, current, -1, i);
                                    var message = String.Format(BrinotiaProjectImporter_Res.PreviousInOutDescription,
                                                                BrinotiaProjectImporter_Res.Input,
                                                                connection.SourceCellName, current.VEFileName,
                                                                current.StandardRomObjectPropertiesDTO.Class);
                                    var description = GetDescription(message, lastNoVEId, firstNOP);
                                    // The same connection object moves to the placeholder with
                                    // source cell "Input". Its target is unchanged, so the
                                    // placeholder now feeds the original destination.
                                    connection.SourceCellName = "Input";
                                    firstNOP.Connections.Add(connection);
                                    list.Add(description);
                                    list.Add(firstNOP);
                                    current.Connections.RemoveAt(i);
                                }
                            }
                            else if (IsElementInListToBeRemoved(dest))
                            {
                                ConnectionDTO connection = current.Connections[i];
                                if (++lastVEId < 2048 && ++lastNoVEId < 4096)
                                {
                                    // Per-target counter for stacking placeholders right of a
                                    // removed target. Example: three connections into removed
                                    // element 40 get indices 0, 1 and 2, that is Y offsets of 0,
                                    // 500 and 1000.
                                    int index = 0;
                                    if (translationTable.TryGetValue(dest.StandardRomObjectPropertiesDTO.ObjectId, out index))
                                        translationTable[dest.StandardRomObjectPropertiesDTO.ObjectId] = ++index;
                                    else 
                                        translationTable.Add(dest.StandardRomObjectPropertiesDTO.ObjectId, 0);

                                    var secondNOP = GetNOP(lastVEId, dest, 1, index);
                                    var message = String.Format(BrinotiaProjectImporter_Res.PreviousInOutDescription,
                                                                BrinotiaProjectImporter_Res.Output,
                                                                connection.TargetCellName, dest.VEFileName,
                                                                dest.StandardRomObjectPropertiesDTO.Class);
                                    var description = GetDescription(message, lastNoVEId, secondNOP);

                                    list.Add(description);
                                    list.Add(secondNOP);
                                    // The connection stays on its source but now ends at the
                                    // placeholder's "Output" cell.
                                    connection.TargetObjectId = secondNOP.StandardRomObjectPropertiesDTO.ObjectId;
                                    connection.TargetCellName = "Output";
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends processing of this element's remaining connections;
                        // the loop moves on to the next element, and placeholders already
                        // collected are still inserted.
                        e.ToString();
                    }
                }

            foreach (var element in list)
                projectDTO.RomElementDTOs.Add(element.StandardRomObjectPropertiesDTO.ObjectId, element);
        }

        /// <summary>
        /// Collects every element, of any type, whose ParentId equals a removed id, then deletes
        /// them after enumeration. Each element has one ParentId and removed ids are distinct, so
        /// each id is collected at most once. Exceptions are rethrown to the caller.
        /// </summary>
        private void RemoveSpecialVEConnectedToInvalidVectorElements(BrinotiaProjectDTO projectDTO)
        {
            try
            {
                var toBeRemoved = new List<int>();
                foreach (var removedVectorElement in RemovedVectorElements)
                {
                    foreach (var element in projectDTO.RomElementDTOs.Values)
                        if (element.StandardRomObjectPropertiesDTO.ParentId.
                            Equals(removedVectorElement.ObjectId))
                            toBeRemoved.Add(element.StandardRomObjectPropertiesDTO.ObjectId);
                }
                foreach (var id in toBeRemoved)
                    projectDTO.RomElementDTOs.Remove(id);
            }
            catch (Exception e)
            {
                e.ToString();
                throw;
            }
        }

        /// <summary>
        /// Type-filtered variant of the step above: it only collects special VE properties, user
        /// settings displays and description displays whose ParentId is a removed id, then deletes
        /// them after the loop.
        /// </summary>
        private void RemoveSpecialVEConnectedToInvalidVectorElementsOLD(BrinotiaProjectDTO projectDTO)
        {
            var toBeRemoved = new List<int>();
            foreach (RemovedVectorElements removedVectorElement in RemovedVectorElements)
            {
                foreach (BrinotiaRomElementDTOBase element in projectDTO.RomElementDTOs.Values)
                {
                    if (element is BrinotiaSpecialVEPropertiesDTO)
                    {
                        var currentElement = (BrinotiaMemCellInVEPropertiesDTO) element;
                        if (currentElement.StandardRomObjectPropertiesDTO.ParentId.
                            Equals(removedVectorElement.ObjectId))
                            toBeRemoved.Add(currentElement.StandardRomObjectPropertiesDTO.ObjectId);
                    }
                    if (element is BrinotiaUserSettingsDisplayDTO)
                    {
                        var currentElement = (BrinotiaUserSettingsDisplayDTO)element;
                        if (currentElement.StandardRomObjectPropertiesDTO.ParentId.
                            Equals(removedVectorElement.ObjectId))
                            toBeRemoved.Add(currentElement.StandardRomObjectPropertiesDTO.ObjectId);
                    }
                    if (element is BrinotiaVEDescriptionDisplayDTO)
                    {
                        var currentElement = (BrinotiaVEDescriptionDisplayDTO)element;
                        if (currentElement.StandardRomObjectPropertiesDTO.ParentId.
                            Equals(removedVectorElement.ObjectId))
                            toBeRemoved.Add(currentElement.StandardRomObjectPropertiesDTO.ObjectId);
                    }
                }
            }
            foreach (int id in toBeRemoved)
                projectDTO.RomElementDTOs.Remove(id);
        }

        /// <summary>
        /// Mobile displays map a key to an attached object id; entries whose value equals a removed
        /// id are deleted. The keys are copied to a list first, so the dictionary can change inside
        /// the loop.
        /// </summary>
        private void RemovedIdsOfInvalidVectorElementsFromMobileDisplays(BrinotiaProjectDTO projectDto)
        {
            foreach (RemovedVectorElements removedVectorElement in RemovedVectorElements)
                foreach (var element in projectDto.RomElementDTOs.Values)
                    if (element is BrinotiaMobileDisplayDTO)
                    {
                        var currentElement = (BrinotiaMobileDisplayDTO) element;
                        List<int> keys = currentElement.AttachedVeObjectIds.Keys.ToList<int>();
                        for (int i = keys.Count - 1; i >= 0; i--)
                        {
                            int key = keys[i];
                            if (currentElement.AttachedVeObjectIds[key].
                                Equals(removedVectorElement.ObjectId))
                                currentElement.AttachedVeObjectIds.Remove(key);
                        }
                    }
        }

        /// <summary>
        /// Drops stored ROM cells whose name has no match among the library's ROM cells for the
        /// element's file; elementName and elementDesc are always kept. RamMemCells are not
        /// checked.
        /// </summary>
        private void RemoveNonExistentMemCells(BrinotiaProjectDTO projectDto)
        {
            foreach (var element in projectDto.RomElementDTOs.Values)
            {
                if (element is BrinotiaVectorElementDTO)
                {
                    var ve = (BrinotiaVectorElementDTO) element;
                    var vef = VectorElementsManager.GetDirectVEPropertiesReferenceForFileName(ve.VEFileName);
                    for (int i = ve.MemCells.Count - 1; i >= 0; i--)
                        if (!MemCellExists(vef.ROMCells, ve.MemCells[i].CellName))
                        {
                            if (ve.MemCells[i].CellName != "elementName" && ve.MemCells[i].CellName != "elementDesc")
                                ve.MemCells.RemoveAt(i);
                        }
                }
            }
        }

        /// <summary>
        /// Resets to "0" each stored ROM cell whose library cell is linked to at least one
        /// Input-type VSE, matched by cell id. The elementName and elementDesc cells are skipped
        /// because they have no library cell.
        /// </summary>
        private void ClearRomCellsThatAreAttachedToInputVSEs(BrinotiaProjectDTO dto)
        {
            foreach (var element in dto.RomElementDTOs.Values)
                if (element is BrinotiaVectorElementDTO)
                {
                    var veDTO = (BrinotiaVectorElementDTO) element;
                    var ve = VectorElementsManager.GetDirectVEPropertiesReferenceForFileName(veDTO.VEFileName);
                    foreach (var memCell in veDTO.MemCells)
                    {
                        if (memCell.CellName != "elementName" && memCell.CellName != "elementDesc")
                        {
                            MEMCellData realMemCell = ve.GetROMCell(memCell.CellName);
                            var vses =
                                ve.VectorSubElements.Where(
                                    vse => vse.Type == VectorSubElementType.Input && vse.MemCellId.HasValue && vse.MemCellId.Equals(realMemCell.Id));
                            if (vses.Count() > 0)
                                memCell.CellValue = "0";
                        }
                    }
                }
        }

        /// <summary>
        /// Removes incorrect connections.
        /// Some of them might not restore after VEs convert. For instance, connection RampUp -> Light 
        /// becomes RampUp -> RampUpLight. No meated match, remove the connection 
        /// </summary>
        /// <param name="dto"></param>
        private void RemoveConnectionsToInvalidVSEs(BrinotiaProjectDTO dto)
        {
            // Loops backward so RemoveAt keeps lower indices valid. Since && binds tighter than
            // ||, a missing source ROM cell removes any connection, while a missing target RAM
            // cell removes only non-rich ones. Surviving non-rich connections must have exactly
            // one visible matching VSE at each end under that element's preset.
            try
            {
                foreach (var element in dto.RomElementDTOs.Values)
                    if (element is BrinotiaVectorElementDTO)
                    {
                        var veDTO = (BrinotiaVectorElementDTO) element;
                        var ve = VectorElementsManager.GetDirectVEPropertiesReferenceForFileName(veDTO.VEFileName);
                        for (int i = veDTO.Connections.Count - 1; i >= 0; i--)
                        {
                            // Indexer and cast throw when the target is missing or is not a vector
                            // element; the catch below rethrows.
                            var destElementDTO =
                                (BrinotiaVectorElementDTO) dto.RomElementDTOs[veDTO.Connections[i].TargetObjectId];
                            var destVe =
                                VectorElementsManager.GetDirectVEPropertiesReferenceForFileName(destElementDTO.VEFileName);
                            string sourceFieldName = veDTO.Connections[i].SourceCellName;
                            string destFieldName = veDTO.Connections[i].TargetCellName;
                            
                            if (!MemCellExists(ve.ROMCells, sourceFieldName)
                                || !MemCellExists(destVe.RAMCells, destFieldName) && !veDTO.Connections[i].IsRichConnection)
                            {
                                veDTO.Connections.RemoveAt(i);
                                // continue keeps the removed index from being read again by the
                                // VSE check below.
                                continue;
                            }
                            
                            // if only memcells are mapped, we need to ensure that appropriate VSEs exists
                            // check is not performed for new rich format
                            if (!veDTO.Connections[i].IsRichConnection)
                            {
                                MEMCellData sourceCell = ve.GetROMCell(sourceFieldName);
                                MEMCellData destCell = destVe.GetRAMCell(destFieldName);

                                if (!HasExactlyOneMatchingVSE(ve, VectorSubElementType.Input, sourceCell.Id, veDTO.StandardRomObjectPropertiesDTO.Preset) ||
                                   (!HasExactlyOneMatchingVSE(destVe, VectorSubElementType.Output, destCell.Id, destElementDTO.StandardRomObjectPropertiesDTO.Preset)))
                                {
                                    veDTO.Connections.RemoveAt(i);
                                }
                            }
                        }
                    }
            }
            catch (Exception e)
            {
                e.ToString();
                throw;
            }
        }

        /// <summary>
        /// Deletes memory-cell-in-VE-properties elements unless the parent's library definition,
        /// looked up by Class and Protocol, has a displayable RAM cell with that name. A null
        /// definition also removes the element. A missing parent id or a non-vector parent throws
        /// from the lookup or cast.
        /// </summary>
        private void RemoveMemCellInVEPropertiesThatPointToInvalidMemCell(BrinotiaProjectDTO projectDTO)
        {
            var toBeRemoved = new List<int>();
            foreach (var element in projectDTO.RomElementDTOs.Values)
            {
                if (element is BrinotiaMemCellInVEPropertiesDTO)
                {
                    var currentElement = (BrinotiaMemCellInVEPropertiesDTO) element;
                    var ve = (BrinotiaVectorElementDTO)
                             projectDTO.RomElementDTOs[currentElement.StandardRomObjectPropertiesDTO.ParentId];
                    var veProperties =
                        VectorElementsManager.GetDirectVEPropertiesReferenceForTypeNumber(
                            new VectorElementsManager.Key
                                (ve.StandardRomObjectPropertiesDTO.Class, ve.StandardRomObjectPropertiesDTO.Protocol));
                    string memCellName = currentElement.MemCellName;
                    bool memCellFound = false;
                    if (veProperties != null)
                    {
                        foreach (var memCell in veProperties.RAMCells)
                            if (memCell.Name.DefaultPhrase.Equals(memCellName) && memCell.IsDisplayable)
                            {
                                memCellFound = true;
                                break;
                            }
                    }
                    if (!memCellFound)
                        toBeRemoved.Add(currentElement.StandardRomObjectPropertiesDTO.ObjectId);
                }
            }
            foreach (var id in toBeRemoved)
                projectDTO.RomElementDTOs.Remove(id);
        }

        /// <summary>
        /// Gives each element that cannot be written as a ROM object a fresh id from
        /// NoRomObjectIdGenerator, unless its current id is already in the generator's available
        /// pool.
        /// </summary>
        private void UpdateObjectIdsOfNoRomObjects(BrinotiaProjectDTO dto)
        {
            var generator = new NoRomObjectIdGenerator();
            foreach (BrinotiaRomElementDTOBase element in dto.RomElementDTOs.Values)
                if (!CorrelationsManager.IsWritableToRomObject(element))
                    if (generator.AvailableIdsPool.Contains(element.StandardRomObjectPropertiesDTO.ObjectId) == false)
                        element.StandardRomObjectPropertiesDTO.ObjectId = generator.GiveNextAvailableId();
        }

        /// <summary>
        /// Matches on the DefaultPhrase with case-sensitive Equals; SingleOrDefault throws
        /// InvalidOperationException when two library cells share the name.
        /// </summary>
        private bool MemCellExists(IEnumerable<MEMCellData> memCells, string cellName)
        {
            var cell = memCells.Where(b => b.Name.DefaultPhrase.Equals(cellName)).SingleOrDefault();
            return cell != null;
        }

        /// <summary>
        /// Checks that ve has exactly one VSE of requested type and linked to memCellId
        /// and one of this VSEs has a visible change in a active preset
        /// </summary>
        /// <param name="ve">Vector element properties</param>
        /// <param name="vseType">Vse type to search for</param>
        /// <param name="memCellId">Id of the linked memcell</param>
        /// <param name="preset">Active preset index</param>
        /// <returns>True if exactly one VSE matching given parameters were found</returns>
        private bool HasExactlyOneMatchingVSE(VEProperties ve, VectorSubElementType vseType, Int32 memCellId, Int32 preset)
        {
            // Only VSEs of the given type and cell id that are visible in the given preset count.
            // Example: two input VSEs on cell 7 with just one visible gives true; both visible, or
            // neither, gives false.
            var matchingVses = new List<VSEInVEProperties>();

            foreach (var vse in ve.VectorSubElements)
            {
                if (vse.Type == vseType && vse.MemCellId.HasValue && vse.MemCellId.Value.Equals(memCellId))
                {
                    // The preset is indexed only when a VSE matches, so an out-of-range preset
                    // throws only then.
                    var currentPreset = ve.Presets[preset];
                    var change = currentPreset.GetChangeFor(vse.Name);
                    if (change.IsVisible)
                        matchingVses.Add(vse);
                }
            }

            return matchingVses.Count == 1;
        }
    }
}
