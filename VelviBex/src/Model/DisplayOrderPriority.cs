namespace VelviBex.Model
{
    /// <summary>
    /// Drawing order of model visuals: higher values are drawn over lower ones. A room lies
    /// under the room being edited (7), mobile displays (8), vector elements (10) and
    /// connections (20).
    /// </summary>
    public enum DisplayOrderPriority
    {
        Room = 5
    }
}
