/*
 * Code-behind for a WPF window whose layout comes from XAML, set up in the constructor.
 */
using System.Windows;
using System.Windows.Controls;


namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Interaction logic for ServerMismatch.xaml
    /// </summary>
    public partial class ServerMismatch : Window
    {
        public ServerMismatch()
        {
            // Builds the XAML-defined content; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
