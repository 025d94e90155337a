using System;
using System.Collections.Generic;
using System.Windows.Media;
using Utils.Localisation;

namespace WELLERO.VectorSubElements
{
    /// <summary>
    /// An interface that all vector elements support that identifies vector sub elements.
    /// </summary>
    public interface IVectorSubElement
    {
        /// <summary>
        /// The count of sub elements
        /// </summary>
        int Count { get; }
        /// <summary>
        /// Return the visual that the sub element at <paramref name="index"/> represents.
        /// </summary>
        /// <param name="index">The index of the sub element</param>
        /// <returns></returns>
        Visual VisualAtIndex(int index);
        /// <summary>
        /// Clear one or more visuals that were added as this sub element's representation
        /// </summary>
        void Clear();
        /// <summary>
        /// The name of the sub element of the current type, that is unique in the parent element.
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// The localized tool tip text
        /// </summary>
        XmlLocalString ToolTip { get; set; }
        /// <summary>
        /// Return the visual by a given name
        /// </summary>
        /// <param name="visualName"></param>
        /// <returns></returns>
        Visual GetNamedVisual(String visualName);
		/// <summary>
		/// Return the visuals that belong to a sub-element group, in a given order
		/// </summary>
		/// <param name="groupName"></param>
		/// <returns></returns>
		List<Visual> GetVisualsInGroup(String groupName);
    }
}
