namespace VelviBex.AddModule.Model
{
    /// <summary>
    /// Marks a model that registers devices on the board.
    /// </summary>
    public interface IRegistrable
    {
    }
}
