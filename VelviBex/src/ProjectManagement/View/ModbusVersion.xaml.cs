using System.Windows;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Tells that the server's board type cannot run the project's Modbus modules.
    /// </summary>
    public partial class ModbusVersion : Window
    {
        public ModbusVersion()
        {
            InitializeComponent();
        }
    }
}
