namespace ALDADEX.TELBENIA
{
    /// <summary>
    /// The tools of the compose canvas.
    /// </summary>
    public enum TELBENIAEditToolType
    {
        Pointer
    }
}
