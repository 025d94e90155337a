using System.Collections.Generic;
using System.Windows;
using PCBConnection;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Lets the user pick one of the servers the cloud account holds; LvServers.SelectedItem is
    /// the choice, or null when cancelled.
    /// </summary>
    public partial class SelectCloudResourceWindow : Window
    {
        public SelectCloudResourceWindow(List<WebSocketResource> resources)
        {
            InitializeComponent();
            LvServers.ItemsSource = resources;
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            if (LvServers.SelectedItem != null)
            {
                DialogResult = true;
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            LvServers.SelectedItem = null;
        }
    }
}
