using System.Reflection;

namespace VelviBex.ViewModel.Dialogs
{
    /// <summary>
    /// Product name, version and company shown by the About dialog, read from the program's assembly.
    /// </summary>
    public class AboutDialogViewModel
    {
        public AboutDialogViewModel()
        {
            Assembly assembly = typeof(AboutDialogViewModel).Assembly;
            ProductName = assembly.GetName().Name;
            Version = assembly.GetName().Version.ToString();
            var company = (AssemblyCompanyAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
            Company = company == null ? "" : company.Company;
        }

        public string ProductName { get; private set; }

        public string Version { get; private set; }

        public string Company { get; private set; }
    }
}
