using System.Windows;

namespace VelviBex.View
{
    /// <summary>
    /// Lists the broken bindings found in the element library (LibraryValidationViewModel).
    /// </summary>
    public partial class LibraryValidationControl : Window
    {
        public LibraryValidationControl(string errors)
        {
            InitializeComponent();
            textBoxErrors.Text = errors;
        }
    }
}
