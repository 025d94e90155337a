namespace VelviBex.ServerManagement.Classes.ServerCommands
{
    /// <summary>
    /// Scripts the board can run; the member name is sent to the board as the script name.
    /// </summary>
    public enum ScriptType
    {
        wificonf
    }
}
