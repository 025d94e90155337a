/*
 * Sub element kinds numbered 0 to 19 in order; trailing aliases reuse values 1 and 2.
 */
namespace WELLERO.VectorSubElements
{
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
		InputReceiver = Input,
		/// <summary>
		/// Drivers equal Input (1) and receivers Output (2), so ToString of either value may yield
		/// any alias.
		/// </summary>
		HorizontalDriver = Input,
		VerticalDriver = Input,
		Out = Output,
		OutputPoint = Output,
		OutputDriver = Output,
		HorizontalReceiver = Output,
		VerticalReceiver = Output
	}
}
