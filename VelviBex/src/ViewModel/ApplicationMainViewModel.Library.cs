using System;
using System.Windows;
using HEL;
using VelviBex.Model;
using VelviBex.View;

namespace VelviBex.ViewModel
{
    public partial class ApplicationMainViewModel
    {
        /// <summary>
        /// Reads the element library for the given version into VectorElementsManager, records
        /// the version in LibVersion as four parts (2.4 gives "2.4.0.0"), refreshes the palette
        /// and, when the library has broken bindings, lists them in a window over
        /// <paramref name="owner"/>.
        /// </summary>
        public void LoadLibrary(Version version, Window owner)
        {
            AppFlowLog.Debug("Loading library " + version);
            LibraryDirectories.EnsureDirectoriesExist();
            VectorElementsManager.Initialize(LibraryDirectories.VectorElementsFlatList);
            LibVersion = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0)).ToString();
            VEManagerReinitialized();

            string errors = new LibraryValidationViewModel().ValidateCurrentLibrary();
            if (errors == null)
                return;
            Log.Warn(errors);
            var validationWindow = new LibraryValidationControl(errors);
            if (owner != null && owner.IsVisible)
                validationWindow.Owner = owner;
            validationWindow.ShowDialog();
        }
    }
}
