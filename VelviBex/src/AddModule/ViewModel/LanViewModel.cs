/*
 * Sets up the add-module view model for LAN devices. Its model starts in add mode. ValidateTab
 * runs the wizard buttons for the current tab. Only Next stays visible, and it is enabled on the
 * module list once a module is picked.
 */
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.Model;
using VelviBex.AddModule.View;
using VelviBex.ViewModel.MainWorkArea;
using System;
using System.Windows;

namespace VelviBex.AddModule.ViewModel
{
    class LanViewModel : AddModuleViewModel<Device>
    {

        public LanViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView)
            : base(projectViewModel, addModuleView)
        {
            model = new LanModel(projectViewModel, this);
            model.Action = AddModuleActions.add;
        }

        public override void ValidateTab()
        {
            int iTabSelected = this.addModuleView.tab.SelectedIndex;

            // Each call resets every button to this default before the per-tab handling. Tabs with
            // no case, and the error tab, keep it.
            this.addModuleView.next.Visibility = Visibility.Visible;
            this.addModuleView.other.Visibility = Visibility.Collapsed;
            this.addModuleView.prev.Visibility = Visibility.Collapsed;
            this.addModuleView.add.Visibility = Visibility.Collapsed;
            addModuleView.next.Content = AddModule_Res.next;

            addModuleView.add.Width = 65;
            addModuleView.next.Width = 65;
            switch (iTabSelected)
            {
                // Copies the list's selection into the model each time the tab is validated, so
                // the model always holds the current pick, or null when nothing is selected.
                case (int)tabs.modulesForProtocol:
                    ((LanModel)Model).SelectedDevice = (Device)addModuleView.modulesForProtocol.SelectedItem;
                    // SelectedIndex is -1 when nothing is selected, which keeps Next disabled.
                    addModuleView.next.IsEnabled = (addModuleView.modulesForProtocol.SelectedIndex) >= 0;
                    break;
                case (int)tabs.error:
                    break;
            }
        }

    }
}
