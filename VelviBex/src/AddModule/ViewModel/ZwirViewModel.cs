/*
 * Drives the ZWIR add and replace wizard on the add-module view. The model calls SelectAction,
 * SelectGW, SelectDevice, UpdateDevice or Wait to show a tab. Each of these sets waitingState, so
 * HandleNext knows which control holds the user's choice; HandleNext hands that choice to the
 * model and then calls Model.HandleNext. ValidateTab arranges the buttons for whichever tab is
 * showing, and Init prefills the model when an existing element is to be replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using VelviBex.AddModule.Model;
using VelviBex.AddModule.View;
using VelviBex.AddModule.DataObjects;
using VelviBex.ViewModel.MainWorkArea;

using WELLERO.Helpers;
using WELLERO.Model;
using VelviBex.Model;
using VelviBex.ViewModel;
using System.Windows.Media;

namespace VelviBex.AddModule.ViewModel
{
    public class ZwirViewModel : AddModuleViewModel<ZwirDevice>
    {
        private enum modelWaitFor
        { nothing, action, gateway, device, updateDevice }
        /// <summary>
        /// Records which kind of choice the current tab asks for. It starts as nothing, and only
        /// SelectAction, SelectGW, SelectDevice and UpdateDevice change it.
        /// </summary>
        private modelWaitFor waitingState;
        /// <summary>
        /// Remembered so that ValidateTab can re-check the same radio button when the action tab is
        /// shown again.
        /// </summary>
        private RadioButton lastRadioButton;
        private string actionString;

        public ZwirViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView)
            : base(projectViewModel, addModuleView)
        {
            model = new ZwirModel(projectViewModel, this);
        }

        /// <summary>
        /// The button's Content must be a string, otherwise the cast throws. The text reaches the
        /// model only later, through HandleNext in the action state.
        /// </summary>
        public void SetAction(RadioButton rb)
        {
            lastRadioButton = rb;
            actionString = (string)(lastRadioButton.Content);
        }

        /// <summary>
        /// Sets the action text without changing lastRadioButton.
        /// </summary>
        public void SetAction(String p)
        {
            actionString = p;
        }

        /// <summary>
        /// Lists the project's ZWIR gateways as GatewayData with GatewayType 0 and shows the
        /// gatewaysInProject tab. A single gateway is preselected whatever id is; otherwise id
        /// becomes the selected index.
        /// </summary>
        private void PrepareZwirGatewaysInProjectList(List<ZwirGateway> list, int id)
        {
            addModuleView.GatewaysList = new ObservableCollection<GatewayData>();
            foreach (var v in list)
            {
                var g = new GatewayData
                {
                    GatewayId = v.GatewayID,
                    ProtocolId = MemCellHelper.GetProtocolValue(v.veInVDProperties.VE.Protocol),
                    ProtocolName = v.veInVDProperties.VE.ProtocolName,
                    GatewayType = 0
                };

                addModuleView.GatewaysList.Add(g);
            }
            addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.gatewaysInProject;
            addModuleView.gateways.ItemsSource = addModuleView.GatewaysList;
            if (addModuleView.GatewaysList.Count == 1)
            {
                addModuleView.gateways.SelectedIndex = 0;
            }
            else
            {
                addModuleView.gateways.SelectedIndex = id;
            }
        }

        /// <summary>
        /// Each call first resets the buttons to one default layout: next and prev visible, add and
        /// other collapsed, next labelled next, and widths 65. Each case then adjusts only what its
        /// tab needs, so one tab's changes do not carry over to another.
        /// </summary>
        public override void ValidateTab()
        {
            int index = addModuleView.tab.SelectedIndex;
            addModuleView.other.Visibility = Visibility.Collapsed;
            addModuleView.next.Visibility = Visibility.Visible;
            addModuleView.prev.Visibility = Visibility.Visible;
            addModuleView.add.Visibility = Visibility.Collapsed;
            addModuleView.next.Content = AddModule_Res.next;
            addModuleView.add.Width = 65;
            addModuleView.next.Width = 65;

            switch ((AddModuleViewModel<ZwirDevice>.tabs)index)
            {
                case tabs.selectActionZWIR:
                    {
                        // In replace mode the action was already set by Init, so this tab is
                        // passed straight on.
                        if (Model.Action == AddModuleActions.replace) { HandleNext(); }
                        else { 
                            // Returning to this tab restores the remembered choice; the defaults
                            // below apply only when no button was remembered.
                            if (lastRadioButton == addModuleView.radioRegisterModule) { addModuleView.radioRegisterModule.IsChecked = true; }
                            else if (lastRadioButton == addModuleView.radioRegisterGW) { addModuleView.radioRegisterGW.IsChecked = true; }
                            else if (lastRadioButton == addModuleView.radioAddMulticast) { addModuleView.radioAddMulticast.IsChecked = true; }
                            else if (lastRadioButton == addModuleView.radioAddOffline) { addModuleView.radioAddOffline.IsChecked = true; }
                            else
                            {
                                // Without a PCB connection, only adding offline is left enabled:
                                // the other choices are greyed out, offline is checked and the
                                // wizard moves on at once.
                                if (!ConToPcb.Singleton.IsOpened) 
                                { 
                                    addModuleView.radioRegisterModule.IsEnabled = false; 
                                    addModuleView.radioRegisterModule.Foreground = Brushes.Gray;
                                    addModuleView.radioAddMulticast.IsEnabled = false;
                                    addModuleView.radioAddMulticast.Foreground = Brushes.Gray;
                                    addModuleView.radioRegisterGW.IsEnabled = false;
                                    addModuleView.radioRegisterGW.Foreground = Brushes.Gray;
                                    addModuleView.radioAddOffline.IsChecked = true; 
                                    HandleNext();
                                }
                                else 
                                {
                                    // Connected but with no ZWIR gateway in the project: the
                                    // module and multicast choices are disabled and registering a
                                    // gateway is checked.
                                    if (ZwirModel.FindGateways(projectViewModel.HomeDrawingViewModel.Correlations).Count == 0) 
                                    {
                                        addModuleView.radioRegisterModule.IsEnabled = false;
                                        addModuleView.radioRegisterModule.Foreground = Brushes.Gray;
                                        addModuleView.radioAddMulticast.IsEnabled = false;
                                        addModuleView.radioAddMulticast.Foreground = Brushes.Gray;
                                        addModuleView.radioRegisterGW.IsChecked = true; 
                                    }
                                    else { addModuleView.radioRegisterModule.IsChecked = true; }
                                }
                            }
                            addModuleView.next.IsEnabled = true; 
                            addModuleView.prev.Visibility = Visibility.Hidden;}
                    }
                    break;
                case tabs.modulesForProtocol:
                    {
                        // Without a connection the action tab was passed over automatically, so
                        // prev is hidden.
                        if (!ConToPcb.Singleton.IsOpened) { addModuleView.prev.Visibility = Visibility.Hidden; }
                        // Next needs a selected entry; an index of -1 means nothing is selected.
                        addModuleView.next.IsEnabled = addModuleView.modulesForProtocol.SelectedIndex >= 0;
                    }
                    break;
                case tabs.gatewaysInProject:
                    {
                        addModuleView.next.IsEnabled = addModuleView.gateways.SelectedIndex >= 0;
                        // In replace mode the gateway comes from Init and the action tab was
                        // skipped, so prev is hidden.
                        if (Model.Action == AddModuleActions.replace) { addModuleView.prev.Visibility = Visibility.Hidden; }
                    }
                    break;
                case tabs.scanning:
                    {
                        // No buttons show while the scanning control started by Wait runs.
                        addModuleView.next.Visibility = Visibility.Hidden;
                        addModuleView.prev.Visibility = Visibility.Hidden;
                        addModuleView.add.Visibility = Visibility.Hidden;
                        addModuleView.add.Width = 130;
                    }
                    break;
                case tabs.error:
                    {
                        addModuleView.next.Visibility = Visibility.Hidden;
                        // Prev is hidden only for the no-gateway-found error; other errors still
                        // allow going back.
                        if (AddModule_Res.ErrorNoGWFound.Equals(addModuleView.errorText.Text))
                            addModuleView.prev.Visibility = Visibility.Hidden;
                    }
                    break;
                case tabs.devicesZWIR:
                    {
                        addModuleView.next.IsEnabled = addModuleView.ZwirDevices.SelectedIndex >= 0;
                    }
                    break;
                case tabs.registerGayewayZWIR:
                    {
                        // A USB gateway shows the extended panel and no prev button; any other
                        // gateway gets the other button labelled more. In both cases next is
                        // enabled only while the device's data is valid.
                        if (Model.SelectedDevice.WhichType() == ZwirDevice.ZwirType.GatewayUSB)
                        {
                            addModuleView.ZwirGWmore.Visibility = Visibility.Visible;
                            addModuleView.ZwirGWbase.Visibility = Visibility.Collapsed;
                            addModuleView.prev.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            addModuleView.other.Visibility = Visibility.Visible;
                            addModuleView.other.Content = AddModule_Res.more;
                        }
                        addModuleView.next.IsEnabled = Model.SelectedDevice.IsDataValid();
                    }
                    break;
                case tabs.registerModuleZWIR:
                    {
                        // Prev is hidden when the gateway list has no items or fewer than two.
                        if (addModuleView.gateways.Items == null || addModuleView.gateways.Items.Count < 2)
                        {
                            addModuleView.prev.Visibility = Visibility.Hidden;
                        }
                        addModuleView.next.IsEnabled = Model.SelectedDevice.IsDataValid();
                    }
                    break;
            }
        }

        /// <summary>
        /// A null v leaves the model as it is, for a fresh add. Otherwise the action becomes
        /// replace, and the element's ROM class decides the action text, PreviousDevice and
        /// PreviousGateway. The gateway's protocol id comes from the protocol name, and its picker
        /// view model is looked up by that id.
        /// </summary>
        public override void Init(VEInVDProperties v)
        {
            if (v != null)
            {
                ZwirGateway SelectedDeviceGW = null;
                GatewayData SelectedGW = null;
                Model.Action = AddModuleActions.replace;
                switch (ZwirDevice.WhichType(v.StandardROMObjectProperties.Class))
                {
                    // Both gateway cases also set SelectedGateway to the previous gateway; the
                    // module and multicast cases leave it unset.
                    case ZwirDevice.ZwirType.GatewayUSB:
                        Model.SetAction(AddModule_Res.UpdateGW);
                        // For a USB gateway the protocol name is read through the new
                        // ZwirGateway's element rather than directly from v.
                        SelectedDeviceGW = new ZwirGateway(v);
                        SelectedGW = new GatewayData
                        {
                            ProtocolId = MemCellHelper.GetProtocolValue(SelectedDeviceGW.veInVDProperties.VE.ProtocolName),
                            ProtocolName = SelectedDeviceGW.veInVDProperties.VE.ProtocolName,
                            GatewayId = SelectedDeviceGW.GatewayID
                        };
                        SelectedGW.ViewModel = projectViewModel.VEPickerViewModel.AddModuleVEs.GetVMGWByProtocol(SelectedGW.ProtocolId);
                        Model.PreviousDevice = SelectedDeviceGW;
                        Model.PreviousGateway = SelectedGW;
                        Model.SelectedGateway = Model.PreviousGateway;
                        break;
                    case ZwirDevice.ZwirType.GatewayETH:
                        Model.SetAction(AddModule_Res.ReplaceGW);
                        SelectedDeviceGW = new ZwirGateway(v);
                        SelectedGW = new GatewayData
                        {
                            ProtocolId = MemCellHelper.GetProtocolValue(v.VE.ProtocolName),
                            ProtocolName = v.VE.ProtocolName
                        };
                        if (SelectedDeviceGW != null)
                        {
                            SelectedGW.GatewayId = SelectedDeviceGW.GatewayID;
                        }
                        SelectedGW.ViewModel = projectViewModel.VEPickerViewModel.AddModuleVEs.GetVMGWByProtocol(SelectedGW.ProtocolId);
                        Model.PreviousGateway = SelectedGW;
                        Model.PreviousDevice = SelectedDeviceGW;
                        Model.SelectedGateway = Model.PreviousGateway;
                        break;
                    case ZwirDevice.ZwirType.Module:
                        Model.SetAction(AddModule_Res.ReplaceModule);
                        // The gateway is looked up in the project. When none is found, the
                        // GatewayData has no gateway id and the module is built with a null
                        // gateway.
                        var GW = ZwirModel.FindGatewayForModule(projectViewModel.HomeDrawingViewModel.Correlations, v);
                        SelectedGW = new GatewayData
                        {
                            ProtocolId = MemCellHelper.GetProtocolValue(v.VE.ProtocolName),
                            ProtocolName = v.VE.ProtocolName
                        };
                        if (GW != null)
                        {
                            SelectedGW.GatewayId = GW.GatewayID;
                        }
                        SelectedGW.ViewModel = projectViewModel.VEPickerViewModel.AddModuleVEs.GetVMGWByProtocol(SelectedGW.ProtocolId);
                        Model.PreviousGateway = SelectedGW;
                        Model.PreviousDevice = new ZwirModule(v, GW);
                        break;
                    case ZwirDevice.ZwirType.Muticast:
                        Model.SetAction(AddModule_Res.ReplaceMulticast);
                        var gw = ZwirModel.FindGatewayForModule(projectViewModel.HomeDrawingViewModel.Correlations, v);
                        SelectedGW = new GatewayData
                        {
                            ProtocolId = MemCellHelper.GetProtocolValue(v.VE.ProtocolName),
                            ProtocolName = v.VE.ProtocolName
                        };
                        if (gw != null)
                        {
                            SelectedGW.GatewayId = gw.GatewayID;
                        }
                        SelectedGW.ViewModel = projectViewModel.VEPickerViewModel.AddModuleVEs.GetVMGWByProtocol(SelectedGW.ProtocolId);
                        Model.PreviousGateway = SelectedGW;
                        // A multicast receives its gateway through the gateway property rather
                        // than the constructor.
                        Model.PreviousDevice = new ZwirMulticast(v)
                        {
                            gateway = gw
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the choice that matches waitingState and then always calls Model.HandleNext. In
        /// the nothing and updateDevice states, only the model call happens.
        /// </summary>
        public override void HandleNext()
        {
            switch (waitingState)
            {
                case modelWaitFor.action:
                    {
                        Model.SetAction(actionString);
                    }
                    break;
                case modelWaitFor.gateway:
                    {
                        // SelectedItem is null when nothing is selected, and the model then gets a
                        // null gateway.
                        Model.SelectedGateway = (GatewayData)addModuleView.gateways.SelectedItem;
                    }
                    break;
                case modelWaitFor.device:
                    {
                        // The device is read from whichever list is showing, matching the tab
                        // chosen in SelectDevice.
                        if (addModuleView.tab.SelectedIndex == (int)tabs.devicesZWIR)
                        {
                            Model.SelectedDevice = (ZwirDevice)addModuleView.ZwirDevices.SelectedItem;
                        }
                        else if (addModuleView.tab.SelectedIndex == (int)AddModuleViewModel<ZwirDevice>.tabs.modulesForProtocol)
                        {
                            Model.SelectedDevice = (ZwirDevice)addModuleView.modulesForProtocol.SelectedItem;
                        }
                    }
                    break;
                case modelWaitFor.updateDevice:
                    {
                    }
                    break;
            }

            Model.HandleNext();
        }

        internal override void SelectAction()
        {
            waitingState = modelWaitFor.action;
            addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.selectActionZWIR;
        }

        internal override void SelectGW(List<ZwirGateway> list, int id)
        {
            waitingState = modelWaitFor.gateway;
            PrepareZwirGatewaysInProjectList(list, id);
        }

        /// <summary>
        /// list must hold at least one entry, since list[0] is read. Adds and multicast lists use
        /// the modulesForProtocol tab with the list itself; otherwise the devicesZWIR tab gets an
        /// ObservableCollection built from the list.
        /// </summary>
        internal override void SelectDevice(List<ZwirDevice> list, int id)
        {
            waitingState = modelWaitFor.device;
            if (Model.Action == AddModuleActions.add || list[0] is ZwirMulticast)
            {
                addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.modulesForProtocol;
                addModuleView.modulesForProtocol.ItemsSource = list;
                addModuleView.modulesForProtocol.SelectedIndex = id;
            }
            else
            {
                addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.devicesZWIR;
                addModuleView.ZwirDevicesList = new ObservableCollection<ZwirDevice>(list);
                addModuleView.ZwirDevices.ItemsSource = addModuleView.ZwirDevicesList;
                addModuleView.ZwirDevices.SelectedIndex = id;
            }
        }

        /// <summary>
        /// The ref device is not reassigned. Modules and multicasts share the module form, with the
        /// password area hidden for multicasts, and gateways get the gateway form. The device
        /// becomes the view's DataContext.
        /// </summary>
        internal override void UpdateDevice(ref ZwirDevice selectedDevice)
        {
            waitingState = modelWaitFor.updateDevice;
            if (selectedDevice is ZwirModule)
            {
                addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.registerModuleZWIR;
            }
            else if (selectedDevice is ZwirGateway)
            {
                addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.registerGayewayZWIR;
            }
            else if (selectedDevice is ZwirMulticast)
            {
                addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.registerModuleZWIR;
                addModuleView.ZwirModulePasswordGrid.Visibility = Visibility.Hidden;
            }
            addModuleView.DataContext = selectedDevice;
        }

        /// <summary>
        /// Shows the scanning tab with every button hidden and starts the scanning control with c.
        /// </summary>
        internal override void Wait(NameValuePair c)
        {
            addModuleView.tab.SelectedIndex = (int)AddModuleViewModel<ZwirDevice>.tabs.scanning;
            addModuleView.next.Visibility = Visibility.Hidden;
            addModuleView.prev.Visibility = Visibility.Hidden;
            addModuleView.add.Visibility = Visibility.Hidden;
            addModuleView.scanning.Start(c);
        }

    }
}
