namespace VelviBex.CommonData
{
    /// <summary>
    /// Length unit of a project; the value is the byte written to the ROM header.
    /// </summary>
    public enum LengthUnits
    {
        Meters = 0,
        Feet = 1
    }
}
