namespace WELLERO.VectorSubElements
{
	/// <summary>
	/// Kinds of vector sub elements. Values follow declaration order, so add new kinds only at the
	/// end.
	/// </summary>
	public enum VectorSubElementType
	{
		Visual,
		Input,
		Output,
		RichInput,
		RichOutput,
		Clickable,
		Beginning,
		End,
		Cross,
		Triangle,
		ConstantStringVisible,
		HorizontalDriver,
		HorizontalReceiver,
		VerticalDriver,
		VerticalReceiver,
		InputReceiver,
		OutputDriver,
		MemCellInput,
		MemCellVisible,
		MeteoInputPoint,
		MeteoOutputPoint,
		RamCheck,
		RamSetter,
		RamVisualBinding,
		RomCheck,
		RomVisualBinding,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		In = Input,
		InputPoint = Input,
		Out = Output,
		OutputPoint = Output
	}
}
