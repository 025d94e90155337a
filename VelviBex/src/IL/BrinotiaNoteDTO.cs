/*
 * Pairs a note's text with a date kept as a plain string.
 */
namespace VelviBex.IL
{
  public class BrinotiaNoteDTO
  {
    public string Date { get; set; }
    public string Text { get; set; }
  }
}
