/*
 * Declares a callback that receives one IVectorSubElement and returns nothing.
 */
using WELLERO.VectorSubElements;

namespace WELLERO.Model
{
    public delegate void AddVectorSubElementDelegate(IVectorSubElement vse);
}
