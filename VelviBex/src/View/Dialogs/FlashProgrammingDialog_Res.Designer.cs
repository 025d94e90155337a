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
    public class FlashProgrammingDialog_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal FlashProgrammingDialog_Res() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.FlashProgrammingDialog_Res", typeof(FlashProgrammingDialog_Res).Assembly);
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
        
        public static string btnCancel_Content {
            get {
                return ResourceManager.GetString("btnCancel_Content", resourceCulture);
            }
        }
        
        public static string btnExit_Content {
            get {
                return ResourceManager.GetString("btnExit_Content", resourceCulture);
            }
        }
        
        public static string btnStart_Content {
            get {
                return ResourceManager.GetString("btnStart_Content", resourceCulture);
            }
        }
        
        public static string btnTryAgain_Content {
            get {
                return ResourceManager.GetString("btnTryAgain_Content", resourceCulture);
            }
        }
        
        public static string panelStartOrCancel_DriverMemoryOverwritten_Text {
            get {
                return ResourceManager.GetString("panelStartOrCancel_DriverMemoryOverwritten_Text", resourceCulture);
            }
        }
        
        public static string ProgrammingData_Text {
            get {
                return ResourceManager.GetString("ProgrammingData_Text", resourceCulture);
            }
        }
        
        public static string statusText_Status_Text {
            get {
                return ResourceManager.GetString("statusText_Status_Text", resourceCulture);
            }
        }
        
        public static string statusText_Success_Text {
            get {
                return ResourceManager.GetString("statusText_Success_Text", resourceCulture);
            }
        }
        
        public static string SynchronizingRemoteControl_Text {
            get {
                return ResourceManager.GetString("SynchronizingRemoteControl_Text", resourceCulture);
            }
        }
        
        public static string textBlockStep4_WriteCachedUserSettings_Text {
            get {
                return ResourceManager.GetString("textBlockStep4_WriteCachedUserSettings_Text", resourceCulture);
            }
        }
        
        public static string UserSettingsCacheIsEmpty {
            get {
                return ResourceManager.GetString("UserSettingsCacheIsEmpty", resourceCulture);
            }
        }
        
        public static string VerifyingData_Text {
            get {
                return ResourceManager.GetString("VerifyingData_Text", resourceCulture);
            }
        }
        
        public static string WritingProjectToPCB_Title {
            get {
                return ResourceManager.GetString("WritingProjectToPCB_Title", resourceCulture);
            }
        }
    }
}
