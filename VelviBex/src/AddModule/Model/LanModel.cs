/*
 * Runs the add-module flow for devices on the RS485 and RS485a protocols, with the state read only
 * from SelectedDevice: selectDevice while it is null, updateDevice once it is set. The
 * select-action, gateway and register steps clear the selection and pass control to HandleNext.
 * The select-device step builds the candidate list and then reports an error, picks the only
 * candidate, or asks the view model to choose. The update step finishes registration.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.View;
using VelviBex.AddModule.ViewModel;
using VelviBex.Utils;
using WELLERO.Helpers;
using WELLERO.Model;
using System.Collections.Generic;
using VelviBex.ViewModel;
using System.Linq;

namespace VelviBex.AddModule.Model
{
    class LanModel : AddModuleModel<Device>
    {
        public const int REGISTERING_TIME = 240;

        public LanModel(VelviBex.ViewModel.MainWorkArea.ProjectViewModel projectViewModel, LanViewModel lvm) : base(projectViewModel, lvm)
        {
            // Each instance starts in the add action, after the base constructor has stored the
            // project and view model.
            Action = AddModuleActions.add;
        }

        #region Overrides

        protected override AddModuleModel<Device>.state PresentState
        {
            get
            {
                if (SelectedDevice != null)
                {
                    return state.updateDevice;
                }
                else
                {
                    return state.selectDevice;
                }
            }
        }

        protected override void HandleSelectAction()
        {
            Continue();
        }

        protected override void HandleSelectGW()
        {
            Continue();
        }

        protected override void HandleSelectDevice()
        {
            SelectDevice();
        }

        protected override void HandleUpdateDevice()
        {
            FinishRegistartion(true);
        }

        protected override void HandleRegister()
        {
            Continue();
        }

        #endregion Overrides

        #region Work

        private void Continue()
        {
            // Clearing the selection first means PresentState reads selectDevice again when
            // HandleNext runs.
            SelectedDevice = null;
            HandleNext();
        }

        private void SelectDevice()
        {
            List<Device> deviceList = GetList();
            // A null or empty list only reports an error, so SelectedDevice keeps whatever value
            // it had.
            if (deviceList == null || deviceList.Count == 0)
            {
                viewModel.SetError(AddModule_Res.ErrorNoDevicesFound);
            }
            else if (deviceList.Count == 1)
            {
                // A single candidate is taken without asking the user.
                SelectedDevice = deviceList[0];
            }
            else
            {
                // The view model gets -1 when there is no previous device or none of the
                // candidates equals it. For example, with three candidates where the second equals
                // PreviousDevice, it gets 1. The loop stops at the first match.
                int selectedDev = -1;
                if (PreviousDevice != null)
                {
                    for (int i = 0; i < deviceList.Count; i++)
                    {
                        if (PreviousDevice.Equals(deviceList[i]))
                        {
                            selectedDev = i;
                            break;
                        }
                    }
                }

                viewModel.SelectDevice(deviceList, selectedDev);
            }
        }

        private List<Device> GetList()
        {
            List<Device> deviceList = new List<Device>();

            // Candidates are gathered from RS485 first and then RS485a, and the two lists are
            // appended.
            int protocol = MemCellHelper.GetProtocolValue(VEProtocol.RS485);

            List<OneVEInPickerViewModel> veInPickerList = OneVEInPickerViewModelFactory.GetVMListForProtocol(projectViewModel.VEPickerViewModel.AddModuleVEs, protocol);     //get VE-class support which use RS485
            foreach (OneVEInPickerViewModel oneVEInPickerVM in veInPickerList)
            {
                // Each picker entry gets a new Device, filled from that entry's VE properties.
                Device newDevice = new Device();
                newDevice.VeInVDFromCloneVE(oneVEInPickerVM.VEProperties);
                deviceList.Add(newDevice);
            }

            protocol = MemCellHelper.GetProtocolValue(VEProtocol.RS485a);

            List<OneVEInPickerViewModel> veInPickerList2 = OneVEInPickerViewModelFactory.GetVMListForProtocol(projectViewModel.VEPickerViewModel.AddModuleVEs, protocol);     //get VE-class support which use RS485a

            foreach (OneVEInPickerViewModel oneVEInPickerVM in veInPickerList2)
            {
                Device newDevice = new Device();
                newDevice.VeInVDFromCloneVE(oneVEInPickerVM.VEProperties);
                deviceList.Add(newDevice);
            }
            // Sorting by ROM class interleaves the two protocols. OrderBy is stable, so when
            // classes are equal the RS485 entries stay ahead of the RS485a entries.
            return deviceList.OrderBy(a => a.veInVDProperties.StandardROMObjectProperties.Class).ToList();
        }

        #endregion Work

        // This method is not applicable in the LAN protocol
        protected override ExecutionStatus Include(NameValuePair nameValuePair)
        {
            // Every call throws, so the base flow must never reach Include for this model.
            throw new NotSupportedException();
        }
    }
}
