#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using VelviBex.Model;
using VelviBex.Utils;

#endregion

namespace VelviBex.ViewModel
{
    
    /// <summary>
    /// Description of ScanZWIRViewModel.
    /// </summary>
    public class ScanZWIRViewModel
    {
        private InclusionZWIRViewModel inclusioVM;

        public ScanZWIRViewModel(InclusionZWIRViewModel vm)
        {
            ScanList = new ObservableCollection<DataItem>();
            inclusioVM = vm;
            
        }

        /// <summary>
        /// Zawiera listę elementów do wyświetlenia.
        /// </summary>
        public ObservableCollection<DataItem> ScanList { get; set; }

        public class DataItem
        {
            /// <summary>
            /// Parsuje dane do postaci wyświetlanej na ekranie i w razie znalezienia właściwych danych podmienia wyświetlany obiekt
            /// </summary>
            /// <param name="data">Dane z PCB</param>
            public bool Parse(byte[] data)
            {
                // Anything shorter than 8 bytes cannot hold the 6-byte trailer plus text, so it is
                // rejected before any parsing.
                if (data == null || data.Length < 8)
                {
                    return false;
                }
                // The last 6 bytes are the trailer (VID, CID, version), so only the bytes before
                // them are text, split on NUL.
                string text = Encoding.ASCII.GetString(data, 0, data.Length - 6);
                List<string> splited = new List<string>(text.Split(new string[] { "\0"}, StringSplitOptions.RemoveEmptyEntries));
                // Capacity is checked here, not Count, so the test rests on the list's internal
                // allocation rather than on the number of parts.
                if (splited.Capacity == 2)
                {
                    Interface = splited[0];
                    Address = splited[1];
                }
                else return false;
                // VID and CID are read in the machine's byte order from the two 16-bit slots of
                // the trailer.
                VID = BitConverter.ToUInt16(data, data.Length - 6);
                CID = BitConverter.ToUInt16(data, data.Length - 4);
                // Version is "major.minor" with the last byte as major, e.g. trailer bytes ..., 3,
                // 2 give "2.3".
                Ver = "" + data[data.Length - 1] + "." + data[data.Length - 2];
                return true;
            }
            public string Interface { get; set; }
            public string Address { get; set; }
            public int VID { get; set; }
            public int CID { get; set; }
            public string Ver { get; set; }
        }

        /// <summary>
        /// Wysyła w zależności czasu skanowania
        /// </summary>
        /// <param name="time">Oczekiwanie w sekundach</param>
        internal void SendScanZWIR(int time)
        {
            switch (inclusioVM.WhichType())
            {
                case InclusionZWIRViewModel.ZwirType.GatewayETH:
                    // Time passes through a byte cast first, so only its low 8 bits reach the
                    // two-byte value.
                    ConToPcb.Singleton.SendScanGateways(BitConverter.GetBytes((short)(byte)time));
                    break;
                case InclusionZWIRViewModel.ZwirType.Module:
                    if (inclusioVM.GatewayData.ClassId == Consts.ZWIR_USB_GATEWAY_CLASS_ID)
                    { //pytamy o moduły to pytamy jak w przypadku bramki Eth
                        byte[] bIF = Encoding.ASCII.GetBytes(inclusioVM.GatewayData.Interface);
                        // Payload is time byte, interface bytes, then one zero byte left by the
                        // array's default; e.g. interface "eth0" gives 6 bytes.
                        int len1 = 1 + bIF.Length + 1;
                        byte[] DataToSend = new byte[len1];
                        // Time is cut to one byte, so values above 255 wrap.
                        DataToSend[0] = (byte)time;
                        int position = 1;
                        Buffer.BlockCopy(bIF, 0, DataToSend, position, bIF.Length);
                        ConToPcb.Singleton.SendScanModules(true,DataToSend);
                    }
                    else
                    {
                        byte[] bIF = Encoding.ASCII.GetBytes(inclusioVM.GatewayData.Interface);
                        byte[] bAD = Encoding.ASCII.GetBytes(inclusioVM.GatewayData.Address);
                        // Payload is time byte, interface, zero, address, zero; position skips one
                        // byte so the zero separator from allocation stays between the two
                        // strings.
                        int len1 = 1 + bIF.Length + 1 + bAD.Length + 1;
                        byte[] DataToSend = new byte[len1];
                        DataToSend[0] = (byte)time;
                        int position = 1;
                        Buffer.BlockCopy(bIF, 0, DataToSend, position, bIF.Length);
                        position += bIF.Length + 1;
                        Buffer.BlockCopy(bAD, 0, DataToSend, position, bAD.Length);
                        ConToPcb.Singleton.SendScanModules(false, DataToSend);
                    }
                    break;
            }
        }

        /// <summary>
        /// Czeka na odpowiedź modułu
        /// </summary>
        /// <param name="timeSpan">Przedział czasowy</param>
        /// <returns></returns>
        internal bool WaitForScanGateweysReport(TimeSpan timeSpan)
        {
            byte[] data = null;
            bool result = false;
            switch (inclusioVM.WhichType())
            {
                case InclusionZWIRViewModel.ZwirType.GatewayETH:
                    result = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirGatewayReport, timeSpan, out data);
                    break;
                case InclusionZWIRViewModel.ZwirType.Module:
                    result = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.ZwirModulesReport, timeSpan, out data);
                    break;
            }
            // Parsing runs even when the wait failed; a null buffer makes Parse return false and
            // nothing is added.
            DataItem dataItem = new DataItem();
            if (dataItem.Parse(data) && dataItem.CID == inclusioVM.ClassID)
            {
                // A device already listed under the same address and interface is not added twice.
                if (ScanList.Count(item => item.Address == dataItem.Address && item.Interface == dataItem.Interface) == 0)
                {
                    if(inclusioVM.WhichType() == InclusionZWIRViewModel.ZwirType.Module)
                    {
                        // In module scans only reports from the selected gateway's interface are
                        // kept.
                        if (dataItem.Interface.Equals(inclusioVM.GetGatewayInterface()))
                            ScanList.Add(dataItem);
                    }
                    else
                        ScanList.Add(dataItem);
                }
            }
            return result;
        }

        internal InclusionZWIRViewModel.ZwirType WhichType()
        {
            return inclusioVM.WhichType();
        }
    }
}
