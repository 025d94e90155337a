/*
 * Base for ROM element records; the constructor gives each one its own standard-properties object,
 * so it starts non-null.
 */
using VelviBex.ServerManagement;

namespace VelviBex.IL
{
    public abstract class BrinotiaRomElementDTOBase
    {
        protected BrinotiaRomElementDTOBase()
        {
            StandardRomObjectPropertiesDTO = new StandardRomObjectPropertiesDTO();
        }

        public StandardRomObjectPropertiesDTO StandardRomObjectPropertiesDTO { get; set; }
    }
}
