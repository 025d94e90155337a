/*
 * A generic view model that steers the add-module wizard by switching the view's tab control and
 * showing, hiding or resizing its buttons. Navigation, cancel and add-offline calls are passed on
 * to the typed model, which calls back into the virtual Select, Wait and SetError methods.
 * ValidateTab then sets button states for whichever tab is now selected.
 */
using System;
using System.Collections.Generic;
using System.Deployment.Application;
using System.Windows;
using System.Windows.Controls;
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.Model;
using VelviBex.AddModule.View;
using VelviBex.Model;
using VelviBex.Utils;
using VelviBex.ViewModel.MainWorkArea;
using WELLERO.Model;

namespace VelviBex.AddModule.ViewModel
{
    public class AddModuleViewModel<D> : BaseAddModuleViewModel where D : Device, new()
    {
        public AddModuleViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView) : base(projectViewModel, addModuleView) { }
        /// <summary>
        /// Reads the base field through an 'as' cast, so it yields null if the stored model is not
        /// an AddModuleModel&lt;D&gt;.
        /// </summary>
        public new AddModuleModel<D> Model { get { return model as AddModuleModel<D>; } set { model = value; } }

        /// <summary>
        /// Binds the device list first and then sets SelectedIndex, so the index refers to the new
        /// items before the tab switches.
        /// </summary>
        internal virtual void SelectDevice(List<D> list, int id) {
            addModuleView.modulesForProtocol.ItemsSource = list;
            addModuleView.modulesForProtocol.SelectedIndex = id;
            addModuleView.tab.SelectedIndex = (int)tabs.modulesForProtocol;
        }
        internal virtual void SelectAction() { }
        internal virtual void SelectGW(List<ZwirGateway> list, int id) { }
        /// <summary>
        /// Hides Prev while scanning so the wizard cannot step back during a scan; WaitStop stores
        /// the final values and shows Prev again.
        /// </summary>
        internal virtual void Wait(NameValuePair c) {
            addModuleView.tab.SelectedIndex = (int)tabs.scanning;
            addModuleView.prev.Visibility = Visibility.Hidden;
            addModuleView.scanning.Start(c);
        }
        internal virtual void WaitStop(NameValuePair c) {
            addModuleView.scanning.values = c;
            addModuleView.prev.Visibility = Visibility.Visible;
            addModuleView.scanning.Stop();
        }
        /// <summary>
        /// If the view is not loaded, the message is dropped: no text is set, no tab changes and no
        /// sound plays.
        /// </summary>
        internal virtual void SetError(string message) {
            if (addModuleView.IsLoaded) {
                addModuleView.errorText.Text = message;
                addModuleView.tab.SelectedIndex = (int)tabs.error;
                Media.PlayErrorSound();
            }
        }
        internal virtual void UpdateDevice(ref D selectedDevice) { }

        public override void HanldePrev() { Model.HandlePrev(); }

        public override void HandleNext() { Model.HandleNext(); }

        public override void CancelPendingRequest() { Model.SetAction(AddModule_Res.Cancelling); }

        public override void AddOffline() { Model.SetAction(AddModule_Res.AddOffline); }

        /// <summary>
        /// A null property set means a new module (add); any non-null value means replace.
        /// </summary>
        public override void Init(VEInVDProperties v) { Model.Action = v == null ? AddModuleActions.add : AddModuleActions.replace; }

        /// <summary>
        /// Every button is first reset to its default, including both widths back to 65, so
        /// settings from an earlier tab (such as Add at 180) do not carry over.
        /// </summary>
        public override void ValidateTab() {
            int tab = addModuleView.tab.SelectedIndex;
            addModuleView.other.Visibility = Visibility.Hidden;
            addModuleView.next.Visibility = Visibility.Visible;
            addModuleView.prev.Visibility = Visibility.Visible;
            addModuleView.add.Visibility = Visibility.Hidden;
            addModuleView.next.Content = AddModule_Res.next;
            addModuleView.add.Width = 65;
            addModuleView.next.Width = 65;
            switch (tab) {
                case (int)tabs.gatewaysInProject:
                    addModuleView.next.IsEnabled = (addModuleView.gateways.SelectedIndex >= 0);
                    addModuleView.prev.Visibility = Visibility.Collapsed;
                    break;
                case (int)tabs.modulesForProtocol: // selectDevice
                    // Copies the list selection into the model on each validation; Next stays
                    // disabled until something is selected.
                    Model.SelectedDevice = (D) addModuleView.modulesForProtocol.SelectedItem;
                    addModuleView.next.IsEnabled = (addModuleView.modulesForProtocol.SelectedIndex >= 0);
                    if (!ConToPcb.Singleton.IsOpened)
                        addModuleView.prev.Visibility = Visibility.Collapsed;
                    break;
                case (int)tabs.scanning: // wait
                    addModuleView.next.Visibility = Visibility.Collapsed;
                    addModuleView.prev.Visibility = Visibility.Collapsed;
                    // The wider Add button is shown only when adding, not when replacing, but it
                    // is enabled in both cases.
                    if (!(Model.Action.Equals(AddModuleActions.replace))) {
                        addModuleView.add.Visibility = Visibility.Visible;
                        addModuleView.add.Width = 180;
                    }
                    addModuleView.add.IsEnabled = true;
                    break;
                case (int)tabs.error: // error
                    addModuleView.next.Visibility = Visibility.Collapsed;
                    break;
            }
        }
    }
}
