/*
 * Keeps the list of known protocols in the application settings and brings gateways reported by
 * the PCB into the project. UpdateProtocolsAndGateways drives the flow. GetProtocols asks the PCB
 * for its protocols, merges them into the stored XML list and returns that list plus a LAN entry.
 * GetGateways then asks for gateways, and each ZWIR, WLS or LAN gateway is put on the system floor
 * unless the project already holds a matching element. Both PCB replies are ASCII text made of
 * newline-separated lines with tab-separated fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelviBex.ViewModel.MainWorkArea;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using VelviBex.AddModule.View;
using VelviBex.Model;
using WELLERO.Helpers;
using WELLERO.Model;


namespace VelviBex.AddModule.Model
{
    public class BaseAddModuleModel : IRegistrable
    {
        /// <summary>
        /// Shared with derived classes; UpdateProtocolsAndGateways reaches the system floor, the
        /// correlations and the VE picker through it.
        /// </summary>
        protected ProjectViewModel projectViewModel;

        public BaseAddModuleModel(ProjectViewModel p)
        {
            projectViewModel = p;
        }

        /// <summary>
        /// Empty in this class; a hook for derived models to override.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// ZwirViewModel.Init sets this to replace when an existing element is passed in, and
        /// ZwirViewModel's ValidateTab and SelectDevice branch on it.
        /// </summary>
        public AddModuleActions Action
        {
            get;
            set;
        }

        public bool ToSystemFloor
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null in this class, so callers must allow for no element.
        /// </summary>
        public virtual VEInVDProperties VeInVD 
        { 
            get {return null;}
        }

        /// <summary>
        /// Reads an unsigned 32-bit number written in decimal or with a 0x or 0X hex prefix: "0x1A"
        /// gives 26 and "42" gives 42. Malformed or too-large text makes UInt32.Parse throw, and a
        /// null string throws at StartsWith.
        /// </summary>
        public static uint StringToInt(string s)
        {
            if (s.StartsWith("0x") || s.StartsWith("0X"))
            {
                return UInt32.Parse(s.Substring(2), NumberStyles.HexNumber);
            }
            else
            {
                return UInt32.Parse(s);
            }
        }

        /// <summary>
        /// Turns one stored XML entry back into a ProtocolData. The reader prohibits DTDs and has
        /// no resolver. Any failure is written to the console and yields null, which every caller
        /// here treats as an entry to skip.
        /// </summary>
        private ProtocolData DeserializeProtocolDataFromString(string data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProtocolData));
            using (StringReader sr = new StringReader(data))
            {
                try
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(sr, readerSettings))
                    {
                        return (ProtocolData)serializer.Deserialize(reader);
                    }
                }
                catch (Exception e)
                {
                    Console.Write("DeserializeProtocolDataFromString exception " + e.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Produces the XML text kept in settings; carriage returns are stripped so stored entries
        /// use bare line feeds.
        /// </summary>
        private string SerializProtocolDataToString(ProtocolData data)
        {
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                return writer.ToString().Replace("\r", "");
            }
        }

        /// <summary>
        /// Merges protocols into the stored settings list by name. An incoming protocol is appended
        /// only when no readable stored entry has the same name, so an existing entry stays as it
        /// is even if its id differs. A name repeated in protocolsData is stored once, because
        /// later items are also compared against entries appended during this loop. Settings are
        /// saved even when protocolsData is null.
        /// </summary>
        private void UpdateProtocolsInSettings(List<ProtocolData> protocolsData)
        {
            System.Collections.Specialized.StringCollection protocols = Properties.Settings.Default.Protocols;
            if (protocols == null)
            {
                protocols = new System.Collections.Specialized.StringCollection();
            }
            if (protocolsData != null)
            {
                foreach (var p in protocolsData)
                {
                    string serializedProtocolData = SerializProtocolDataToString(p);
                    bool toAdd = true;
                    for (int i = 0; i < protocols.Count; i++)
                    {
                        // A stored entry that does not deserialize gives null here and is
                        // passed over.
                        ProtocolData prot = DeserializeProtocolDataFromString(protocols[i]);
                        if (prot != null && prot.name == p.name)
                        {
                            // defined already
                            toAdd = false;
                            break;
                        }
                    }
                    if (toAdd)
                    {
                        protocols.Add(serializedProtocolData);
                    }
                }
            }
            // Writing the collection back is needed when it was null and a new one was created
            // above.
            Properties.Settings.Default.Protocols = protocols;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Never returns null; entries that fail to deserialize are dropped, so the result may be
        /// empty.
        /// </summary>
        private List<ProtocolData> GetProtocolsFromSettings()
        {
            List<ProtocolData> dataFromSettings = new List<ProtocolData>();
            System.Collections.Specialized.StringCollection protocols = Properties.Settings.Default.Protocols;
            if (protocols != null)
            {
                foreach (string serializedProtocol in protocols)
                {
                    ProtocolData prot = DeserializeProtocolDataFromString(serializedProtocol);
                    if (prot != null)
                    {
                        dataFromSettings.Add(prot);
                    }
                }
            }
            return dataFromSettings;
        }

        /// <summary>
        /// When the connection is open, asks the PCB for its protocol list and waits up to ten
        /// seconds; a successful reply is merged into settings. Whatever the outcome, retData is
        /// then replaced by the whole stored list, so protocols learned earlier stay available. A
        /// LAN entry with id 0x15 is appended to the returned list only and is not stored.
        /// </summary>
        private ExecutionStatus GetProtocols(out List<ProtocolData> retData)
        {
            ExecutionStatus status = new ExecutionStatus();
            retData = null;

            if (ConToPcb.Singleton.IsOpened)
            {
                try
                {
                    ConToPcb.Singleton.SendGetProtocolsInfo();
                    status.Success = WaitForGetProtocols(out retData, TimeSpan.FromSeconds(10));
                }
                catch (IOException)
                {
                    status.Success = false;
                    status.ErrorMessage = AddModule_Res.ErrorConToPCB;
                }
                catch (Exception e)
                {
                    status.Success = false;
                    status.ErrorMessage = e.Message;
                }
            }
            if (status.Success)
            {
                UpdateProtocolsInSettings(retData);
            }
            else
            {
                status.Success = false;
                status.ErrorMessage = AddModule_Res.ErrorTimeoutDuringWaitingForPCBConfirmation;
            }
            // Replaces the PCB reply with the merged list read back from settings.
            retData = GetProtocolsFromSettings();
            if (retData == null) 
            { 
                retData = new List<ProtocolData>(); 
            }

            ProtocolData pLAN = new ProtocolData()
            {
                name = View.AddModule_Res.LAN,
                id = 0x15
            };
            retData.Add(pLAN);

            return status;
        }

        /// <summary>
        /// Returns false only when no reply event arrives within the timeout. Once a reply arrives
        /// it returns true, even if no line could be parsed.
        /// </summary>
        private bool WaitForGetProtocols(out List<ProtocolData> retData, TimeSpan timeout)
        {
            retData = null;
            byte[] reply;
            // The event payload comes back in reply; on timeout, retData stays null.
            bool success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.GetProtocolsInfo, timeout, out reply);
            if (!success)
            {
                return false;
            }

            // Concert bytes returned by getProtocolsInfo command to strings and add empty string at the end
            string[] protocolsData = System.Text.Encoding.ASCII.GetString(reply).Split('\n');
            retData = new List<ProtocolData>();
            // for each protocol split resulting string into two strings by the '\t' character
            foreach (string x in protocolsData)
            {
                // Each line is "hexId\tname": "0A\tZWIR" gives id 10 and name ZWIR. A line that
                // fails, such as the empty one after the last newline or one with a single field,
                // throws inside the try and is skipped; extra fields are ignored.
                string[] res = x.Split('\t');
                // convert substrings into protocol data
                try
                {
                    ProtocolData data = new ProtocolData()
                    {
                        id = Convert.ToUInt16(res[0], 16),
                        name = res[1]
                    };
                    retData.Add(data);
                }
                catch (Exception)
                {
                }

            }
            return true;
        }

        /// <summary>
        /// Sends the gateway request without checking IsOpened. An IOException becomes the
        /// connection error message, and any other exception gives its own message; otherwise the
        /// status from WaitForGetGateways replaces the initial one.
        /// </summary>
        private ExecutionStatus GetGateways(out List<GatewayData> retData)
        {
            ExecutionStatus status = new ExecutionStatus();
            retData = null;

            {
                try
                {
                    ConToPcb.Singleton.SendGetGatewaysInfo();
                    status = WaitForGetGateways(out retData, TimeSpan.FromSeconds(10));
                }
                catch (IOException)
                {
                    status.Success = false;
                    status.ErrorMessage = AddModule_Res.ErrorConToPCB;
                }
                catch (Exception e)
                {
                    status.Success = false;
                    status.ErrorMessage = e.Message;
                }
            }

            return status;
        }

        /// <summary>
        /// There are three outcomes. No event within the timeout gives the timeout message, and a
        /// null or empty reply gives the no-gateway message. Otherwise the lines are parsed, and
        /// Success stays true even if every line was skipped.
        /// </summary>
        private ExecutionStatus WaitForGetGateways(out List<GatewayData> retData, TimeSpan timeout)
        {
            ExecutionStatus status = new ExecutionStatus();
            retData = null;
            byte[] reply;
            status.Success = ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.GetGatewaysInfo, timeout, out reply);
            if (!status.Success)
            {
                status.ErrorMessage = AddModule_Res.ErrorTimeoutDuringWaitingForPCBConfirmation;
            }
            else if (reply == null || reply.Length == 0)
            {
                status.ErrorMessage = AddModule_Res.ErrorNoUSBGW;
                status.Success = false;
            }
            else
            {
                // Concert bytes returned by getGatewaysInfo command to strings and add empty string at the end
                string[] gatewaysData = System.Text.Encoding.ASCII.GetString(reply).Split('\n');
                retData = new List<GatewayData>();
                // for each gateway split resulting string into substrings by the '\t' character
                foreach (string x in gatewaysData)
                {
                    string[] res = x.Split('\t');
                    // convert substrings into gateway data
                    try
                    {
                        // Fields are hex protocol id, hex gateway type, protocol name and gateway
                        // id: "0A\t01\tZWIR\tG1" gives ProtocolId 10 and GatewayType 1. Fewer than
                        // four fields or bad hex throws, and the line is skipped.
                        GatewayData data = new GatewayData()
                        {
                            ProtocolId = Convert.ToUInt16(res[0], 16),
                            GatewayType = Convert.ToUInt16(res[1], 16),
                            ProtocolName = res[2],
                            GatewayId = res[3]
                        };
                        retData.Add(data);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return status;
        }

        // this method should be called only when system is loaded
        // it reads protocols, which are already defined in the system and gateways from USB GW
        public void UpdateProtocolsAndGateways()
        {
            // The system floor is checked before anything is added to it, and it is refreshed at
            // the end whatever the outcome.
            projectViewModel.HomeDrawingViewModel.CheckSystemFloor();
            List<GatewayData> gateways;
            List<ProtocolData> protocols;
            // first read protocols, we have to do this here, because gateway is a protocol, so protocol may be not defined in system yet
            var exeStatus = GetProtocols(out protocols);
            // The picker's protocol list is updated even when the PCB request failed, using the
            // stored protocols plus LAN.
            var protocolsVEs = OneVEInPickerViewModelFactory.GetProtocolsVEs(projectViewModel.VEPickerViewModel.AllProtocolsVEs, protocols);
            projectViewModel.VEPickerViewModel.UpdateProtocolsVEs(protocolsVEs);


            // Gateways are requested only after the protocol request succeeded.
            if (exeStatus.Success)
            {
                // then scan for gateways
                exeStatus = GetGateways(out gateways);
                if (exeStatus.Success)
                {
                    // if protocol for defined gateway is already defined, don't do anything
                    // otherwise add new gateway object to project
                    foreach (var gateway in gateways)
                    {
                        // May yield null when the picker has no view model for the protocol; the
                        // WLS/LAN branch checks for that.
                        gateway.ViewModel = projectViewModel.VEPickerViewModel.AddModuleVEs.GetVMGWByProtocol(gateway.ProtocolId);
                        var protocol = MemCellHelper.GetProtocol(gateway.ProtocolId);
                        // Only ZWIR, WLS and LAN gateways are handled; gateways of other protocols
                        // are passed over.
                        switch (protocol)
                        {
                            case VEProtocol.ZWIR:
                                // A ZWIR gateway already in the correlations is left untouched. A
                                // new one is registered and its ROM updated, then it is placed on
                                // the system floor when it has an element.
                                var zwirGW = ZwirModel.FindGateway(projectViewModel.HomeDrawingViewModel.Correlations, gateway);
                                if (zwirGW == null)
                                {
                                    zwirGW = new DataObjects.ZwirGateway(gateway);
                                    zwirGW.Registered(true);
                                    zwirGW.UpdateRom();
                                    if (zwirGW.veInVDProperties != null)
                                    {
                                        projectViewModel.HomeDrawingViewModel.AddToSystemFloor(zwirGW.veInVDProperties, true);
                                    }
                                }
                                break;
                            case VEProtocol.WLS:
                            case VEProtocol.LAN:
                                // For WLS and LAN the match is on protocol and gateway class only,
                                // not on gateway id. Any such element already in the project stops
                                // the reported gateway from being added.
                                var foundGw = projectViewModel.HomeDrawingViewModel.Correlations.IdsToReferences.Values.OfType<VEInVDProperties>().Cast<VEInVDProperties>()
                                    .Where(v => v != null && v.VE.Protocol == protocol && v.VE.Class == OneVEInPickerViewModelFactory.GetGWClassByProtocol(protocol))
                                    .FirstOrDefault();
                                if (foundGw == null)
                                {
                                    VEInVDProperties veInVDProperties = new VEInVDProperties();
                                    // Without a picker view model for the protocol, nothing is
                                    // added.
                                    if (gateway.ViewModel != null)
                                    {
                                        veInVDProperties.AttachVEProperties(gateway.ViewModel.VEProperties.CloneAsVEProperties());
                                        projectViewModel.HomeDrawingViewModel.AddToSystemFloor(veInVDProperties, true);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            projectViewModel.HomeDrawingViewModel.RefreshSystemFloor();
        }
    }
}
