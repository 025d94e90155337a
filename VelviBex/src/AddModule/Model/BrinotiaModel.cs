/*
 * Runs the add wizard for Brinotia devices. Init reserves a one-byte object id: the replaced
 * device's id, or the next free id from the project's RFM generator. If the mediator later reports
 * that the wizard closed without adding, the id goes back to the pool. PresentState reduces the
 * wizard to two steps: pick a device template for offline add, or register. Register and Replace
 * run Include on a worker. Include performs a two-reply SetNetDevice exchange with the board: the
 * first reply grants a wait time, and the second gives the final status and class id. Offline add
 * clones a picker template and finishes without the board.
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
using VelviBex.Mediator;

namespace VelviBex.AddModule.Model
{
    /// <summary>
    /// Implements IColleague so the mediator can deliver "DragAndDropFinished" to it.
    /// </summary>
    class BrinotiaModel : AddModuleModel<BrinotiaDevice>, IColleague
    {
        // Second 
        const int REGISTERING_TIME = 30 * 8;

        public BrinotiaModel(ProjectViewModel projectViewModel, BrinotiaViewModel hvm) : base(projectViewModel, hvm)
        {
            
            // Registration stays in place only until the first "DragAndDropFinished", which
            // MessageNotification handles and then unregisters.
            VelviBex.Mediator.Mediator.Register(this, "DragAndDropFinished");

        }
        /// <summary>
        /// Zero means no id is reserved yet; it is a byte because it goes into the first byte of
        /// the SetNetDevice payload.
        /// </summary>
        byte objectId = 0;
        /// <summary>
        /// Assigns the id only once per model, so later calls keep the reservation. Replace reuses
        /// the old device's id so the new hardware takes its place. Register and add draw a fresh
        /// id, and any other action leaves it at 0.
        /// </summary>
        public override void Init()
        {
            if (objectId == 0)
            {
                switch (Action)
                {
                    case AddModuleActions.replace:
                        objectId = (byte)PreviousDevice.veInVDProperties.StandardROMObjectProperties.ObjectId;
                    break;

                    case AddModuleActions.register:
                    case AddModuleActions.add:
                        // Get Object id
                        objectId = (byte)projectViewModel.HomeDrawingViewModel.Correlations.GetRFMObjectIdGenerator().GiveNextAvailableId();
                        break;
                }
            }
        }

        /// <summary>
        /// A false argument means the wizard closed without adding. Only ids drawn from the
        /// generator, for register or add, are returned; a replace id still belongs to the existing
        /// device. The model unregisters in both cases so later messages do not touch this id.
        /// </summary>
        public virtual void MessageNotification(string message, Object args)
        {
            switch (message)
            {
                case "DragAndDropFinished":
                    // Remove ID if we closed AddModule and didn't add the BRINOTIA
                    if (!(bool)args)
                    {
                        if (Action == AddModuleActions.register || Action == AddModuleActions.add)
                        {
                            projectViewModel.HomeDrawingViewModel.Correlations.GetRFMObjectIdGenerator().RequestReturnIdToAvailablePool(objectId);
                        }
                    }
                    VelviBex.Mediator.Mediator.UnRegister(this);
                    break;
            }
        }

        /// <summary>
        /// The getter has a side effect: with the board connection closed, Action is forced to add,
        /// since only offline add can work. Only selectDevice and register are ever returned.
        /// HandlePrev therefore reaches HandleSelectGW or HandleUpdateDevice, and both lead to
        /// Continue.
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

                return state.register;
            }
        }
        /// <summary>
        /// The action and gateway pages do not apply to Brinotia, so both lead straight to
        /// Continue.
        /// </summary>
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
            SelectDevices();
        }

        /// <summary>
        /// With no templates an error is shown. With exactly one, moving forward selects it and
        /// moves on, and moving back clears it and steps back, so a one-item page is never shown.
        /// With more, the list page opens.
        /// </summary>
        private void SelectDevices()
        {
            
            List<BrinotiaDevice> list = GetOfflineList();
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
                    selectedDevice = null;
                    HandlePrev();
                }
            }
            else                                                        // Display select device page 
            {
                // -1 tells the view to preselect nothing.
                int index = -1;                                         // No previous
                if (PreviousDevice != null)                         // Second un-succesful try select previous
                {
                    for (int i = 0; i < list.Count; ++i)            // Search in new list by the same object as in the old list
                    {
                        // Matches the previous device against the freshly built list through the
                        // device's Equals, because the list holds new objects.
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

        protected override void HandleUpdateDevice()
        {
            Continue();
        }

        protected override void HandleRegister()
        {
            switch (Action)
            {
                case AddModuleActions.replace:
                    Replace();
                    break;

                case AddModuleActions.register:
                    Register();
                    break;

                case AddModuleActions.add:
                    // Offline add needs no board exchange and finishes with registered false.
                    FinishRegistartion(false);
                    break;
            }
        }

        /// <summary>
        /// Clears the selection and picks the action for the next pass. Going back from offline add
        /// switches to register, but a closed board connection forces add again. For example, with
        /// forward false, Action add and the board open, Action becomes register, PresentState
        /// returns register, and HandleNext starts Register.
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
        /// Reuses the previous device object, so Include sends its class id along with the object
        /// id taken from it in Init.
        /// </summary>
        private void Replace()
        {
           
            NameValuePair c = new NameValuePair();
            c.Name = AddModule_Res.BrinotiaConnecting;
            c.Value = REGISTERING_TIME;
            viewModel.Wait(c);

            SelectedDevice = PreviousDevice;

            worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(IncludeWork);
            worker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) =>
            {
                // status is read only when DoWork threw nothing. While doBreak is set, success
                // does nothing here, and SetAction's own completion handler does the follow-up.
                if (args.Error == null && status.Success)
                {
                    if (!doBreak)
                    {
                        FinishRegistartion(true);
                        Media.PlaySuccessSound();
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
        /// Starts from a new BrinotiaDevice; the board reports the real class id, which Include
        /// stores before this handler looks up the VE.
        /// </summary>
        private void Register()
        {

            NameValuePair c = new NameValuePair();
            c.Name = AddModule_Res.BrinotiaConnecting;
            c.Value = REGISTERING_TIME;
            viewModel.Wait(c);

            SelectedDevice = new BrinotiaDevice();

            worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(IncludeWork);
            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs args) =>
            {
                if (args.Error == null && status.Success)
                {
                    if (!doBreak)
                    {
                        // find VE
                        OneVEInPickerViewModel vm = OneVEInPickerViewModelFactory.GetVMByProtocolAndClass(projectViewModel.VEPickerViewModel.AddModuleVEs, VEProtocol.BrinotiaGeneric, SelectedDevice.ClassId);
                        if (vm != null)
                        {
                            SelectedDevice.VeInVDFromCloneVE(vm.VEProperties);
                            // Set after cloning so the reserved id overrides whatever the template
                            // carried.
                            SelectedDevice.veInVDProperties.StandardROMObjectProperties.ObjectId = objectId;
                            FinishRegistartion(true);
                            Media.PlaySuccessSound();
                        }
                        else
                        {
                            // Reports the unknown class id to the user, for example "<DeviceId> 17
                            // <ErrorIsNotRecognized>".
                            String s = AddModule_Res.DeviceId + " " + SelectedDevice.ClassId + " " + AddModule_Res.ErrorIsNotRecognized;
                            viewModel.SetError(s);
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
        /// Builds one device per Brinotia picker template, leaves out gateways, gives each the
        /// reserved object id and sorts them by Class.
        /// </summary>
        List<BrinotiaDevice> GetOfflineList()
        {
            int brinotia = MemCellHelper.GetProtocolValue(VEProtocol.BrinotiaGeneric);
            List<OneVEInPickerViewModel> list = OneVEInPickerViewModelFactory.GetVMListForProtocol(projectViewModel.VEPickerViewModel.AddModuleVEs, brinotia);

            List<BrinotiaDevice> devices = new List<BrinotiaDevice>();

            foreach (OneVEInPickerViewModel vm in list)
            {
                BrinotiaDevice d = new BrinotiaDevice();
                d.VeInVDFromCloneVE(vm.VEProperties);
                if (!RomHelper.VEIsGateway(d.veInVDProperties))
                {
                    d.veInVDProperties.StandardROMObjectProperties.ObjectId = objectId;
                    devices.Add(d);
                }
            }

            return devices.OrderBy(a => a.veInVDProperties.StandardROMObjectProperties.Class).ToList();
        }
        
        /// <summary>
        /// cnt counts the protocol steps reached: 1 after the first send, 2 after a valid first
        /// reply, 3 after a valid final reply. The cancel path uses it to tell whether anything was
        /// sent to the board.
        /// </summary>
        protected override ExecutionStatus Include(NameValuePair c)
        {

            int cnt = 0;
            ExecutionStatus es = new ExecutionStatus();
            byte[] retData = null;

            // Clears any earlier cancel so it cannot end this run; SetAction may set it again
            // during the waits below.
            doBreak = false;

            try
            {
                // First message SetNetDevice 
                byte timeout = 0xFF;
                // Caps the timeout byte at 0xFF. For example, 240 is sent as 0xF0, and 255 or more
                // is sent as 0xFF.
                if (c.Value < 0xFF)
                {
                    timeout = (byte)c.Value;
                }
                // The payload is object id, class id and timeout, in that order.
                ConToPcb.Singleton.SendSetNetDevice(new byte[] { objectId, SelectedDevice.ClassId, timeout });
                cnt++;
                // The first reply is waited for up to 30 seconds, through the short overload.
                es.Success = WaitForSetNetDeviceReturn(out retData, ref doBreak);
                if (!es.Success)
                {
                    if (doBreak) es.ErrorMessage = "";
                    else es.ErrorMessage = AddModule_Res.ErrorTimeoutDuringDataPreparation;
                }
                else
                {
                    // A valid first reply has exactly two bytes: the first must be 1 and the
                    // second, the granted wait in seconds, must not be 0.
                    if (retData.Length != 2)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidDataStructure;
                    }
                    else if (retData[0] != (byte)1)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturnedIinvalidWaitState;
                    }
                    else if (retData[1] == (byte)0)
                    {
                        es.Success = false;
                        es.ErrorMessage = AddModule_Res.ErrorPCBReturneIinvalidWaitTime;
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

            if (es.Success)
            {
                cnt++;
                
                // The board's granted wait plus one second. For example, a reply of [1, 60] gives
                // c.Value 61 and a second wait of 71 seconds.
                c.Value = retData[1] + 1; // +1 just for small corection, we can always wait more
                c.Name = AddModule_Res.BrinotiaRegister;
                try
                {
                    retData = null;
                    // The second reply may have one or two bytes. Status 3 and 4 have their own
                    // error messages, any other value but 2 is rejected, and 2 carries the class
                    // id in the second byte.
                    es.Success = WaitForSetNetDeviceReturn(out retData, TimeSpan.FromSeconds(c.Value + 10), ref doBreak);
                    if (!es.Success)
                    {
                        if (doBreak) es.ErrorMessage = "";
                        else es.ErrorMessage = AddModule_Res.ErrorTimeoutDuringWaitingForPCBConfirmation;
                        
                    }
                    else
                    {
                        if (retData.Length != 1 && retData.Length != 2)
                        {
                            es.Success = false;
                            es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidDataStructure;
                        }
                        else if (retData[0] == 3)
                        {
                            es.Success = false;
                            es.ErrorMessage = AddModule_Res.ErrorDeviceWasNotProgrammedInSpecifiedTime;
                        }
                        else if (retData[0] == 4)
                        {
                            es.Success = false;
                            es.ErrorMessage = AddModule_Res.ErrorDeviceTypeDoesNotMatchProgrammedElementType;
                        }
                        else if (retData[0] != 2)
                        {
                            es.Success = false;
                            es.ErrorMessage = AddModule_Res.ErrorPCBReturnedInvalidStatusCode;
                        }
                        else
                        {
                            // The class id reported by the board replaces the one sent; Register
                            // uses it to find the matching VE.
                            SelectedDevice.ClassId = retData[1];
                            cnt++;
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

            }

            // Runs only after a cancel. If the first message went out, the board gets a one-byte
            // SetNetDevice message and a reply is awaited for CANCELING_TIME seconds. A new local
            // flag is used because doBreak is already set and would end that wait at once.
            if (doBreak)
            {
                try
                {
                    if (cnt > 0)            //Sending data
                    {
                        ConToPcb.Singleton.SendSetNetDevice(new byte[] { 0x03 });
                        bool canceled = false;
                        es.Success = WaitForSetNetDeviceReturn(out retData, TimeSpan.FromSeconds(CANCELING_TIME), ref canceled);
                    }
                    else
                    {
                        // cnt 0 means the first send failed, so the board has nothing to undo.
                        es.Success = true;// return sucess
                    }
                    if (!es.Success)
                    {
                        es.ErrorMessage = AddModule_Res.ErrorCanceledByUser;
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
            }
            return es;
        }
        
        private bool WaitForSetNetDeviceReturn(out byte[] retData, TimeSpan timeout, ref bool doBreak)
        {
            // retData stays null unless an event arrives in time.
            retData = null;

            byte[] data;
            bool x =  ConToPcb.Singleton.WaitForEvent(RecCommandsEvents.SetNetDevice, timeout, out data, ref doBreak);
            if(x)
            {
                retData = data;
            }
            return x;
        }

        /// <summary>
        /// Uses a fixed 30-second timeout.
        /// </summary>
        private bool WaitForSetNetDeviceReturn(out byte[] retData, ref bool doBreak)
        {
            return WaitForSetNetDeviceReturn(out retData, TimeSpan.FromSeconds(30), ref doBreak);
        }
    }
}
