using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.PropertiesOfVisuals
{
    /// <summary>
    /// Helper class for serialization visuals. 
    /// DO NOT USE IT
    /// </summary>
    [XmlRoot("VectorSubElement")]
    public class PropertiesSerializationHelper
    {
        public PropertiesSerializationHelper()
        {
        }

        /// <summary>
        /// Each listed subtype needs its own XmlArrayItem entry, or the serializer cannot write or
        /// read that shape in the array.
        /// </summary>
        [XmlArrayItem(typeof (PropertiesOfLine))]
        [XmlArrayItem(typeof (PropertiesOfEllipse))]
        [XmlArrayItem(typeof (PropertiesOfRectangle))]
        [XmlArrayItem(typeof (PropertiesOfTriangle))]
        [XmlArrayItem(typeof (PropertiesOfBezier))]
        [XmlArrayItem(typeof (PropertiesOfText))]
        [XmlArrayItem(typeof (PropertiesOfPolyline))]
        public PropertiesOfVisual[] Properties { get; set; }

        /// <summary>
        /// Initializes structure of data from VisualCollection.
        /// </summary>
        /// <typeparam name="T">should be derived from DisplayOnlyVisual</typeparam>
        /// <param name="visCol">VisualCollection - containing the values</param>
        public void InitializeFrom<T>(VisualCollection visCol) where T : DisplayOnlyVisual
        {
            // The order of the visuals in the collection is kept, so Fill adds them back in the
            // same drawing order.
            var list = new List<PropertiesOfVisual>();
            foreach (Visual visual in visCol)
            {
                // This cast throws InvalidCastException if any visual in the collection is not a
                // T.
                var vis = (T) visual;
                list.Add(vis.Properties);
            }
            Properties = list.ToArray();
        }

        /// <summary>
        /// Fills VisualCollection with DisplayOnlyVisuals created from the datastructure.
        /// </summary>
        /// <typeparam name="T">should be derived from DisplayOnlyVisual</typeparam>
        /// <param name="visCol">VisualCollection</param>
        public void Fill<T>(VisualCollection visCol) where T : DisplayOnlyVisual
        {
            // This throws if Properties is null, which happens when the helper was built without
            // InitializeFrom and read no array.
            foreach (PropertiesOfVisual properties in Properties)
            {
                // Each visual is created from its stored properties and appended to the end of the
                // collection; existing visuals are kept.
                T vis = properties.CreateVisual<T>();
                visCol.Add(vis);
            }
        }
    }
}
