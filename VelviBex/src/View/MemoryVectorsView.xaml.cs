/*
 * Window that, once loaded, maps the HomeDrawingViewModel in DataContext to a BrinotiaProjectDTO,
 * gets the ROM bytes and RAM cell descriptors from its Correlations, and binds both to
 * address-indexed lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VelviBex.IL;
using VelviBex.Model.ILMappers;
using VelviBex.ViewModel;
using WELLERO.Model;

namespace VelviBex.View
{
    /// <summary>
    /// Shows the ROM vector and the RAM vector generated from the drawing in DataContext
    /// (a HomeDrawingViewModel), cell by cell.
    /// </summary>
    public partial class MemoryVectorsView : Window
    {
        public MemoryVectorsView()
        {
            InitializeComponent();
        }

        private void MemoryVectorsView_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a HomeDrawingViewModel when Loaded fires, or this cast
            // throws.
            var hdvm = (HomeDrawingViewModel)DataContext;
            BrinotiaProjectDTO project = BrinotiaProjectMapper.HomeDrawingToBrinotiaProjectDTO(hdvm.HomeDrawing, hdvm.Correlations);
            byte[] rom = hdvm.Correlations.GenerateRomVectorAsBytes(project);
            listViewRom.ItemsSource = rom.Select((value, address) => new { Address = address, Value = value }).ToList();
            MemoryVectorCellDescriptor[] ram = hdvm.Correlations.GenerateRAMVector(new List<DynamicRomEntry>());
            // Null cells are dropped after indexing, so shown addresses keep their array
            // positions: cells at 0 and 3 show as 0 and 3.
            listViewRam.ItemsSource = ram.Select((cell, address) => new { Address = address, Cell = cell }).Where(c => c.Cell != null).ToList();
        }
    }
}
