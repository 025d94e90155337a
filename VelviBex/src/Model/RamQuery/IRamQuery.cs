namespace VelviBex.Model.RamQuery
{
    using System;

    /// <summary>
    /// A RAM query executor: polls the controller's RAM and keeps the last image received.
    /// </summary>
    internal interface IRamQuery
    {
        void Start();
        void Stop();
        void Suspend();
        void Continue();
        bool IsSuspended { get; }
        event Action<byte[]> RamReceived;
        byte[] RamVector { get; }
        void ProcessCommand(int command, byte[] data, int count);
        void UpdateCurrentRamVector(int startAddress, byte[] bytes);
        bool RamVectorManuallyUpdated { get; set; }
    }
}
