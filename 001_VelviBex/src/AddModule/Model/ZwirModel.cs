using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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

        private enum kind { gateway, module, multicast, offline }

        private string actionText;
        private bool formShown;
        private bool deviceUpdated;

        public ZwirModel(ProjectViewModel projectViewModel, ZwirViewModel zvm) : base(projectViewModel, zvm)
        {
        }

        /// <summary>
        /// The radio gateways placed in the project.
        /// </summary>
        public static List<ZwirGateway> FindGateways(CorrelationsManager correlations)
        {
            return ZwirElements(correlations)
                .Where(v => ZwirDevice.WhichType(v.VE) == ZwirDevice.ZwirType.GatewayUSB || ZwirDevice.WhichType(v.VE) == ZwirDevice.ZwirType.GatewayETH)
                .Select(v => new ZwirGateway(v)).ToList();
        }

        /// <summary>
        /// The gateway whose object ID the module (or multicast group) keeps, or null.
        /// </summary>
        public static ZwirGateway FindGatewayForModule(CorrelationsManager correlations, VEInVDProperties module)
        {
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
                if (!ConToPcb.Singleton.IsOpened && actionText == null)
                {
                    SetAction(AddModule_Res.AddOffline);
                }
                if (actionText == null)
                {
                    return state.selectAction;
                }
                if (NeedsGateway && SelectedGateway == null)
                {
                    return state.selectGW;
                }
                if (SelectedDevice == null)
                {
                    return state.selectDevice;
                }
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
                int index = list.FindIndex(g => PreviousGateway != null && g.GatewayID == PreviousGateway.GatewayId);
                viewModel.SelectGW(list, index);
            }
        }

        protected override void HandleSelectDevice()
        {
            SelectedDevice = null;
            deviceUpdated = false;
            formShown = false;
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
            List<ZwirDevice> list = GetLibraryDevices();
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
                int index = PreviousDevice == null ? -1 : list.FindIndex(d => d.SameType(PreviousDevice));
                viewModel.SelectDevice(list, index);
            }
        }

        protected override void HandleUpdateDevice()
        {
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
            viewModel.UpdateDevice(ref device);
            SelectedDevice = device;
        }

        protected override void HandleRegister()
        {
            if (Action == AddModuleActions.add || Kind == kind.multicast)
            {
                FinishRegistartion(false);
                return;
            }

            NameValuePair c = new NameValuePair();
            c.Name = Kind == kind.gateway ? AddModule_Res.IncludeGateway : AddModule_Res.IncludeModule;
            c.Value = INCLUDING_TIME;
            viewModel.Wait(c);

            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(IncludeWork);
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
            doBreak = false;
            return SelectedDevice.Include(c);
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
            return devices.OrderBy(d => d.ClassID).ToList();
        }

        /// <summary>
        /// Gives a module or multicast group the project gateway chosen in the wizard.
        /// </summary>
        private void AttachGateway(ZwirDevice device)
        {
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
