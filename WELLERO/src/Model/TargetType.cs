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
        To,
        /// <summary>
        /// A time that stays after (TimeMax) or before (TimeMin) the linked cell's time.
        /// </summary>
        TimeMax,
        TimeMin
    }
}
