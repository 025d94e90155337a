namespace VelviBex.ViewModel
{
    /// <summary>
    /// Sections of the drawing's context menu; each key of <see cref="IContextMenuViewModel.Commands"/> is one section.
    /// </summary>
    public enum ContextMenuCommandType
    {
        EditRAMCells,
        EditROMCells,
        DisplayROMCells,
        DisplayRAMCells,
        Presets,
        MemCellInVEProperties,
        GoToFloorMemCellsConnection,
        ProgramRFM,
        IncludeZWIR,
        IncludeEnOcean,
        Delete,
        UserSettingsDisplay,
        VEDescriptionDisplay,
        VEDescriptionDisplayConfigure,
        MobileDisplayConfigure,
        AddToGroup
    }
}
