/*
 * Property-grid editor that takes its inline and extended templates from one MyEditorResources
 * instance shared by every editor of this type.
 */
namespace ALDADEX.MyEditors {
	using System.Windows;
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editor for MEMDataMEM.Cells property
	//
	internal class MEMCellsEditor : PropertyValueEditor {
		static MyEditorResources resources = new MyEditorResources();

		public MEMCellsEditor() {
			base.InlineEditorTemplate = resources.MEMCellsTemplate_Inline;
			base.ExtendedEditorTemplate = resources.MEMCellsTemplate_Extended;
		}
	}
}
