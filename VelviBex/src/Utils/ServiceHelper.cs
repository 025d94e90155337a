/*
 * Changes a Windows service's start type through the Service Control Manager API via P/Invoke. It
 * opens the local manager with full access, opens the named service with query and change rights,
 * then calls ChangeServiceConfig with every field except the start type marked SERVICE_NO_CHANGE.
 * Failure at any step throws ExternalException; a failed config change includes the Win32 error
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.ComponentModel;

namespace VelviBex.Utils
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Passed for a numeric field, this value tells ChangeServiceConfig to leave that setting
        /// as it is; null strings do the same for string fields.
        /// </summary>
        private const uint SERVICE_NO_CHANGE = 0xffffffff;
        private const uint SERVICE_QUERY_CONFIG = 0x0001;
        private const uint SERVICE_CHANGE_CONFIG = 0x0002;
        private const uint SC_MANAGER_ALL_ACCESS = 983103U;

        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(
            IntPtr hService,
            uint nServiceType,
            uint nStartType,
            uint nErrorControl,
            String lpBinaryPathName,
            String lpLoadOrderGroup,
            IntPtr lpdwTagId,
            [In] char[] lpDependencies,
            String lpServiceStartName,
            String lpPassword,
            String lpDisplayName);

        [DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr OpenService(
        IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        public static void ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {
            // Null machine and database names select the local computer's active services
            // database; all-access rights usually need elevation.
            IntPtr scman = ServiceHelper.OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);

            if (scman == IntPtr.Zero)
            {
                throw new ExternalException("Open Service Manager Error");
            }

            IntPtr service = OpenService(scman, svc.ServiceName, SERVICE_QUERY_CONFIG | SERVICE_CHANGE_CONFIG);

            if (service == IntPtr.Zero)
            {
                throw new ExternalException("Open Service Error");
            }

            // The cast relies on ServiceStartMode values matching Win32 start types, for example
            // Automatic 2, Manual 3 and Disabled 4.
            bool result = ChangeServiceConfig(
                service,
                SERVICE_NO_CHANGE,
                (uint)mode,
                SERVICE_NO_CHANGE,
                null,
                null,
                IntPtr.Zero,
                null,
                null,
                null,
                null);

            if (result == false)
            {
                // Valid only because the import sets SetLastError = true, and it must be read
                // before any other call that could overwrite it.
                int nError = Marshal.GetLastWin32Error();
                Win32Exception win32Exception = new Win32Exception(nError);
                throw new ExternalException("Could not change service start type: "
                    + win32Exception.Message);
            }
        }
    }
}
