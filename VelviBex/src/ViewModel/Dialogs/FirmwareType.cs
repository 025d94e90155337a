namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// Board firmware kinds reported as <see cref="FlashOperationsBaseViewModel.GetFlashInfoData.ServerType"/>.
    /// </summary>
    public enum FirmwareType : byte
    {
        /// <summary>
        /// Firmware that runs ModBus master elements.
        /// </summary>
        ModBusAsix = 3
    }
}
