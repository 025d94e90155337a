namespace VelviBex.IL
{
  /// <summary>
  /// Name and phone number of a person in the project header.
  /// </summary>
  public class BrinotiaUserDTO
  {
    public string Name { get; set; }
    public string Number { get; set; }
  }
}
