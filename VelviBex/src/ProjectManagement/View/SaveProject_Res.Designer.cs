using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace VelviBex.ProjectManagement.View
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class SaveProject_Res
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal SaveProject_Res()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("VelviBex.ProjectManagement.View.SaveProject_Res", typeof(SaveProject_Res).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string cancelButton
        {
            get { return ResourceManager.GetString("cancelButton", resourceCulture); }
        }

        public static string noButton
        {
            get { return ResourceManager.GetString("noButton", resourceCulture); }
        }

        public static string okButton
        {
            get { return ResourceManager.GetString("okButton", resourceCulture); }
        }

        public static string title
        {
            get { return ResourceManager.GetString("title", resourceCulture); }
        }

        public static string warning
        {
            get { return ResourceManager.GetString("warning", resourceCulture); }
        }
    }
}
