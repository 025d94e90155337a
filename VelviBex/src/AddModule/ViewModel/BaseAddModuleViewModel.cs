/*
 * Abstract base for the add-module wizard view models. It holds the wizard view, the project view
 * model and the model, and declares the navigation, validation, cancel and init steps each wizard
 * implements.
 */
using VelviBex.ViewModel.MainWorkArea;
using VelviBex.AddModule.Model;
using System.Security.Policy;
using VelviBex.AddModule.View;
using System.Windows;
using WELLERO.Model;

namespace VelviBex.AddModule.ViewModel
{
    public abstract class BaseAddModuleViewModel
    {
        #region Properties, Fields

        protected AddModuleView addModuleView;
        protected ProjectViewModel projectViewModel;

        protected BaseAddModuleModel model;
        public BaseAddModuleModel Model
        {
            get { return model; }
        }

        public bool startFromVeInVD { get; protected set; }

        /// <summary>
        /// ZwirViewModel casts the view's tab SelectedIndex to this kind of enum and sets
        /// SelectedIndex from its values, so member order must follow the order of the view's tabs.
        /// </summary>
        public enum tabs
        {
            protocols,
            modulesForProtocol,
            gatewaysInProject,
            presets,
            scanning,
            error,
            devicesZWIR,
            registerGayewayZWIR,
            registerModuleZWIR,
            selectActionZWIR
        }
        #endregion
        #region Public methods
        public BaseAddModuleViewModel(ProjectViewModel projectViewModel, AddModuleView addModuleView)
        {
            this.projectViewModel = projectViewModel;
            this.addModuleView = addModuleView;
        }
        public abstract void AddOffline();
        public abstract void HandleNext();
        public abstract void HanldePrev();
        public abstract void ValidateTab();
        public abstract void CancelPendingRequest();
        /// <summary>
        /// ZwirViewModel treats a non-null element as one to replace, and null as a fresh add.
        /// </summary>
        public abstract void Init(VEInVDProperties v);
        #endregion
    }
}
