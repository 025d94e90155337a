/*
 * Chooses the WPF data template used to edit a memory cell, keyed on the cell's MemCellValueEditor
 * value. Each listed editor type maps to a fixed resource key, and the template is looked up from
 * the container element's resource scope, so every key must be defined where the hosting control
 * can reach it.
 */
using WELLERO.Model;
using System.Windows;
using System.Windows.Controls;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// WPF calls SelectTemplate once for each item shown by a control whose template selector is
    /// set to an instance of this class.
    /// </summary>
    public class MemCellEditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Both casts expect the item to be a MEMCellData and the container a FrameworkElement;
            // any other type gives null here, and memCell is read with no check.
            FrameworkElement element = container as FrameworkElement;
            MEMCellData memCell = item as MEMCellData;

            switch (memCell.MemCellValueEditor)
            {
                case MemCellValueEditorTypes.InBoardIntegerReadOnly:
                    // FindResource searches the element's own resources, then its ancestors, then
                    // application resources, and throws if the key is absent; the "as" cast yields
                    // null if the resource is not a DataTemplate.
                    return element.FindResource("IntegerValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.InBoardIntegerOptionList:
                    return element.FindResource("OptionListComboEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.Slider:
                    return element.FindResource("SliderEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.TimeSelector:
                    return element.FindResource("TimePickerDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.Text:
                    return element.FindResource("TextValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.TextUnicode:
                    return element.FindResource("TextUnicodeValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.ConstText:
                    return element.FindResource("ConstTextValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.ConstInteger:
                    return element.FindResource("ConstIntegerValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.TextBlock:
                    return element.FindResource("TextBlockValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.SliderWithCheckBoxValueEditor:
                    return element.FindResource("SliderAndCheckboxValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.SliderWithDoubleCheckBoxValueEditor:
                    return element.FindResource("SliderAndDoubleCheckboxValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.FloatSlider:
                    return element.FindResource("FloatSliderEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.HexInteger:
                    return element.FindResource("HexIntegerValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.ModBusSubType:
                    return element.FindResource("ModBusSubTypeEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.ModBusConst:
                    return element.FindResource("ModbusConstValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.ModBusAddress:
                    return element.FindResource("ModbusAddressValueEditorDataTemplate") as DataTemplate;
                case MemCellValueEditorTypes.TextBlockUnicode:
                    return element.FindResource("TextBlockUnicodeValueEditorDataTemplate") as DataTemplate;
                // Editor values not listed above return null, meaning this selector supplies no
                // template for that cell.
                default:
                    return null;
            }
        }
    }
}
