namespace VelviBex.ViewModel.ValidationRules {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TextMemCellValueValidationRule_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("VelviBex.ViewModel.ValidationRules.TextMemCellValueValidationRule_Res", typeof(TextMemCellValueValidationRule_Res).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only ASCII characters are allowed.
        /// </summary>
        internal static string OnlyASCIICharactersAreAllowed {
            get {
                return ResourceManager.GetString("OnlyASCIICharactersAreAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At most {0} characters are allowed.
        /// </summary>
        internal static string ReachedMaximumAllowedCharacters {
            get {
                return ResourceManager.GetString("ReachedMaximumAllowedCharacters", resourceCulture);
            }
        }
    }
}
