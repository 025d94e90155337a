/*
 * Holds an object id, an element name and a type number, with no behaviour.
 */
namespace VelviBex.IL
{
    public class RemovedVectorElements
    {
        public int ObjectId { get; set; }

        public string ElementName { get; set; }

        public int TypeNumber { get; set; }


    }
}
