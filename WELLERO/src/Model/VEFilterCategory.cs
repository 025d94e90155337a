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
		Others,
		CommonIndicators,
		Electro,
		FireSystem,
		Water,
		Jungi,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		Display = Displays,
		Driver = Drivers,
		RFUnit = RFUnits,
		Shape = Shapes
	}
}
