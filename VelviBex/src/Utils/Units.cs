namespace VelviBex.Utils
{
    /// <summary>
    /// Physical units Projection converts logical units to.
    /// </summary>
    public enum Units
    {
        Millimetres,
        Centimetres,
        Inches
    }
}
