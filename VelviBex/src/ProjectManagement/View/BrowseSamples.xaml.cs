using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using VelviBex.ProjectManagement.Model;
using VelviBex.ProjectManagement.ViewModel;

namespace VelviBex.ProjectManagement.View
{
    /// <summary>
    /// Lists the sample projects shipped beside the program and copies the chosen ones into the
    /// drafts; DialogResult is true when something was copied.
    /// </summary>
    public partial class BrowseSamples : Window
    {
        public BrowseSamples()
        {
            InitializeComponent();
            string samples = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ProjectModel.DefaultPCBSolutionName);
            if (Directory.Exists(samples))
            {
                samplesList.ItemsSource = Directory.GetFiles(samples, "*" + ProjectModel.ProjectFileExtension)
                    .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
            }
        }

        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            if (samplesList.SelectedItems.Count == 0)
            {
                return;
            }
            foreach (string name in samplesList.SelectedItems)
            {
                ProjectLoader.Instance.CopySampleToDrafts(name, true);
            }
            DialogResult = true;
        }
    }
}
