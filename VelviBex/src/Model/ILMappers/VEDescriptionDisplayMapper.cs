/*
 * Maps a description display element's common ROM properties, description text and user visibility
 * flag to a DTO, and writes the same three groups back onto an existing element.
 */
using VelviBex.IL;
using VelviBex.Utils;
using WELLERO.Model;
using PropertiesOfVisuals = WELLERO.PropertiesOfVisuals;

namespace VelviBex.Model.ILMappers
{
    public static class VEDescriptionDisplayMapper
    {
        public static BrinotiaVEDescriptionDisplayDTO ToDTO(VEDescriptionDisplayVEProperties vedesc)
        {
            var dto = new BrinotiaVEDescriptionDisplayDTO
            {
                StandardRomObjectPropertiesDTO =
                    StandardRomObjectPropertiesMapper.ToDTO(vedesc.StandardROMObjectProperties),
                DescriptionText = vedesc.DescriptionText,
                VisibleForUser = vedesc.VisibleForUser
            };
            return dto;
        }

        public static void ToRealObject(VEDescriptionDisplayVEProperties veDesc,
                                         BrinotiaVEDescriptionDisplayDTO veDescDTO)
        {
            StandardRomObjectPropertiesMapper.ToRealObject(veDesc.StandardROMObjectProperties,
                                                           veDescDTO.StandardRomObjectPropertiesDTO);
            // The text and flag are assigned after the common properties, which are updated in
            // place on the element's existing StandardROMObjectProperties.
            veDesc.DescriptionText = veDescDTO.DescriptionText;
            veDesc.VisibleForUser = veDescDTO.VisibleForUser;
        }
    }
}
