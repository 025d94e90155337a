namespace VelviBex.ViewModel {
    /// <summary>
    ///   Klasa zasobu wyciągu do wyszukiwania zlokalizowanych ciągów itp.
    /// </summary>
    // Ten wyciąg klasy został wygenerowany automatycznie przez narzędzie StronglyTypedResourceBuilder
    // klasa za pomocą narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik ProjectContextMenuViewModel_Res.resx i uruchom ponownie narzędzie ResGen
    // z opcją /str lub ponownie uruchom narzędzie Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProjectContextMenuViewModel_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProjectContextMenuViewModel_Res() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie elementu ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.ViewModel.ProjectContextMenuViewModel_Res", typeof(ProjectContextMenuViewModel_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania bieżącą właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów przy użyciu tej klasy wyciągu.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Would you like to send logs (all recorded informations about actions on your building automation system and diagnostics about homeserver(equipment inside your system)) ?.
        /// </summary>
        internal static string ask_nick_msg {
            get {
                return ResourceManager.GetString("ask_nick_msg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Sending logs.
        /// </summary>
        internal static string ask_nick_title {
            get {
                return ResourceManager.GetString("ask_nick_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Input mobile cell description:.
        /// </summary>
        internal static string MobileCellDescription_DialogCaption {
            get {
                return ResourceManager.GetString("MobileCellDescription_DialogCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Please input description of your mobile cell to identify it..
        /// </summary>
        internal static string MobileCellDescription_Text {
            get {
                return ResourceManager.GetString("MobileCellDescription_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Sending logs to our service failed. Please try again later or send logs manually. If you need help, please contact Support or Service department..
        /// </summary>
        internal static string SentLogsFailure {
            get {
                return ResourceManager.GetString("SentLogsFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Thank you for being involved into quality upgrade of our system..
        /// </summary>
        internal static string SentLogsSuccess {
            get {
                return ResourceManager.GetString("SentLogsSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Sender.
        /// </summary>
        internal static string SentLogTittle {
            get {
                return ResourceManager.GetString("SentLogTittle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Sending logs.
        /// </summary>
        internal static string SentLogTittle_Fail {
            get {
                return ResourceManager.GetString("SentLogTittle_Fail", resourceCulture);
            }
        }
    }
}
