/*
 * Holds one project's export data: a header, ROM elements keyed by object id, user settings and
 * security; the constructor supplies a header and an empty element map.
 */
using Wintellect.PowerCollections;

namespace VelviBex.IL
{
    public class BrinotiaProjectDTO
    {
        public BrinotiaProjectDTO()
        {
            HeaderDTO = new BrinotiaRomHeaderDTO();
            RomElementDTOs = new OrderedDictionary<int, BrinotiaRomElementDTOBase>();
        }

        public BrinotiaRomHeaderDTO HeaderDTO { get; set; }
        public OrderedDictionary<int, BrinotiaRomElementDTOBase> RomElementDTOs { get; set; }
        public UserSettingsDTO UserSettingsDto { get; set; }
        public UsersManagement.Model.Security Security;
    }
}
