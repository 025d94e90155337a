/*
 * Sets up the add-module view model for EnOcean devices. Its model registers a device by default.
 * Init changes the model to replace and records the device built from the given properties, but
 * does not itself call the model's Init.
 */
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.Model;
using VelviBex.ViewModel.MainWorkArea;
using System;
using WELLERO.Model;

namespace VelviBex.AddModule.ViewModel
{
    class EnOceanViewModel : AddModuleViewModel<EnOceanDevice>
    {

        public EnOceanViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView)
            : base(projectViewModel, addModuleView)
        {
            model = new EnOceanModel(projectViewModel, this);
            model.Action = AddModuleActions.register;
        }

        public override void Init(VEInVDProperties v)
        {
            // A null argument leaves the model in register mode.
            if (v != null)
            {
                ((EnOceanModel)Model).PreviousDevice = new EnOceanDevice(v);
                ((EnOceanModel)Model).Action = AddModuleActions.replace;
            }
        }
    }
}
