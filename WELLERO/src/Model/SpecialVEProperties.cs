using System;
using System.Collections.Generic;
using System.Windows;
using WELLERO.Visuals.DisplayOnly;

namespace WELLERO.Model
{
	/// <summary>
	/// Base of the objects attached to a vector element on a floor (memory cell display, user
	/// settings display, description display, mobile display). They take no RAM of their own and
	/// are drawn as a visual representation at their own position.
	/// </summary>
	public abstract class SpecialVEProperties : IRomObject, IVisualRepresentation
	{
		#region Constructors

		protected SpecialVEProperties()
		{
			StandardROMObjectProperties = new StandardROMObjectProperties();
			Visible = true;
		}

		#endregion Constructors

		#region IRomObject

		/// <summary>
		/// Always 0: the attached object has no cells in the RAM image.
		/// </summary>
		public int DesiredRAMSize
		{
			get { return 0; }
		}

		public StandardROMObjectProperties StandardROMObjectProperties { get; set; }

		/// <summary>
		/// Writes nothing and returns 0, the number of bytes to advance.
		/// </summary>
		public int FillRam(MemoryVectorCellDescriptor[] memory, int offset, List<DynamicRomEntry> dynamicRom)
		{
			return 0;
		}

		public abstract IRomObject FinishCreation(IRomObject parent);

		#endregion IRomObject

		#region IVisualRepresentation

		public int VisualRepresentationId
		{
			get { return StandardROMObjectProperties.ObjectId; }
		}

		public bool Visible { get; set; }

		public VisualRepresentationState VisualRepresentationState { get; set; }

		public int DisplayZOrderPriority { get; set; }

		public void ResetRepresentationState()
		{
			VisualRepresentationState = VisualRepresentationState.Unchanged;
		}

		public abstract IList<DisplayOnlyVisual> CreateVisuals(double scale);

		public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

		#endregion IVisualRepresentation

		/// <summary>
		/// The visuals in coordinates without the parent element's translation, as used while the
		/// parent is dragged.
		/// </summary>
		public abstract IList<DisplayOnlyVisual> CreateVisualsWithoutTranslation(double scale);

		/// <summary>
		/// The area the object covers on the floor.
		/// </summary>
		public abstract Rect BoundingRect { get; }

		/// <summary>
		/// The element the object is attached to.
		/// </summary>
		public VEInVDProperties Parent { get; set; }

		/// <summary>
		/// Resets the standard ROM object properties to zero or empty.
		/// </summary>
		public virtual void Clear()
		{
			StandardROMObjectProperties.Clear();
		}
	}
}
