namespace VelviBex.ViewModel.Dialogs {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class FlashOperationsBaseViewModel_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VelviBex.ViewModel.Dialogs.FlashOperationsBaseViewModel_Res", typeof(FlashOperationsBaseViewModel_Res).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The controller and the program are not configured to work together.
        /// </summary>
        internal static string ErrorMessage_PCBAndVelviBexAreNotConfiguredCorrectly {
            get {
                return ResourceManager.GetString("ErrorMessage_PCBAndVelviBexAreNotConfiguredCorrectly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The controller did not answer the request for its flash information.
        /// </summary>
        internal static string ErrorMessage_PCBDidNotAnswerFlashInfo {
            get {
                return ResourceManager.GetString("ErrorMessage_PCBDidNotAnswerFlashInfo", resourceCulture);
            }
        }
    }
}
