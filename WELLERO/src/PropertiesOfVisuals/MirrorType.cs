/*
 * Mirror directions as bits; Both is 3, the two axis bits.
 */
namespace WELLERO.PropertiesOfVisuals
{
	/// <summary>
	/// Mirroring.
	/// </summary>
	public enum MirrorType
	{
		None = 0,
		LeftToRight = 1,
		TopToBottom = 2,
		Both = LeftToRight | TopToBottom,
		Arow2 = 4
	}
}
