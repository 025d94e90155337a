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
		Clickable
	}
}
