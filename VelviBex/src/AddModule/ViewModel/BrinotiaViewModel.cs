/*
 * Sets up the add-module view model for Brinotia devices. By default its model registers a new
 * device. Init switches the model to replace when it is given the properties of an existing
 * device, and then initializes the model in either case.
 */
using VelviBex.AddModule.DataObjects;
using VelviBex.AddModule.Model;
using VelviBex.ViewModel.MainWorkArea;
using System;
using WELLERO.Model;

namespace VelviBex.AddModule.ViewModel
{
    class BrinotiaViewModel : AddModuleViewModel<BrinotiaDevice> 
    {
        public BrinotiaViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView)
            : base(projectViewModel, addModuleView)
        {
            model = new BrinotiaModel(projectViewModel, this);
            model.Action = AddModuleActions.register;
        }
        public override void Init(VEInVDProperties v)
        {
            // With properties given, a device is built from them and its class is taken from the
            // standard ROM object properties.
            if (v != null)
            {
                BrinotiaDevice d = new BrinotiaDevice();
                d.veInVDProperties = v;
                d.ClassId = (byte)v.StandardROMObjectProperties.Class;

                ((BrinotiaModel)Model).PreviousDevice = d;
                ((BrinotiaModel)Model).Action = AddModuleActions.replace;

            }
            ((BrinotiaModel)Model).Init();
        }
    }
}
