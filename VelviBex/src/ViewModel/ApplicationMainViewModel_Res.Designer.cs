namespace VelviBex.ViewModel {
    /// <summary>
    ///   Klasa zasobu wyciągu do wyszukiwania zlokalizowanych ciągów itp.
    /// </summary>
    // Ten wyciąg klasy został wygenerowany automatycznie przez narzędzie StronglyTypedResourceBuilder
    // klasa za pomocą narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik ApplicationMainViewModel_Res.resx i uruchom ponownie narzędzie ResGen
    // z opcją /str lub ponownie uruchom narzędzie Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ApplicationMainViewModel_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ApplicationMainViewModel_Res() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie elementu ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.ViewModel.ApplicationMainViewModel_Res", typeof(ApplicationMainViewModel_Res).Assembly);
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
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Main.
        /// </summary>
        internal static string DefaultFlorVieModelName {
            get {
                return ResourceManager.GetString("DefaultFlorVieModelName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Different versions of .
        /// </summary>
        internal static string DifferentVersion_Caption {
            get {
                return ResourceManager.GetString("DifferentVersion_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: All Files (*.*)|*.*.
        /// </summary>
        internal static string FilterAllFiles {
            get {
                return ResourceManager.GetString("FilterAllFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: VelviBex Project Files (*.hcp)|*.hcp.
        /// </summary>
        internal static string FilterVelviBexProjectFIles {
            get {
                return ResourceManager.GetString("FilterVelviBexProjectFIles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Image Files (*.jpg;*.bmp;*.png;*.png) | *.jpg;*.bmp;*.png;*.png.
        /// </summary>
        internal static string FilterImageFiles {
            get {
                return ResourceManager.GetString("FilterImageFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: VelviBex.
        /// </summary>
        internal static string VelviBexApplicationTitlePrefix {
            get {
                return ResourceManager.GetString("VelviBexApplicationTitlePrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: BrinotiaRemoteControl.
        /// </summary>
        internal static string BrinotiaRemoteControlApplicationTitlePrefix {
            get {
                return ResourceManager.GetString("BrinotiaRemoteControlApplicationTitlePrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Eror loading file.
        /// </summary>
        internal static string LoadingError_Caption {
            get {
                return ResourceManager.GetString("LoadingError_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Floor_001.
        /// </summary>
        internal static string NewFloorDefaultName {
            get {
                return ResourceManager.GetString("NewFloorDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: This project is created from the newer version of ..
        /// </summary>
        internal static string ProjectInFromNewerVersion_Message {
            get {
                return ResourceManager.GetString("ProjectInFromNewerVersion_Message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: This project is created from different version of VelviBex.
        ///Do you want to upgrade this project to current version?.
        /// </summary>
        internal static string ThisProjectIsFromDifferentVersionOfHC_Message {
            get {
                return ResourceManager.GetString("ThisProjectIsFromDifferentVersionOfHC_Message", resourceCulture);
            }
        }
    }
}
