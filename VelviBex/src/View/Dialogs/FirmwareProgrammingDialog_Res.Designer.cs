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
    public class FirmwareProgrammingDialog_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal FirmwareProgrammingDialog_Res() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.View.Dialogs.FirmwareProgrammingDialog_Res", typeof(FirmwareProgrammingDialog_Res).Assembly);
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
        
        public static string Debug_ProgrammingFirmwareToPCB {
            get {
                return ResourceManager.GetString("Debug_ProgrammingFirmwareToPCB", resourceCulture);
            }
        }
        
        public static string ErrorMessage_FirmwareImageHasNoBlocks {
            get {
                return ResourceManager.GetString("ErrorMessage_FirmwareImageHasNoBlocks", resourceCulture);
            }
        }
        
        public static string ErrorMessage_PCBDidNotRespondWithCorrectStatusData {
            get {
                return ResourceManager.GetString("ErrorMessage_PCBDidNotRespondWithCorrectStatusData", resourceCulture);
            }
        }
        
        public static string ErrorMessage_TimeoutDuringWaitingForBlockWriteConfirmation {
            get {
                return ResourceManager.GetString("ErrorMessage_TimeoutDuringWaitingForBlockWriteConfirmation", resourceCulture);
            }
        }
        
        public static string ErrorMessage_TimeoutDuringWaitingForFirmwareProgrammingStart {
            get {
                return ResourceManager.GetString("ErrorMessage_TimeoutDuringWaitingForFirmwareProgrammingStart", resourceCulture);
            }
        }
        
        public static string FirmwareProgramming_Title {
            get {
                return ResourceManager.GetString("FirmwareProgramming_Title", resourceCulture);
            }
        }
        
        public static string VelviBexFirmwareVersion_Text {
            get {
                return ResourceManager.GetString("VelviBexFirmwareVersion_Text", resourceCulture);
            }
        }
        
        public static string panelStartOrCancel_PCBFirmwareUpdate_Text {
            get {
                return ResourceManager.GetString("panelStartOrCancel_PCBFirmwareUpdate_Text", resourceCulture);
            }
        }
        
        public static string PCBFirmwareVersion_Text {
            get {
                return ResourceManager.GetString("PCBFirmwareVersion_Text", resourceCulture);
            }
        }
        
        public static string ProgrammingData_Text {
            get {
                return ResourceManager.GetString("ProgrammingData_Text", resourceCulture);
            }
        }
        
        public static string ResetConnection_Text {
            get {
                return ResourceManager.GetString("ResetConnection_Text", resourceCulture);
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
    }
}
