namespace WELLERO.Model
{
	/// <summary>
	/// Categories used to filter elements in the designer.
	/// </summary>
	public enum VEFilterCategory
	{
		RFUnits,
		Drivers,
		Shapes,
		Displays,
		Others
	}
}
