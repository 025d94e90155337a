namespace VelviBex.ViewModel.Tools
{
    /// <summary>
    /// Edit tools a home drawing can start with or switch to.
    /// </summary>
    public enum EditToolTypes
    {
        Pointer,
        PointerForRemoteControl,
        RoomCreator,
        RoomEditer,
        RoomDeleter,
        AdjustSchematicImage,
        MobileDisplayCreator,
        MobileDisplayEditer,
        MobileDisplayDeleter
    }
}
