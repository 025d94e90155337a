/*
 * Carries one device found by a discovery search to the DeviceAdded handlers.
 */
using System;

namespace VelviBex.ProjectManagement.Model.UPnP
{
    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(UPnPDevice device)
        {
            Device = device;
        }

        public UPnPDevice Device { get; }
    }
}
