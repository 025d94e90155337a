namespace VelviBex.Model.ObjectIdGenerators {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан программой StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class GeneratorsCommon_Res {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GeneratorsCommon_Res() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelviBex.Model.ObjectIdGenerators.GeneratorsCommon_Res", typeof(GeneratorsCommon_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        ///   Ищет локализованную строку, похожую на There is no free IDs in generator.
        /// </summary>
        internal static string Exception_GeneratorHasNoFreeIds {
            get {
                return ResourceManager.GetString("Exception_GeneratorHasNoFreeIds", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Higher bound connot be less then lower.
        /// </summary>
        internal static string Exception_HigherBoundConnotBeLess {
            get {
                return ResourceManager.GetString("Exception_HigherBoundConnotBeLess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID {0} is already in use in {1}.
        /// </summary>
        internal static string Exception_IdIsAlreadyInUse {
            get {
                return ResourceManager.GetString("Exception_IdIsAlreadyInUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID {0} is Areadyb present in available pool.
        /// </summary>
        internal static string Exception_IDIsAreadyPresentInAvailablePool {
            get {
                return ResourceManager.GetString("Exception_IDIsAreadyPresentInAvailablePool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID {0} is not available in {1}.
        /// </summary>
        internal static string Exception_IdIsNotAvailablePool {
            get {
                return ResourceManager.GetString("Exception_IdIsNotAvailablePool", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID {0} is not in Use in generator {1}.
        /// </summary>
        internal static string Exception_IdIsNotInUseInGenerator {
            get {
                return ResourceManager.GetString("Exception_IdIsNotInUseInGenerator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ID {0} is is already present in IDs collection.
        /// </summary>
        internal static string Exception_ReserveIdIsAlreadyPresentInIds {
            get {
                return ResourceManager.GetString("Exception_ReserveIdIsAlreadyPresentInIds", resourceCulture);
            }
        }
    }
}
