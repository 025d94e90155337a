namespace VelviBex.Model
{
    /// <summary>
    /// Replies and confirmations from the controller that a caller can wait for with
    /// ConToPcb.WaitForEvent or name as the event of a queued CommandHandler.
    /// </summary>
    public enum RecCommandsEvents
    {
        MainEnteredBootloader,
        ComEnteredBootloader,
        FirmwareBlockProgrammed,
        FirmwareProgrammingStarted,
        MainInfo,
        MainName,
        GeoPositionGet,
        GeoPositionSet,
        ProjectInfo,
        RunScript,
        ConnectRequest,
        ConnectAuthKey,
        ChangeConnectionAuthKeyRet,
        GetFlashInfo,
        BlockWriteFinish,
        BrinotiaFileSystemBlockWriteFinish,
        BlockReadFinish,
        BrinotiaFileSystemBlockReadFinish,
        SetNetDevice,
        RamForIdRead,
        GetComInfo,
        GetRouterInfo,
        NetworkInterfacesReport,
        ZwirGatewayInclusionStatus,
        ZwirModuleInclusionStatus,
        ZwirGatewayReport,
        ZwirModulesReport,
        EnOceanInclusionStatus,
        GetProtocolsInfo,
        GetGatewaysInfo
    }
}
