namespace VelviBex.Utils
{
    /// <summary>
    /// User32 calls of the canvas (SetCursorPos, GetCursorPos), declared in <see cref="View.Win32"/>.
    /// </summary>
    public class NativeMethods : View.Win32
    {
    }
}
