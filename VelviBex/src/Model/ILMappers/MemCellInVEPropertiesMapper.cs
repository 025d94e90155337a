/*
 * Converts the properties of a memory-cell display placed in a vector element to its DTO and back,
 * sharing the common ROM fields through StandardRomObjectPropertiesMapper. The cell is carried
 * only by its name: export reads it from the linked MemCell, and import writes it to MemCellName.
 */
using VelviBex.IL;
using WELLERO.Model;

namespace VelviBex.Model.ILMappers
{
    public static class MemCellInVEPropertiesMapper
    {
        public static BrinotiaMemCellInVEPropertiesDTO ToDTO(MemCellInVEProperties mcinve)
        {
            // MemCell must be non-null here, since its default-language name is read to identify
            // the cell.
            var dto = new BrinotiaMemCellInVEPropertiesDTO
                          {
                              StandardRomObjectPropertiesDTO =
                                  StandardRomObjectPropertiesMapper.ToDTO(mcinve.StandardROMObjectProperties),
                              MemCellName = mcinve.MemCell.Name.DefaultPhrase,
                              MemCellType = mcinve.MemCellType,
                              TextFontSize = mcinve.TextFontSize,
                              TextBeforeValue = mcinve.TextBeforeValue,
                              TextAfterValue = mcinve.TextAfterValue
                          };
            return dto;
        }

        public static void ToRealObject(MemCellInVEProperties mcinve,
                                         BrinotiaMemCellInVEPropertiesDTO mcinveDTO)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(mcinve.StandardROMObjectProperties,
                                                           mcinveDTO.StandardRomObjectPropertiesDTO);
            mcinve.MemCellType = mcinveDTO.MemCellType;
            mcinve.TextFontSize = mcinveDTO.TextFontSize;
            mcinve.TextAfterValue = mcinveDTO.TextAfterValue;
            mcinve.TextBeforeValue = mcinveDTO.TextBeforeValue;
            // Only the name string is set; the MemCell reference itself is not touched by this
            // method.
            mcinve.MemCellName = mcinveDTO.MemCellName;
        }
    }
}
