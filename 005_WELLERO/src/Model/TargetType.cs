namespace WELLERO.Model
{
    /// <summary>
    /// Which bound or endpoint a value targets; None means no target.
    /// </summary>
    public enum TargetType
    {
        Min,
        Max,
        None,
        From,
        To
    }
}
