/*
 * PresentState works out the current wizard step from fields alone: actionText, Action,
 * SelectedGateway, SelectedDevice and deviceUpdated. Each Handle method clears the fields of its
 * own step and of later steps before showing that step or moving on, so going back reopens a step
 * with nothing chosen. Scans and inclusions run on a BackgroundWorker kept in the inherited worker
 * field, and their completion handlers drop their results once doBreak is set. Project gateways
 * are looked up again from the drawing's correlations on each call rather than held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.View;
using VelviBex.AddModule.ViewModel;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.ViewModel;
using VelviBex.ViewModel.MainWorkArea;
using WELLERO.Helpers;
using WELLERO.Model;

namespace VelviBex.AddModule.Model
{
    /// <summary>
    /// Wizard for radio modules, their gateways and multicast groups. The chosen action decides
    /// the steps: a module or multicast group needs a gateway of the project, a registration or
    /// replacement asks the device's addresses and joins it on the board, adding offline only
    /// places the element.
    /// </summary>
    class ZwirModel : AddModuleModel<ZwirDevice>
    {
        /// <summary>
        /// Seconds the board is given to report the inclusion.
        /// </summary>
        private const int INCLUDING_TIME = 60;

        /// <summary>
        /// Seconds the board scans for gateways or modules.
        /// </summary>
        private const int SCANNING_TIME = 30;

        /// <summary>
        /// Derived from actionText by Kind; Action only tells register, add or replace.
        /// </summary>
        private enum kind { gateway, module, multicast, offline }

        /// <summary>
        /// Resource text of the chosen action. Null means no action is chosen yet, which
        /// PresentState reads as the action step.
        /// </summary>
        private string actionText;
        /// <summary>
        /// Set when HandleUpdateDevice shows the form, so that its next forward call counts the
        /// form as confirmed instead of showing it again.
        /// </summary>
        private bool formShown;
        /// <summary>
        /// True once the form has been confirmed; PresentState stays on the update step until then.
        /// </summary>
        private bool deviceUpdated;

        /// <summary>
        /// The devices the last scan reported; null until the board has been scanned for the
        /// chosen action and gateway.
        /// </summary>
        private List<ZwirDevice> scanned;

        public ZwirModel(ProjectViewModel projectViewModel, ZwirViewModel zvm) : base(projectViewModel, zvm)
        {
        }

        /// <summary>
        /// The radio gateways placed in the project.
        /// </summary>
        public static List<ZwirGateway> FindGateways(CorrelationsManager correlations)
        {
            // An element counts as a gateway when its VE classifies as a USB or Ethernet gateway;
            // each one is wrapped in a new ZwirGateway on every call.
            return ZwirElements(correlations)
                .Where(v => ZwirDevice.WhichType(v.VE) == ZwirDevice.ZwirType.GatewayUSB || ZwirDevice.WhichType(v.VE) == ZwirDevice.ZwirType.GatewayETH)
                .Select(v => new ZwirGateway(v)).ToList();
        }

        /// <summary>
        /// The gateway whose object ID the module (or multicast group) keeps, or null.
        /// </summary>
        public static ZwirGateway FindGatewayForModule(CorrelationsManager correlations, VEInVDProperties module)
        {
            // Matches by object ID, whereas FindGateway matches the gateway ID string.
            int gatewayObjectId = ZwirDevice.GetGwId(module.VE);
            return FindGateways(correlations).FirstOrDefault(g => g.ObjectID == gatewayObjectId);
        }

        /// <summary>
        /// The project's gateway with the given gateway ID ("address%interface"), or null.
        /// </summary>
        public static ZwirGateway FindGateway(CorrelationsManager correlations, GatewayData gateway)
        {
            return FindGateways(correlations).FirstOrDefault(g => g.GatewayID == gateway.GatewayId);
        }

        private static IEnumerable<VEInVDProperties> ZwirElements(CorrelationsManager correlations)
        {
            // Elements without a VE are skipped before their protocol is read.
            return correlations.IdsToReferences.Values.OfType<VEInVDProperties>()
                .Where(v => v.VE != null && v.VE.Protocol == VEProtocol.ZWIR);
        }

        public override void SetAction(string p)
        {
            // Cancelling, or adding offline while the board is being waited for, interrupts the
            // running inclusion.
            if (AddModule_Res.Cancelling.Equals(p) || (worker != null && worker.IsBusy))
            {
                base.SetAction(p);
                return;
            }
            // The text is kept so Kind can tell gateway, module and multicast apart. Any text
            // other than the register, multicast and offline ones maps to replace, the update
            // texts included.
            actionText = p;
            if (AddModule_Res.RegisterGW.Equals(p) || AddModule_Res.RegisterModule.Equals(p))
            {
                Action = AddModuleActions.register;
            }
            else if (AddModule_Res.AddMulticast.Equals(p) || AddModule_Res.AddOffline.Equals(p))
            {
                Action = AddModuleActions.add;
            }
            else
            {
                Action = AddModuleActions.replace;
            }
        }

        private kind Kind
        {
            get
            {
                // Example: UpdateGW gives kind.gateway with Action replace, because SetAction maps
                // it through its last branch. Any text not listed here, null included, gives
                // kind.offline.
                if (AddModule_Res.RegisterGW.Equals(actionText) || AddModule_Res.ReplaceGW.Equals(actionText) || AddModule_Res.UpdateGW.Equals(actionText))
                {
                    return kind.gateway;
                }
                if (AddModule_Res.RegisterModule.Equals(actionText) || AddModule_Res.ReplaceModule.Equals(actionText))
                {
                    return kind.module;
                }
                if (AddModule_Res.AddMulticast.Equals(actionText) || AddModule_Res.ReplaceMulticast.Equals(actionText) || AddModule_Res.UpdateMulticast.Equals(actionText))
                {
                    return kind.multicast;
                }
                return kind.offline;
            }
        }

        private bool NeedsGateway
        {
            get { return Kind == kind.module || Kind == kind.multicast; }
        }

        protected override state PresentState
        {
            get
            {
                // With no open board connection, the wizard skips choosing an action and works as
                // adding offline.
                if (!ConToPcb.Singleton.IsOpened && actionText == null)
                {
                    SetAction(AddModule_Res.AddOffline);
                }
                if (actionText == null)
                {
                    return state.selectAction;
                }
                // An unregister action goes straight to the register step, where HandleRegister
                // finishes it with PreviousDevice.
                if (Action == AddModuleActions.unregister)
                {
                    return state.register;
                }
                if (NeedsGateway && SelectedGateway == null)
                {
                    return state.selectGW;
                }
                if (SelectedDevice == null)
                {
                    return state.selectDevice;
                }
                // Only adding offline skips the form. Registering, replacing, and every multicast
                // action (adding included) need the form confirmed first.
                if ((Action != AddModuleActions.add || Kind == kind.multicast) && !deviceUpdated)
                {
                    return state.updateDevice;
                }
                return state.register;
            }
        }

        protected override void HandleSelectAction()
        {
            SelectedGateway = null;
            SelectedDevice = null;
            deviceUpdated = false;
            scanned = null;
            // Only a non-replace action loses its text; a replace action keeps both actionText and
            // Action.
            if (Action != AddModuleActions.replace)
            {
                actionText = null;
            }
            viewModel.SelectAction();
        }

        protected override void HandleSelectGW()
        {
            SelectedGateway = null;
            SelectedDevice = null;
            deviceUpdated = false;
            scanned = null;
            // Actions without a gateway pass on to action selection.
            if (!NeedsGateway)
            {
                HandleSelectAction();
                return;
            }
            List<ZwirGateway> list = FindGateways(projectViewModel.HomeDrawingViewModel.Correlations);
            if (list.Count == 0)
            {
                viewModel.SetError(AddModule_Res.ErrorNoGWFound);
            }
            else if (list.Count == 1)
            {
                // A single gateway is taken without asking when moving forward. Moving back, the
                // step is passed over to action selection, since there was nothing to pick.
                if (forward)
                {
                    SelectedGateway = ToGatewayData(list[0]);
                    HandleNext();
                }
                else
                {
                    HandleSelectAction();
                }
            }
            else
            {
                // Preselects the gateway used before, or gives -1 when there was none or it is no
                // longer in the project.
                int index = list.FindIndex(g => PreviousGateway != null && g.GatewayID == PreviousGateway.GatewayId);
                viewModel.SelectGW(list, index);
            }
        }

        protected override void HandleSelectDevice()
        {
            SelectedDevice = null;
            deviceUpdated = false;
            formShown = false;
            // A replacement takes the previous device and attaches the chosen gateway to it,
            // instead of offering a list.
            if (Action == AddModuleActions.replace)
            {
                if (forward)
                {
                    SelectedDevice = PreviousDevice;
                    AttachGateway(SelectedDevice);
                    HandleNext();
                }
                else
                {
                    HandlePrev();
                }
                return;
            }
            // Registration scans once per gateway choice. scanned is cleared only when the action
            // or gateway is chosen again, so going back to this step lists the same results
            // without a new scan.
            if (Action == AddModuleActions.register && scanned == null)
            {
                Scan();
                return;
            }
            ShowDevices(Action == AddModuleActions.register ? scanned : GetLibraryDevices());
        }

        /// <summary>
        /// A single device is taken without asking, going forward; going back passes it by.
        /// </summary>
        private void ShowDevices(List<ZwirDevice> list)
        {
            if (list.Count == 0)
            {
                viewModel.SetError(AddModule_Res.ErrorNoDevicesFound);
            }
            else if (list.Count == 1 && forward)
            {
                SelectedDevice = list[0];
                HandleNext();
            }
            else if (list.Count == 1)
            {
                HandlePrev();
            }
            else
            {
                // Preselects the first device of the same type as the previous one, or nothing.
                int index = PreviousDevice == null ? -1 : list.FindIndex(d => d.SameType(PreviousDevice));
                viewModel.SelectDevice(list, index);
            }
        }

        protected override void HandleUpdateDevice()
        {
            // This step is entered twice: first to show the form, then on the forward move after
            // it, which marks the device as updated.
            if (forward && formShown)
            {
                formShown = false;
                deviceUpdated = true;
                HandleNext();
                return;
            }
            formShown = true;
            deviceUpdated = false;
            ZwirDevice device = SelectedDevice;
            // A group's address is made from its object id; a new group takes its id now, and
            // placing it keeps that id.
            if (device is ZwirMulticast && string.IsNullOrEmpty(device.IPv6Address))
            {
                if (device.ObjectID == 0)
                {
                    device.ObjectID = projectViewModel.HomeDrawingViewModel.Correlations.ReserveObjectId(device.veInVDProperties);
                }
                device.IPv6Address = new InclusionZWIRViewModel(device.veInVDProperties, projectViewModel.HomeDrawingViewModel.Correlations).GenerateMulticastAddress();
            }
            // The form may hand back a different device object through ref, so the returned one
            // becomes the selection.
            viewModel.UpdateDevice(ref device);
            SelectedDevice = device;
        }

        protected override void HandleRegister()
        {
            if (Action == AddModuleActions.unregister)
            {
                SelectedDevice = PreviousDevice;
                FinishRegistartion(false);
                return;
            }
            // Adding offline and every multicast action finish without the board. Only registering
            // or replacing a gateway or a module includes it over the board.
            if (Action == AddModuleActions.add || Kind == kind.multicast)
            {
                FinishRegistartion(false);
                return;
            }

            NameValuePair c = new NameValuePair();
            c.Name = Kind == kind.gateway ? AddModule_Res.IncludeGateway : AddModule_Res.IncludeModule;
            // The wait view gets the same pair that the worker receives as its argument.
            c.Value = INCLUDING_TIME;
            viewModel.Wait(c);

            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(IncludeWork);
            // Runs after the work has ended. A set doBreak means the wait was cancelled, and the
            // result is dropped. A failure shows the exception's message, or otherwise the message
            // in status.
            worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if (doBreak)
                {
                    return;
                }
                if (args.Error == null && status.Success)
                {
                    FinishRegistartion(true);
                    Media.PlaySuccessSound();
                }
                else
                {
                    viewModel.SetError(args.Error != null ? args.Error.Message : status.ErrorMessage);
                }
            };
            worker.RunWorkerAsync(c);
        }

        protected override ExecutionStatus Include(NameValuePair c)
        {
            // doBreak is cleared here on the worker thread, whereas Scan clears it before starting
            // its worker.
            doBreak = false;
            return SelectedDevice.Include(c);
        }

        /// <summary>
        /// Asks the board for the gateways, or for the modules behind the chosen gateway, and
        /// lists what it reported once the scan time is over.
        /// </summary>
        private void Scan()
        {
            NameValuePair c = new NameValuePair();
            c.Name = Kind == kind.gateway ? AddModule_Res.ScanningGateways : AddModule_Res.ScanningDevices;
            c.Value = SCANNING_TIME;
            viewModel.Wait(c);

            // A gateway scan needs no gateway. A module scan resolves the chosen GatewayData back
            // to the project's gateway, which supplies its interface and address.
            ZwirGateway gateway = Kind == kind.gateway ? null : FindGateway(projectViewModel.HomeDrawingViewModel.Correlations, SelectedGateway);
            doBreak = false;
            worker = new BackgroundWorker();
            // doBreak is passed by reference, so ScanDevices reads and writes the model's own
            // field.
            worker.DoWork += (object s, DoWorkEventArgs args) => args.Result = ScanDevices(gateway, SCANNING_TIME, ref doBreak);
            worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if (doBreak)
                {
                    return;
                }
                if (args.Error != null)
                {
                    viewModel.SetError(args.Error.Message);
                    return;
                }
                // Each reported device is made from the library element of its class; a class the
                // library lacks is left out.
                scanned = new List<ZwirDevice>();
                foreach (ZwirDevice device in (List<ZwirDevice>)args.Result)
                {
                    OneVEInPickerViewModel vm = OneVEInPickerViewModelFactory.GetVMByProtocolAndClass(projectViewModel.VEPickerViewModel.AddModuleVEs, VEProtocol.ZWIR, device.ClassID);
                    if (vm != null)
                    {
                        device.VeInVDFromCloneVE(vm.VEProperties);
                        scanned.Add(device);
                    }
                }
                ShowDevices(scanned);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Scans for the given seconds: for gateways when gateway is null, else for the modules
        /// behind it. Each report becomes a gateway or a module of that gateway; reports of another
        /// kind or from another interface are left out, and a device reported twice is listed once.
        /// </summary>
        internal static List<ZwirDevice> ScanDevices(ZwirGateway gateway, int seconds, ref bool doBreak)
        {
            RecCommandsEvents report;
            if (gateway == null)
            {
                // (short)(byte)seconds keeps only the low byte and sends it as two bytes in the
                // machine's byte order; for example 30 becomes 30 then 0 on a little-endian
                // machine.
                ConToPcb.Singleton.SendScanGateways(BitConverter.GetBytes((short)(byte)seconds));
                report = RecCommandsEvents.ZwirGatewayReport;
            }
            else
            {
                // Time byte, then the gateway's interface and, behind an Ethernet gateway, its
                // address, each ended by a zero byte.
                bool usb = gateway.WhichType() == ZwirDevice.ZwirType.GatewayUSB;
                byte[] bIF = Encoding.ASCII.GetBytes(gateway.NetworkInterface);
                byte[] bAD = usb ? new byte[0] : Encoding.ASCII.GetBytes(gateway.IPv6Address);
                // Example: a USB gateway with a 4-byte interface name gets 1 + 4 + 1 = 6 bytes. An
                // Ethernet gateway with a 10-byte address adds 11 more, 17 in all. The zero
                // terminators are bytes the array never has written.
                byte[] data = new byte[1 + bIF.Length + 1 + (usb ? 0 : bAD.Length + 1)];
                data[0] = (byte)seconds;
                Buffer.BlockCopy(bIF, 0, data, 1, bIF.Length);
                Buffer.BlockCopy(bAD, 0, data, 1 + bIF.Length + 1, bAD.Length);
                ConToPcb.Singleton.SendScanModules(usb, data);
                report = RecCommandsEvents.ZwirModulesReport;
            }

            var devices = new List<ZwirDevice>();
            // The deadline is kept in TickCount milliseconds, and each wait gets only the time
            // left, floored at zero, so the whole scan is bounded by seconds however many reports
            // arrive. The loop ends when WaitForEvent returns false.
            int end = Environment.TickCount + seconds * 1000;
            byte[] reported;
            while (ConToPcb.Singleton.WaitForEvent(report, TimeSpan.FromMilliseconds(System.Math.Max(0, end - Environment.TickCount)), out reported, ref doBreak))
            {
                ZwirDevice found = new ZwirDevice();
                // Reports that fail to parse are skipped. A duplicate is one with both the same
                // address and the same interface as a device already listed.
                if (!found.Parse(reported) || devices.Any(d => d.IPv6Address == found.IPv6Address && d.NetworkInterface == found.NetworkInterface))
                {
                    continue;
                }
                ZwirDevice.ZwirType type = found.WhichType();
                bool wanted = gateway == null
                    ? type == ZwirDevice.ZwirType.GatewayUSB || type == ZwirDevice.ZwirType.GatewayETH
                    : type == ZwirDevice.ZwirType.Module && found.NetworkInterface == gateway.NetworkInterface;
                if (wanted)
                {
                    // Modules carry the gateway passed in, which is the project's own gateway.
                    devices.Add(gateway == null ? (ZwirDevice)new ZwirGateway(found) : new ZwirModule(found) { gateway = gateway });
                }
            }
            return devices;
        }

        /// <summary>
        /// The radio elements of the library that fit the action, each ready to be placed.
        /// </summary>
        private List<ZwirDevice> GetLibraryDevices()
        {
            int protocol = MemCellHelper.GetProtocolValue(VEProtocol.ZWIR);
            var devices = new List<ZwirDevice>();
            foreach (OneVEInPickerViewModel vm in OneVEInPickerViewModelFactory.GetVMListForProtocol(projectViewModel.VEPickerViewModel.AddModuleVEs, protocol))
            {
                ZwirDevice.ZwirType type = ZwirDevice.WhichType(vm.VEProperties);
                ZwirDevice device;
                // Each library type is kept only for its matching kind; adding offline lists all
                // three types.
                if ((type == ZwirDevice.ZwirType.GatewayUSB || type == ZwirDevice.ZwirType.GatewayETH) && (Kind == kind.gateway || Kind == kind.offline))
                {
                    device = new ZwirGateway();
                }
                else if (type == ZwirDevice.ZwirType.Module && (Kind == kind.module || Kind == kind.offline))
                {
                    device = new ZwirModule();
                }
                else if (type == ZwirDevice.ZwirType.Muticast && (Kind == kind.multicast || Kind == kind.offline))
                {
                    device = new ZwirMulticast(null);
                }
                else
                {
                    continue;
                }
                device.VeInVDFromCloneVE(vm.VEProperties);
                AttachGateway(device);
                devices.Add(device);
            }
            // Devices are listed in class ID order.
            return devices.OrderBy(d => d.ClassID).ToList();
        }

        /// <summary>
        /// Gives a module or multicast group the project gateway chosen in the wizard.
        /// </summary>
        private void AttachGateway(ZwirDevice device)
        {
            // Without a chosen gateway the device is left unchanged. A chosen gateway that is not
            // found in the project attaches null.
            if (SelectedGateway == null)
            {
                return;
            }
            ZwirGateway gateway = FindGateway(projectViewModel.HomeDrawingViewModel.Correlations, SelectedGateway);
            if (device is ZwirModule module)
            {
                module.gateway = gateway;
            }
            else if (device is ZwirMulticast multicast)
            {
                multicast.gateway = gateway;
            }
        }

        /// <summary>
        /// Builds the GatewayData the wizard keeps as its gateway selection, with GatewayType
        /// always 0.
        /// </summary>
        private static GatewayData ToGatewayData(ZwirGateway gateway)
        {
            return new GatewayData
            {
                GatewayId = gateway.GatewayID,
                ProtocolId = MemCellHelper.GetProtocolValue(gateway.veInVDProperties.VE.Protocol),
                ProtocolName = gateway.veInVDProperties.VE.ProtocolName,
                GatewayType = 0
            };
        }
    }
}
