namespace VelviBex.Utils
{
    /// <summary>
    /// Mouse button handed to the edit tools: Main is the left button, Auxiliary the right one.
    /// </summary>
    public enum PointerButtonsEnum
    {
        None,
        Main,
        Auxiliary
    }
}
