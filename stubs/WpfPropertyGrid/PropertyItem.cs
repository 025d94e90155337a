// Stands in for WpfPropertyGrid.PropertyItem of the third-party WPF property grid.
using System.ComponentModel;

namespace WpfPropertyGrid
{
    /// <summary>
    /// One property of the object a grid shows, read and written through its descriptor.
    /// </summary>
    public class PropertyItem
    {
        public PropertyItem(object component, PropertyDescriptor descriptor)
        {
            Component = component;
            Descriptor = descriptor;
        }

        /// <summary>
        /// The object that owns the property.
        /// </summary>
        public object Component { get; private set; }

        internal PropertyDescriptor Descriptor { get; private set; }
    }
}
