using System;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Thrown when a property is set on frozen shape properties.
    /// </summary>
    public class PropertiesFreezedException : Exception
    {
        public PropertiesFreezedException(string message) : base(message) { }

        /// <summary>
        /// The name of the property whose setter was called.
        /// </summary>
        public string AccessedPropertyName { get; set; }
    }
}
