/*
 * Sends a SetNetDevice request for one vector element through the shared ConToPcb connection and
 * waits for the matching reply event. The outcome is then stored in the element's Tag.
 */
using System;
using VelviBex.Model;
using WELLERO.Model;

namespace VelviBex.ViewModel
{
    public class ProgrammingRFMViewModel : ViewModelBase{
        public ProgrammingRFMViewModel(VEInVDProperties ve)
        {
            VE = ve;
        }

        public void SendSetNetDevice()
        {
            int objectNumber = VE.StandardROMObjectProperties.ObjectId;
            int objectClass = VE.StandardROMObjectProperties.Class;
            // Each value is cast to a byte, which in an unchecked context keeps only its low 8
            // bits, so an id of 300 is sent as 44.
            byte[] rom = { (byte)objectNumber, (byte)objectClass };
            ConToPcb.Singleton.SendSetNetDevice(rom);
        }

        public bool WaitForSetNetDeviceReturn(out byte[] retData, TimeSpan timeout, ref bool doBreak)
        {
            // retData stays null when the event is not raised within the timeout.
            retData = null;
            byte[] valueOut;
            bool raised = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.SetNetDevice, timeout, out valueOut, ref doBreak);
            if (raised)
            {
                retData = valueOut;//[0] contains the status-cell and the following bytes contains a duplication of the ROM for this VE
            }
            return raised;
        }

        public bool WaitForSetNetDeviceReturn(out byte[] retData, ref bool doBreak)
        {
            // Uses a default wait of 30 seconds.
            return WaitForSetNetDeviceReturn(out retData, TimeSpan.FromSeconds(30), ref doBreak);
        }

        public void UpdateRFMRegisteredStateInVE(bool successful)
        {
            // Stores 1 for success and 0 for failure.
            byte result = successful ? (byte)1 : (byte)0;
            VE.StandardROMObjectProperties.Tag = result;
        }

        private VEInVDProperties VE { get; set; }

    }
}
