using VelviBex.IL;
using WELLERO.Helpers;
using WELLERO.Model;
using WELLERO.PropertiesOfVisuals;
using Utils.Localisation;

namespace VelviBex.Model.ILMappers
{
    public static class UserSettingsMapper
    {
        /// <summary>
        ///     Maps user settings from VectorElement to the instance of UserSettingsDTO
        ///     which is a storage of parameters that are changeable by user in the specified project.
        /// </summary>
        /// <param name="correlations">User settings will be taken from these VecorElements</param>
        public static UserSettingsDTO VectorElementsToUserSettingsDTO(CorrelationsManager correlations)
        {
            var userSettingsDto = new UserSettingsDTO();

            foreach (int id in correlations.IdsToReferences.Keys)
            {
                IRomObject obj = correlations.IdsToReferences[id];
                int objectId = obj.StandardROMObjectProperties.ObjectId;
                if (obj is VEInVDProperties)
                {
                    var ve = (VEInVDProperties) obj;
                    // Get the element name
                    string vename = ve.VE.VectorElementName.IsNullOrEmpty()
                                        ? ""
                                        : ve.VE.VectorElementName.DefaultPhrase;
                    var userSettingDto = new UserSettingDTO
                                             {
                                                 ObjectId = objectId,
                                                 VectorElementName = vename
                                             };

                    // Iterate over editable memcells
                    foreach (MEMCellData c in ve.VE.RAMCells)
                    {
                        // Only cells with a value editor count as user-changeable, so cells whose
                        // editor is None are never exported.
                        if (c.MemCellValueEditor != MemCellValueEditorTypes.None)
                        {
                            var memCellDto = new MemCellDTO
                                                 {
                                                     CellName = c.Name.DefaultPhrase,
                                                     CellValue = MemCellHelper.MemCellValueToString(c),
                                                     SubType = c.SubType
                                                 };
                            userSettingDto.Settings.Add(memCellDto);
                        }
                    }

                    //Do not save veSettings for VE, if it does not have anything to save
                    if (userSettingDto.Settings.Count > 0) userSettingsDto.UserSettings.Add(userSettingDto);
                }
            }
            return userSettingsDto;
        }

        /// <summary>
        ///     Assigns values described inside the UserSettingsDTO to real objects - VectorElements.
        /// </summary>
        /// <param name="userSettings">The object is passed that contains the user settings.</param>
        /// <param name="correlations">The loaded scheme. Those who have their ids in the UserSettings will be assigned with the values.</param>
        public static void UserSettingsDTOToVectorElements(UserSettingsDTO userSettings,
                                                            CorrelationsManager correlations)
        {
            // The importer runs before the values are applied, so the per-cell loop below works on
            // the state it leaves.
            new UserSettingsImporter().ImportProject(userSettings, correlations);
            foreach (UserSettingDTO ve in userSettings.UserSettings)
            {
                int id = ve.ObjectId;
                // Every ObjectId in the settings must exist in IdsToReferences and refer to a
                // VEInVDProperties, otherwise the lookup or the cast throws.
                var vEInVd = (VEInVDProperties) correlations.IdsToReferences[id];
                foreach (MemCellDTO cell in ve.Settings)
                {
                    MEMCellData memCell = vEInVd.VE.GetRAMCell(cell.CellName);
                    // SubType is set before parsing so the value string is read with the restored
                    // subtype.
                    memCell.SubType = cell.SubType;
                    MemCellHelper.ParseMemCellValueFromString(cell.CellValue, memCell);
                }
            }
        }
    }
}
