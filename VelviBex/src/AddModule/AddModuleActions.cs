namespace VelviBex.AddModule
{
    /// <summary>
    /// What the add-module wizard does with a device: place it without the board (add), join a
    /// new one to the board (register), put a new device in an existing element's place (replace)
    /// or take it off the board (unregister).
    /// </summary>
    public enum AddModuleActions
    {
        add,
        register,
        replace,
        unregister
    }
}
