using System.Windows;

namespace WELLERO.Model
{
	/// <summary>
	/// The state of a drawn element relative to its last persisted state. Values are implicit and
	/// ordered by position, so append new states at the end rather than inserting them, to keep
	/// stored or compared numbers stable.
	/// </summary>
	public enum VisualRepresentationState
	{
		/// <summary>
		/// Has not changed since the last persisted state.
		/// </summary>
		Unchanged,
		/// <summary>
		/// Has been added in cuttrent episode.
		/// </summary>
		AddedToCurrentFloor,
		/// <summary>
		/// Has been deleted after last persisted state.
		/// </summary>
		Deleted,
		/// <summary>
		/// The X or Y coord has changed after last persisted state. 
		/// This also means that some or all of the child elements have moved alos, but only one element would carry the move indication - the top level parent node of the tree that is affected.
		/// </summary>
		Moved,
		/// <summary>
		/// The shape nodes were added, moved or deleted in this or in prior episode.
		/// </summary>
		ShapeModified,
		/// <summary>
		/// The visibility flag was set to false in this or in prior episode, but the element was not yet persisted.
		/// </summary>
		Hidden,
		/// <summary>
		/// The visibility flag was set to true in this or in prior episode, but the element was not yet persisted.
		/// </summary>
		Shown,
		/// <summary>
		/// Refresh is the only state without its own summary.
		/// </summary>
		Refresh,
		/// <summary>
		/// The states below are single bits, so they can be combined with | and added to a state.
		/// </summary>
		NotCreated = 0x8,
		JustMoved = 0x10,
		MovedSolid = 0x20,
		ExistsButNotVisible = 0x40,
		Invalidated = 0x80,
		MarkedForRefresh = 0x100,
		New = 0x200,
		/// <summary>
		/// Other names of the members above, with the same values.
		/// </summary>
		None = Unchanged,
		PersistentState = Unchanged,
		Added = AddedToCurrentFloor,
		Hide = Hidden,
		Show = Shown,
		Refreshed = Refresh
	}
}
