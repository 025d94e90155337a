namespace VelviBex.View.Dialogs {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die ResX-Datei und führen Sie ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class FlashLoadingDialog_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal FlashLoadingDialog_Res() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.FlashLoadingDialog_Res", typeof(FlashLoadingDialog_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string btnCancel_Cancel_Content {
            get {
                return ResourceManager.GetString("btnCancel_Cancel_Content", resourceCulture);
            }
        }
        
        public static string btnOk_Exit_Content {
            get {
                return ResourceManager.GetString("btnOk_Exit_Content", resourceCulture);
            }
        }
        
        public static string btnStart_Start_Content {
            get {
                return ResourceManager.GetString("btnStart_Start_Content", resourceCulture);
            }
        }
        
        public static string btnTryAgain_TryAgain_Content {
            get {
                return ResourceManager.GetString("btnTryAgain_TryAgain_Content", resourceCulture);
            }
        }
        
        public static string DifferentVersionMessage {
            get {
                return ResourceManager.GetString("DifferentVersionMessage", resourceCulture);
            }
        }
        
        public static string InvalidProjectVersionCaption {
            get {
                return ResourceManager.GetString("InvalidProjectVersionCaption", resourceCulture);
            }
        }
        
        public static string LoadingData_Text {
            get {
                return ResourceManager.GetString("LoadingData_Text", resourceCulture);
            }
        }
        
        public static string LoadingErrorMessage {
            get {
                return ResourceManager.GetString("LoadingErrorMessage", resourceCulture);
            }
        }
        
        public static string LoadingProject_Text {
            get {
                return ResourceManager.GetString("LoadingProject_Text", resourceCulture);
            }
        }
        
        public static string LoadingProjectFromPCB_Title {
            get {
                return ResourceManager.GetString("LoadingProjectFromPCB_Title", resourceCulture);
            }
        }
        
        public static string panelStartOrCancel_ProjectOverwritten_Text {
            get {
                return ResourceManager.GetString("panelStartOrCancel_ProjectOverwritten_Text", resourceCulture);
            }
        }
        
        public static string PcbHasNoProgram_ErrorCaption {
            get {
                return ResourceManager.GetString("PcbHasNoProgram_ErrorCaption", resourceCulture);
            }
        }
        
        public static string PcbHasNoProgram_ErrorMessage {
            get {
                return ResourceManager.GetString("PcbHasNoProgram_ErrorMessage", resourceCulture);
            }
        }
        
        public static string ProjectFromDifferentVersionVelviBexProjectWillBeConvertedToCurrentVersionRemoteControlWillBeDisabled {
            get {
                return ResourceManager.GetString("ProjectFromDifferentVersionVelviBexProjectWillBeConvertedToCurrentVersionRemoteControlWillBeDisabled", resourceCulture);
            }
        }
        
        public static string ProjectFromNewerVersionVelviBexCannotBeLoaded {
            get {
                return ResourceManager.GetString("ProjectFromNewerVersionVelviBexCannotBeLoaded", resourceCulture);
            }
        }
        
        public static string statusText_Status_Text {
            get {
                return ResourceManager.GetString("statusText_Status_Text", resourceCulture);
            }
        }
        
        public static string StatusText_Success_Text {
            get {
                return ResourceManager.GetString("StatusText_Success_Text", resourceCulture);
            }
        }
        
        public static string textBlockStep5_LoadCacheUserSettings_Text {
            get {
                return ResourceManager.GetString("textBlockStep5_LoadCacheUserSettings_Text", resourceCulture);
            }
        }
        
        public static string VerifyingData_Text {
            get {
                return ResourceManager.GetString("VerifyingData_Text", resourceCulture);
            }
        }
        
        public static string VerifyingVersion_Text {
            get {
                return ResourceManager.GetString("VerifyingVersion_Text", resourceCulture);
            }
        }
    }
}
