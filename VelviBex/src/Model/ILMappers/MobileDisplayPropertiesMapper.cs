/*
 * Maps a mobile display's common properties, description, grid size, per-cell descriptions and
 * attached vector elements into a DTO. It restores all of these except the attached elements onto
 * an existing object. Cell descriptions travel as a sparse dictionary keyed by cell index, and
 * attached elements as their ObjectIds under the keys the display uses for them.
 */
using System.Collections.Generic;
using VelviBex.IL;
using WELLERO.Model;

namespace VelviBex.Model.ILMappers
{
    public static class MobileDisplayPropertiesMapper
    {
        public static BrinotiaMobileDisplayDTO ToDTO(MobileDisplayProperties mobileDisplayProperties)
        {
            var dto = new BrinotiaMobileDisplayDTO
                          {
                              StandardRomObjectPropertiesDTO =
                                  StandardRomObjectPropertiesMapper.ToDTO(
                                      mobileDisplayProperties.StandardROMObjectProperties),
                              DescriptionText = mobileDisplayProperties.Description,
                              RowCount = mobileDisplayProperties.RowCount,
                              ColumnCount = mobileDisplayProperties.ColumnCount
                          };
            dto.CellDescriptions = new Dictionary<int, string>();
            // Empty or null descriptions are skipped, so with CellCount 4 and text only in cells 0
            // and 2 the dictionary holds keys 0 and 2.
            for (int i = 0; i < mobileDisplayProperties.CellCount; i++)
            {
                string cellDescription = mobileDisplayProperties.GetCellDescription(i);
                if (!string.IsNullOrEmpty(cellDescription))
                {
                    dto.CellDescriptions.Add(i, cellDescription);
                }
            }
            dto.AttachedVeObjectIds = new Dictionary<int, int>();
            foreach (var ve in mobileDisplayProperties.AttachedVeProperties)
            {
                // The indexer is used, so a repeated key keeps the last ObjectId instead of
                // throwing.
                dto.AttachedVeObjectIds[ve.Key] = ve.Value.StandardROMObjectProperties.ObjectId;
            }
            return dto;
        }

        public static void ToRealObject(MobileDisplayProperties mobileDisplayProperties,
                                              BrinotiaMobileDisplayDTO mobileDisplayDto)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(mobileDisplayProperties.StandardROMObjectProperties,
                                                           mobileDisplayDto.StandardRomObjectPropertiesDTO);
            mobileDisplayProperties.Description = mobileDisplayDto.DescriptionText;
            mobileDisplayProperties.RowCount = mobileDisplayDto.RowCount;
            mobileDisplayProperties.ColumnCount = mobileDisplayDto.ColumnCount;

            // Only cells present in the dictionary are updated; cells left out during export keep
            // whatever description the target object already has.
            foreach (int id in mobileDisplayDto.CellDescriptions.Keys)
            {
                mobileDisplayProperties.UpdateCellDescription(id,
                                                                mobileDisplayDto.CellDescriptions
                                                                    [id]);
            }
        }
    }
}
