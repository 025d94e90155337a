/*
 * Runs the add wizard for EnOcean devices, starting in register mode. Register and replace run
 * Include on a worker; it sends the expected RORG to the board and waits for an inclusion status
 * carrying the device ID and RORG. A newly registered device then goes to the template list,
 * filtered by the learned RORG. Once a device with valid data is selected, the updateDevice step
 * finishes it. An ID already in the project is rejected unless it belongs to the device being
 * replaced. Offline add, forced when the board connection is closed, picks from all non-gateway
 * EnOcean templates.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using VelviBex.AddModule.DataObjects;
using WELLERO.Model;
using VelviBex.Utils;
using VelviBex.AddModule.View;
using VelviBex.Model;
using WELLERO.Helpers;
using VelviBex.ViewModel;
using VelviBex.ViewModel.MainWorkArea;
using VelviBex.AddModule.ViewModel;

namespace VelviBex.AddModule.Model
{
    class EnOceanModel : AddModuleModel<EnOceanDevice>
    {
        // Second 
        public const int REGISTERING_TIME = 20;

        public EnOceanModel(ProjectViewModel projectViewModel, EnOceanViewModel enOvm) : base(projectViewModel, enOvm)
        {
            Action = AddModuleActions.register;
        }

        /// <summary>
        /// Like BrinotiaModel, the getter forces offline add while the board connection is closed.
        /// A selected device whose data is valid moves to updateDevice; for example, after the only
        /// matching template is auto-selected, the next HandleNext finishes the registration.
        /// </summary>
        protected override state PresentState
        {   
            get
            {
                if (!ConToPcb.Singleton.IsOpened)                       // Disable Settings
                {
                    Action = AddModuleActions.add;
                }

                if (Action == AddModuleActions.add && SelectedDevice == null)
                {
                    return state.selectDevice;
                }
                else if (SelectedDevice != null && SelectedDevice.IsDataValid())
                {
                    return state.updateDevice;
                }
                return state.register;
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

        /// <summary>
        /// Reached through HandlePrev from updateDevice as well; with register or replace that
        /// starts a new inclusion instead of showing the list.
        /// </summary>
        protected override void HandleSelectDevice()
        {
            switch (Action)
            {
                case AddModuleActions.register:
                case AddModuleActions.replace:
                    Register();
                    break;

                case AddModuleActions.add:
                    SelectDevice();
                    break;
            }
        }

        /// <summary>
        /// Going forward finishes with registered true; going back clears the selection through
        /// Continue.
        /// </summary>
        protected override void HandleUpdateDevice()
        {
            if (forward)
            {
                FinishRegistartion(true);
            }
            else
            {
                Continue();
            }
        }

        protected override void HandleRegister()
        {
            switch (Action)
            {
                case AddModuleActions.register:
                case AddModuleActions.replace:
                    Register();
                    break;

                case AddModuleActions.add:
                    FinishRegistartion(false);
                    break;
            }
        }

        /// <summary>
        /// Same routing as BrinotiaModel: going back from add switches to register unless the board
        /// connection is closed.
        /// </summary>
        private void Continue()
        {
            SelectedDevice = null;

            if (!forward && Action == AddModuleActions.add)
            {
                Action = AddModuleActions.register;
            }
            if (!ConToPcb.Singleton.IsOpened)                               // Disable Settings
            {
                Action = AddModuleActions.add;
            }
            HandleNext();
        }

        /// <summary>
        /// With no templates an error is shown. One template is taken or cleared depending on
        /// direction, and more open the list page with the previous device preselected.
        /// </summary>
        private void SelectDevice()
        {
            List<EnOceanDevice> list = GetList();
            if (list == null || list.Count == 0)                        // No devices connected, report comm error
            {
                viewModel.SetError(AddModule_Res.ErrorNoDevicesFound); 
            }
            else if (list.Count == 1)                                   // It could be hidden but that's ok
            {
                if (forward)
                {
                    SelectedDevice = list[0];
                    HandleNext();
                }
                else
                {
                    SelectedDevice = null;
                    HandlePrev();
                }
            }
            else                                                        // Display select device page 
            {
                int index = -1; // No previous
                if (PreviousDevice != null)                         // Second un-succesful try select previous
                {
                    for (int i = 0; i < list.Count; ++i)            // Search in new list by the same object as in the old list
                    {
                        if (PreviousDevice.Equals(list[i]))
                        {
                            index = i;
                            break;
                        }
                    }
                }
                viewModel.SelectDevice(list, index);
            }
        }

        private void Register()
        {
            NameValuePair c = new NameValuePair();
            c.Name = AddModule_Res.EnOceanInclude;
            c.Value = REGISTERING_TIME;
            viewModel.Wait(c);

            // Replace reuses the old device, so its RORG, if set, must match the reply. Register
            // starts from a new device.
            switch (Action)
            {
                case AddModuleActions.replace:
                    SelectedDevice = PreviousDevice;
                    break;

                case AddModuleActions.register:
                    SelectedDevice = new EnOceanDevice();
                    break;
            }
            
            worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(IncludeWork);
            worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                if (args.Error == null && status.Success)
                {
                    if (!doBreak)
                    {
                        // Rejects an ID already in the project unless it is the ID of the device
                        // being replaced, so reinserting the same hardware through replace is
                        // allowed.
                        if (IsOnProject(SelectedDevice) && (PreviousDevice == null || SelectedDevice.ID !=  EnOceanDevice.GetEnOceanID(PreviousDevice.veInVDProperties.VE)))
                        {
                            viewModel.SetError(AddModule_Res.ErrorDuplicate);
                        }
                        else
                        {
                            Registered();
                            Media.PlaySuccessSound();
                        }
                    }
                }
                else
                {
                    viewModel.SetError(args.Error != null ? args.Error.Message : status.ErrorMessage);
                }
            };

            worker.RunWorkerAsync(c);
        }

        /// <summary>
        /// After register, the included device goes on to template selection; after replace, it is
        /// finished directly.
        /// </summary>
        private void Registered()
        {
            switch (Action)
            {
                case AddModuleActions.register:
                    SelectDevice();
                    break;
                case AddModuleActions.replace:
                    FinishRegistartion(true);
                    break;
            }
        }

        bool IsOnProject(EnOceanDevice item)
        {
            List<EnOceanDevice> list = new List<EnOceanDevice>();
            // Matches non-gateway EnOcean VEs among the project's references whose EnOcean ID
            // equals the included device's ID.
            VEInVDProperties vm = projectViewModel.HomeDrawingViewModel.Correlations.IdsToReferences.Values.OfType<VEInVDProperties>().Cast<VEInVDProperties>().Where(v => v != null && v.StandardROMObjectProperties.Protocol == VEProtocol.EnOceanGeneric.ToString() && !RomHelper.VEIsGateway(v) && EnOceanDevice.GetEnOceanID(v.VE) == item.ID)
                .FirstOrDefault();

            if(vm != null)
            {    
                return true;
            }
            return false;
        }
        

        private List<EnOceanDevice> GetList()
        {
            int p = MemCellHelper.GetProtocolValue(VEProtocol.EnOceanGeneric);
            List<OneVEInPickerViewModel> list = OneVEInPickerViewModelFactory.GetVMListForProtocol(projectViewModel.VEPickerViewModel.AddModuleVEs, p);

            List<EnOceanDevice> devices = new List<EnOceanDevice>();

            foreach (OneVEInPickerViewModel vm in list)
            {
                // Each candidate is built from the current selection before the template is cloned
                // into it. With no selection, all templates are kept; after inclusion, only those
                // whose EnOcean type equals the learned RORG are kept.
                EnOceanDevice d = new EnOceanDevice(SelectedDevice);
                d.VeInVDFromCloneVE(vm.VEProperties);
                if (!RomHelper.VEIsGateway(d.veInVDProperties) && (SelectedDevice == null || EnOceanDevice.GetEnOceanType(vm.VEProperties) == SelectedDevice.RORG))
                {
                   devices.Add(d);
                }
            }

            return devices.OrderBy(a => a.veInVDProperties.StandardROMObjectProperties.Class).ToList();
        }

        protected override ExecutionStatus Include(NameValuePair c)
        {
            ExecutionStatus es = new ExecutionStatus();
            try
            {
                // Sends the current RORG; Include treats a RORG of 0 as accepting any type the
                // device reports.
                SendInclusion(SelectedDevice.RORG);

                byte[] retData = null;
                doBreak = false;
                // Waits c.Value seconds, 20 with REGISTERING_TIME.
                es.Success = WaitForInclusionStatus(out retData, TimeSpan.FromSeconds(c.Value), ref doBreak);
                if (!es.Success)
                {
                    es.ErrorMessage = AddModule_Res.ErrorTimeoutDuringWaitingForPCBConfirmation;
                }
                else
                {
                    // The status byte is checked before the length. A non-zero status is appended
                    // to the error text, so status 5 reads as
                    // "<ErrorPCBReturnedInvalidStatusCode>5".
                    if (retData[0] != (byte)0)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidStatusCode + retData[0];
                    }
                    else if (retData.Length != 6)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidDataStructure;
                    }
                    else
                    {
                        // A RORG that is already known must match byte 5 of the reply.
                        if (SelectedDevice.RORG > 0 && SelectedDevice.RORG != retData[5])            // RORG Dropped down
                        {
                            es.Success = false;
                            es.ErrorMessage = AddModule_Res.ErrorDeviceTypeDoesNotMatch;
                        }
                        else
                        {
                            // Bytes 1 to 4 hold the device ID, read with BitConverter; byte 5
                            // holds the RORG.
                            SelectedDevice.ID = BitConverter.ToUInt32(retData, 1);
                            SelectedDevice.RORG = retData[5];
                        }
                    }
                }
            }
            catch (System.IO.IOException)
            {
                es.Success = false;
                es.ErrorMessage = AddModule_Res.ErrorConToPCB;
            }
            catch (Exception e)
            {
                es.Success = false;
                es.ErrorMessage = e.Message;
            }
            // A cancel is reported as success, so the completion handler shows no error and,
            // seeing doBreak, does nothing further.
            if (doBreak)
            {
                es.Success = true;          // return sucess
            }
            return es;
        }

        private void SendInclusion(byte rorg)
        {
            // The inclusion request is one byte: the RORG.
            ConToPcb.Singleton.SendEnOceanInclusion(new byte[] { rorg });
        }

        private bool WaitForInclusionStatus(out byte[] retData, TimeSpan timeout, ref bool doBreak)
        {
            retData = null;
            // Returns early if doBreak is set during the wait.
            return ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.EnOceanInclusionStatus, timeout, out retData, ref doBreak);
        }
    }
}
