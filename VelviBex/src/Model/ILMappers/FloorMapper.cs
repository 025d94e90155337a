/*
 * Copies a floor's common ROM properties, name and remote-control visibility into a floor DTO and
 * back; ToDTO makes a new DTO, while ToRealObject overwrites those fields on an existing Floor.
 */
using VelviBex.IL;

namespace VelviBex.Model.ILMappers
{
    public static class FloorMapper
    {
        public static BrinotiaFloorDTO ToDTO(Floor floor)
        {
            BrinotiaFloorDTO dto = new BrinotiaFloorDTO
                                    {
                                        StandardRomObjectPropertiesDTO =
                                            StandardRomObjectPropertiesMapper.ToDTO(
                                                floor.StandardROMObjectProperties),
                                        Name = floor.Name,
                                        IsVisibleOnRemoteControl = floor.IsVisibleOnRemoteControl
                                    };
            return dto;
        }

        /// <summary>
        /// Restores in place: the floor's existing StandardROMObjectProperties instance is updated
        /// field by field rather than replaced, so other holders of that instance see the new
        /// values.
        /// </summary>
        public static void ToRealObject(Floor floor, BrinotiaFloorDTO floorDTO)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(floor.StandardROMObjectProperties,
                                                           floorDTO.StandardRomObjectPropertiesDTO);
            floor.Name = floorDTO.Name;
            floor.IsVisibleOnRemoteControl = floorDTO.IsVisibleOnRemoteControl;
        }
    }
}
