/*
 * Maps a user-settings display element, which carries nothing beyond the common ROM properties, so
 * both directions only delegate to StandardRomObjectPropertiesMapper.
 */
using VelviBex.IL;
using WELLERO.Model;

namespace VelviBex.Model.ILMappers
{
    public static class UserSettingsDisplayMapper
    {
        public static BrinotiaUserSettingsDisplayDTO ToDTO(UserSettingsDisplayVEProperties usd)
        {
            var dto = new BrinotiaUserSettingsDisplayDTO
                          {
                              StandardRomObjectPropertiesDTO =
                                  StandardRomObjectPropertiesMapper.ToDTO(usd.StandardROMObjectProperties),
                          };
            return dto;
        }

        public static void ToRealObject(UserSettingsDisplayVEProperties usd,
                                         BrinotiaUserSettingsDisplayDTO usdDTO)
        {
            // The existing properties object is updated in place, so its identity is kept.
            StandardRomObjectPropertiesMapper.ToRealObject(usd.StandardROMObjectProperties,
                                                           usdDTO.StandardRomObjectPropertiesDTO);
        }
    }
}
