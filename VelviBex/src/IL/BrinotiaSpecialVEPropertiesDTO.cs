/*
 * Adds no members to its base type; the description display DTO derives from it.
 */
namespace VelviBex.IL
{
  public class BrinotiaSpecialVEPropertiesDTO : BrinotiaRomElementDTOBase
  {
  }
}
