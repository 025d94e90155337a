// Stands in for WpfPropertyGrid.PropertyItemValue of the third-party WPF property grid.
namespace WpfPropertyGrid
{
    /// <summary>
    /// The value of a property item; it is the DataContext of the editor templates.
    /// </summary>
    public class PropertyItemValue
    {
        public PropertyItemValue(PropertyItem parentProperty)
        {
            ParentProperty = parentProperty;
        }

        public PropertyItem ParentProperty { get; private set; }

        public object Value
        {
            get { return ParentProperty.Descriptor.GetValue(ParentProperty.Component); }
        }
    }
}
