/*
 * Floor record for ROM export: name and remote-control visibility flag.
 */
namespace VelviBex.IL
{
    public class BrinotiaFloorDTO : BrinotiaRomElementDTOBase
    {
        public string Name { get; set; }

        public bool IsVisibleOnRemoteControl { get; set; }
    }
}
