using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace VelviBex.ViewModel
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [DebuggerNonUserCode]
    internal class ViewModel_Res
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ViewModel_Res()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager temp = new ResourceManager("VelviBex.ViewModel.ViewModel_Res", typeof(ViewModel_Res).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string LibraryValidtationError1
        {
            get
            {
                return ResourceManager.GetString("LibraryValidtationError1", resourceCulture);
            }
        }

        internal static string LibraryValidtationError2
        {
            get
            {
                return ResourceManager.GetString("LibraryValidtationError2", resourceCulture);
            }
        }

        internal static string LibraryValidtationError3
        {
            get
            {
                return ResourceManager.GetString("LibraryValidtationError3", resourceCulture);
            }
        }

        internal static string LibraryValidtationError4
        {
            get
            {
                return ResourceManager.GetString("LibraryValidtationError4", resourceCulture);
            }
        }

        internal static string Panel
        {
            get
            {
                return ResourceManager.GetString("Panel", resourceCulture);
            }
        }
    }
}
