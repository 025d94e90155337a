/*
 * Builds the serialisable project object for a home drawing. The ROM header is cloned from the
 * drawing, and the library version bytes and security settings are copied from its view model.
 * Each object registered in the correlations manager is then handed to the mapper for its type and
 * stored under its ObjectId. The static per-type mappers in this folder do the field copying.
 * VectorElementMapper also receives the correlations so it can resolve connections between
 * elements.
 */
using VelviBex.IL;
using WELLERO.Model;

namespace VelviBex.Model.ILMappers
{
    public static class BrinotiaProjectMapper 
    {
        public static BrinotiaProjectDTO HomeDrawingToBrinotiaProjectDTO(HomeDrawing homeDrawing, CorrelationsManager correlations)
        {
            var brinotiaProject = new BrinotiaProjectDTO();
            brinotiaProject.HeaderDTO = homeDrawing.HomeDrawingRomHeader.CloneAsBrinotiaRomHeaderDTO();
            // The three version bytes are overwritten only when Version is set; otherwise the
            // values cloned from the ROM header stay.
            if (homeDrawing.HomeDrawingViewModel.Version != null)
            {
                brinotiaProject.HeaderDTO.VersionMajor = (byte) homeDrawing.HomeDrawingViewModel.LibraryVersion.Major;
                brinotiaProject.HeaderDTO.VersionMinor = (byte) homeDrawing.HomeDrawingViewModel.LibraryVersion.Minor;
                brinotiaProject.HeaderDTO.VersionBuild = (byte) homeDrawing.HomeDrawingViewModel.LibraryVersion.Build;
            } 
            brinotiaProject.Security = homeDrawing.HomeDrawingViewModel.Security;
            // Objects whose type matches none of the checks below are left out of the project. The
            // DTO key is the object's own ObjectId taken from its properties, not the correlations
            // key realId.
            foreach (int realId in correlations.IdsToReferences.Keys)
            {
                IRomObject obj = correlations.IdsToReferences[realId];
                int objectId = obj.StandardROMObjectProperties.ObjectId;
                if (obj is Floor)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, FloorMapper.ToDTO((Floor) obj));
                }
                if (obj is Room)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, RoomMapper.ToDTO((Room) obj));
                }
                if (obj is MemCellInVEProperties)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, MemCellInVEPropertiesMapper.ToDTO((MemCellInVEProperties) obj));
                }
                if (obj is UserSettingsDisplayVEProperties)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, UserSettingsDisplayMapper.ToDTO((UserSettingsDisplayVEProperties) obj));
                }
                if (obj is VEDescriptionDisplayVEProperties)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, VEDescriptionDisplayMapper.ToDTO((VEDescriptionDisplayVEProperties)obj));
                }
                if (obj is MobileDisplayProperties)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, MobileDisplayPropertiesMapper.ToDTO((MobileDisplayProperties)obj));
                }
                if (obj is VEInVDProperties)
                {
                    brinotiaProject.RomElementDTOs.Add(objectId, VectorElementMapper.ToDTO((VEInVDProperties) obj, correlations));
                }
            }
            return brinotiaProject;
        }
    }
}
