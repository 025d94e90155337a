// Stands in for WpfPropertyGrid.PropertyValueEditor of the third-party WPF property grid.
using System.Windows;

namespace WpfPropertyGrid
{
    /// <summary>
    /// Templates a property grid shows for a property: the inline one in the value cell, the
    /// extended one in the expanded area below it.
    /// </summary>
    public class PropertyValueEditor
    {
        public DataTemplate InlineEditorTemplate { get; set; }

        public DataTemplate ExtendedEditorTemplate { get; set; }
    }
}
