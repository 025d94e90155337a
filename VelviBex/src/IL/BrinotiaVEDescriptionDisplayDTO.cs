/*
 * Carries a description text and a flag for whether the user sees it.
 */
namespace VelviBex.IL{
  public class BrinotiaVEDescriptionDisplayDTO : BrinotiaSpecialVEPropertiesDTO{
    public string DescriptionText { get; set; }
    public bool VisibleForUser { get; set; }
  }
}
