namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Cast helper for data contexts: <c>DataContext.As&lt;MEMCellData&gt;()</c>.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Casts the object to T; throws InvalidCastException when it is not a T.
        /// </summary>
        public static T As<T>(this object value)
        {
            return (T)value;
        }
    }
}
