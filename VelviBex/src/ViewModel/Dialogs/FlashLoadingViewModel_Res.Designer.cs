namespace VelviBex.ViewModel.Dialogs {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FlashLoadingViewModel_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VelviBex.ViewModel.Dialogs.FlashLoadingViewModel_Res", typeof(FlashLoadingViewModel_Res).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The controller holds no project data.
        /// </summary>
        internal static string ErrorMessage_PCBDoesNotContainProjectData {
            get {
                return ResourceManager.GetString("ErrorMessage_PCBDoesNotContainProjectData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The program on the controller is too large for the current configuration.
        /// </summary>
        internal static string ErrorMessage_PCBProgramIsTooLargeForCurrentConfiguration {
            get {
                return ResourceManager.GetString("ErrorMessage_PCBProgramIsTooLargeForCurrentConfiguration", resourceCulture);
            }
        }
    }
}
