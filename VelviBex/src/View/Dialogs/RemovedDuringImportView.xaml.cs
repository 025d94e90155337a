using System.Collections.Generic;
using System.Windows;
using VelviBex.IL;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Lists the elements that the project import dropped because the library lacks them.
    /// </summary>
    public partial class RemovedDuringImportView : Window
    {
        public RemovedDuringImportView(List<RemovedVectorElements> removedVectorElements)
        {
            InitializeComponent();
            listViewRemoved.ItemsSource = removedVectorElements;
        }
    }
}
