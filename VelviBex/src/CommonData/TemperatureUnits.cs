namespace VelviBex.CommonData
{
    /// <summary>
    /// Temperature unit of a project; the value is the byte written to the ROM header.
    /// </summary>
    public enum TemperatureUnits
    {
        Celsius = 0,
        Fahrenheit = 1
    }
}
