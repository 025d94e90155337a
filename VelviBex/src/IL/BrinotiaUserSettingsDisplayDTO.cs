/*
 * Declares no members, so it carries only what its base type defines.
 */
using WELLERO.Model;

namespace VelviBex.IL
{
    public class BrinotiaUserSettingsDisplayDTO : BrinotiaSpecialVEPropertiesDTO
    {
        
    }
}
