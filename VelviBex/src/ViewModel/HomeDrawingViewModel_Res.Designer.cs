namespace VelviBex.ViewModel {
    /// <summary>
    ///   Klasa zasobu wyciągu do wyszukiwania zlokalizowanych ciągów itp.
    /// </summary>
    // Ten wyciąg klasy został wygenerowany automatycznie przez narzędzie StronglyTypedResourceBuilder
    // klasa za pomocą narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć członka, edytuj plik HomeDrawingViewModel_Res.resx i uruchom ponownie narzędzie ResGen
    // z opcją /str lub ponownie uruchom narzędzie Visual Studio.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class HomeDrawingViewModel_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal HomeDrawingViewModel_Res() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie elementu ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.ViewModel.HomeDrawingViewModel_Res", typeof(HomeDrawingViewModel_Res).Assembly);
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
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Floor_01|Parter|Ground.
        /// </summary>
        internal static string CreateAndAdFloorViewModel_Floor1 {
            get {
                return ResourceManager.GetString("CreateAndAdFloorViewModel_Floor1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Duplication of standard object ids.
        /// </summary>
        internal static string DuplicationOfStandardObjectIds {
            get {
                return ResourceManager.GetString("DuplicationOfStandardObjectIds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Unable to add IRoM object. There is another object with the same standard ID..
        /// </summary>
        internal static string Exception_DuplicationOfNoRoMObjectIds {
            get {
                return ResourceManager.GetString("Exception_DuplicationOfNoRoMObjectIds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Unable to add IRF object. There is another object with the same standard ID..
        /// </summary>
        internal static string Exception_DuplicationOfRFObjectIds {
            get {
                return ResourceManager.GetString("Exception_DuplicationOfRFObjectIds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Quantity of bytes of memory needed is over the limit..
        /// </summary>
        internal static string Exception_QuantityBytesOfMemoryIsOverLimit {
            get {
                return ResourceManager.GetString("Exception_QuantityBytesOfMemoryIsOverLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Unable to create IIRomObject.
        /// </summary>
        internal static string Exception_UnableToCreateIRomObject {
            get {
                return ResourceManager.GetString("Exception_UnableToCreateIRomObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg, podobny do: Problems with project import.
        /// </summary>
        internal static string ProblemsWithProjectImport {
            get {
                return ResourceManager.GetString("ProblemsWithProjectImport", resourceCulture);
            }
        }
    }
}
