/*
 * Runs a step-by-step add-device wizard for one device type D. HandleNext and HandlePrev read
 * PresentState, which subclasses compute, and call the abstract handler for that step. They set
 * `forward` first, so a handler that skips its page knows which way to move on. Steps that talk to
 * the board run Include on a BackgroundWorker through IncludeWork, which stores the result in the
 * shared `status` field for the worker's completion handler to read. SetAction lets the view
 * switch to offline add or cancel, and both set doBreak, which subclasses pass by ref into their
 * board waits so a wait can end early.
 */
using System;
using VelviBex.ViewModel;
using WELLERO.Model;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.AddModule.View;
using System.ComponentModel;
using System.Threading;
using System.Configuration;
using System.Globalization;
using WELLERO.Helpers;
using VelviBex.ViewModel.MainWorkArea;
using VelviBex.AddModule.ViewModel;
using VelviBex.AddModule.DataObjects;
using System.Windows.Forms;
using VelviBex.Mediator;

namespace VelviBex.AddModule.Model
{
    public abstract class AddModuleModel<D> : BaseAddModuleModel where D : Device, new()
    {
        /// <summary>
        /// Seconds shown in the wait dialog while a cancel is in progress; BrinotiaModel also uses it
        /// as the timeout for the board's cancel reply.
        /// </summary>
        protected const int CANCELING_TIME = 5;
        /// <summary>
        /// Receives every page change the model drives: Wait and WaitStop dialogs, SetError, and
        /// the device list from SelectDevice.
        /// </summary>
        protected AddModuleViewModel<D> viewModel;
        /// <summary>
        /// True when the current handler was reached through HandleNext and false through
        /// HandlePrev; handlers that skip a page use it to keep moving the same way.
        /// </summary>
        protected bool forward;
        /// <summary>
        /// Written on the worker thread by IncludeWork and read in RunWorkerCompleted handlers,
        /// which BackgroundWorker raises only after DoWork has returned.
        /// </summary>
        protected ExecutionStatus status;
        
        protected D selectedDevice;
        /// <summary>
        /// Holds the device being replaced, and is used to preselect the same device when the list
        /// page is shown again.
        /// </summary>
        protected D previousDevice;
        
        /// <summary>
        /// Set by SetAction when the user cancels or switches to offline add. Include
        /// implementations clear it when they start and pass it by ref to the board waits;
        /// completion handlers skip finishing while it is true.
        /// </summary>
        protected bool doBreak = false;

        /// <summary>
        /// Holds the most recently started worker; SetAction checks IsBusy on it to defer its
        /// follow-up until the run completes.
        /// </summary>
        protected BackgroundWorker worker;

        protected enum state
        {
            /// <summary>
            /// HandleNext and HandlePrev dispatch only selectAction through register; undefined,
            /// succes and error match no case, so neither method does anything in those states.
            /// </summary>
            undefined, selectAction, selectGW, selectDevice, updateDevice, register, succes, error
        }

        protected abstract void HandleSelectAction();
        protected abstract void HandleSelectGW();
        protected abstract void HandleSelectDevice();
        protected abstract void HandleUpdateDevice();
        protected abstract void HandleRegister();
        protected abstract ExecutionStatus Include(NameValuePair c);

        public AddModuleModel(ProjectViewModel p, AddModuleViewModel<D> vm) : base(p)
        {
            viewModel = vm;
        }

        /// <summary>
        /// Subclasses override this to work the state out from Action and SelectedDevice on each
        /// read instead of storing it.
        /// </summary>
        protected virtual state PresentState { get; set;  }

        public virtual GatewayData SelectedGateway { get; set; }
        public virtual GatewayData PreviousGateway { get; set; }

        public virtual D SelectedDevice {
            get { return selectedDevice; }
            set { selectedDevice = value; }
        }
        public virtual D PreviousDevice
        {
            get { return previousDevice; }
            set { previousDevice = value; }
        }

        /// <summary>
        /// Calls the handler of the step before the current one with forward false, for example
        /// register leads to HandleUpdateDevice. selectAction has no earlier step, so nothing
        /// happens.
        /// </summary>
        public void HandlePrev()
        {
            forward = false;
            switch (PresentState)
            {
                case state.selectAction:
                    
                    break;

                case state.selectGW:
                    HandleSelectAction();
                    break;

                case state.selectDevice:
                    HandleSelectGW();
                    break;

                case state.updateDevice:
                    HandleSelectDevice();
                   break;

                case state.register:
                    HandleUpdateDevice();
                    break;
            }
        }

        /// <summary>
        /// Calls the handler of the current step with forward true. Handlers often change Action or
        /// SelectedDevice and call HandleNext again, so one call can pass through several steps
        /// before a page is shown or a worker starts.
        /// </summary>
        public void HandleNext()
        {
            forward = true;
            switch (PresentState)
            {
                case state.selectAction:
                    HandleSelectAction();
                    break;

                case state.selectGW:
                    HandleSelectGW();
                    break;

                case state.selectDevice:
                    HandleSelectDevice();
                    break;

                case state.updateDevice:
                    HandleUpdateDevice();
                    break;

                case state.register:
                    HandleRegister();
                    break;
            }
        }
        /// <summary>
        /// p is compared with the AddOffline and Cancelling resource strings; any other value does
        /// nothing.
        /// </summary>
        public virtual void SetAction(String p)
        {
            if (AddModule_Res.AddOffline.Equals(p))
            {
                // Cancel worker if wait
                NameValuePair c = new NameValuePair();
                c.Name = AddModule_Res.Cancelling;
                c.Value = CANCELING_TIME;
                viewModel.Wait(c);
                // While a worker is still running, the switch to offline add is queued on its
                // completion. Completion handlers run in the order they were attached, so the
                // subclass handler runs first and sees doBreak set.
                if (worker != null)
                {
                    if (worker.IsBusy)
                    {
                        worker.RunWorkerCompleted += (object sender1, RunWorkerCompletedEventArgs e1) =>
                            {
                                Action = AddModuleActions.add;
                                SelectedDevice = null;
                                HandleNext();
                            };
                    }
                    else
                    {
                        Action = AddModuleActions.add;
                        SelectedDevice = null;
                        HandleNext();
                    }
                }
                else
                {
                    Action = AddModuleActions.add;
                    SelectedDevice = null;
                    HandleNext();
                }
                
                
                // The flag stays set until the next Include call clears it.
                doBreak = true;
            }
            else if (AddModule_Res.Cancelling.Equals(p))
            {
                // Cancel worker if wait
                NameValuePair c = new NameValuePair();
                c.Name = AddModule_Res.Cancelling;
                c.Value = CANCELING_TIME;
                viewModel.Wait(c);
                if (worker != null)
                {
                    if (worker.IsBusy)
                    {
                        // Once the running worker finishes, the cancel wait dialog is replaced by
                        // a CanceledByUser stop message.
                        worker.RunWorkerCompleted += (object sender1, RunWorkerCompletedEventArgs e1) =>
                        {
                            c = new NameValuePair();
                            c.Name = AddModule_Res.CanceledByUser;
                            c.Value = 0;
                            viewModel.WaitStop(c);
                        }; 
                    }
                }
                doBreak = true;
            }
        }

        public override VEInVDProperties VeInVD
        {
            get
            {
                // Null until a device has been chosen.
                if (SelectedDevice != null)
                {
                    return SelectedDevice.veInVDProperties;
                }
                return null;
            }
        }
        /// <summary>
        /// Last step of every wizard path. It marks the device, updates its ROM, sends a gateway to
        /// the system floor and sends "DragAndDropFinished", which BrinotiaModel handles to release
        /// or keep its reserved object id.
        /// </summary>
        protected void FinishRegistartion(bool registered)
        {
            SelectedDevice.Registered(registered);
            SelectedDevice.UpdateRom();
            // A device counts as a gateway either by its type or because its VE properties mark it
            // as one.
            ToSystemFloor = SelectedDevice is ZwirGateway || RomHelper.VEIsGateway(SelectedDevice.veInVDProperties);
            VelviBex.Mediator.Mediator.NotifyColleagues("DragAndDropFinished", true);
        }

        /// <summary>
        /// Runs on the worker thread, which does not take the UI culture. The culture from the
        /// "language" app setting is applied first so resource strings used by Include come out in
        /// that language. BackgroundWorker passes any exception thrown here to the completion
        /// handler as args.Error.
        /// </summary>
        protected void IncludeWork(object o, DoWorkEventArgs args)
        {
            // Set Language
            System.Globalization.CultureInfo language = System.Globalization.CultureInfo.CreateSpecificCulture(ConfigurationManager.AppSettings["language"]);
            System.Windows.Forms.Application.CurrentCulture = language;
            System.Threading.Thread.CurrentThread.CurrentCulture = language;
            System.Threading.Thread.CurrentThread.CurrentUICulture = language;

            // This is the NameValuePair passed to RunWorkerAsync; Include may change its Name and
            // Value.
            NameValuePair c  = (NameValuePair)args.Argument;
            
            status = Include(c);
        }
    }
}
