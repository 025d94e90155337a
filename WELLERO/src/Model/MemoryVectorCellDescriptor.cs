/*
 * Data holder that pairs a byte value and a byte mask with a description and a first-cell flag.
 */
namespace WELLERO.Model
{
	public class MemoryVectorCellDescriptor
	{
		public byte Value { get; set; }
		public string Description { get; set; }
        public bool FirstCell {get; set;}
        public byte MaskValue { get; set; }
	}
}
