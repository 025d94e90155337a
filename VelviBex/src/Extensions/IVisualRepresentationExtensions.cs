using System;
using VelviBex.Model;
using WELLERO.Model;

namespace VelviBex.Extensions
{
    /// <summary>
    /// Lookups on drawn objects through the object registry.
    /// </summary>
    public static class IVisualRepresentationExtensions
    {
        /// <summary>
        /// Climbs the parent ids (VE, room or mobile display) until a floor is reached. Throws when
        /// the object is neither a floor nor a registered ROM object.
        /// </summary>
        public static Floor GetParentFloor(this IVisualRepresentation visual, CorrelationsManager correlations)
        {
            var current = visual as IRomObject;
            while (current != null && !(current is Floor))
                current = correlations.TryToGetObjectWithId(current.StandardROMObjectProperties.ParentId);
            if (current == null)
                throw new Exception(IVisualRepresentationExtensions_Res.Exception_IVisualRepresentationGetParentFloorShouldNotBeHere);
            return (Floor)current;
        }
    }
}
