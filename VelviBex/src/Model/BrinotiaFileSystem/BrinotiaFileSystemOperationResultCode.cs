namespace VelviBex.Model.BrinotiaFileSystem
{
    /// <summary>
    /// Результат операции с файловой системой прибора
    /// </summary>
    /// <remarks>
    /// The controller answers each block with its code in the first reply byte; any nonzero value
    /// is its own error code and is kept as it is. Timeout is set on this side when no reply came.
    /// </remarks>
    public enum BrinotiaFileSystemOperationResultCode
    {
        Timeout = -1,
        Ok = 0
    }
}
