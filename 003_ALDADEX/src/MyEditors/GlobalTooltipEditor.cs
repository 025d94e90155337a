namespace ALDADEX.MyEditors {
	using System.Windows;
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editor for the name and tooltip properties
	//
	internal class GlobalTooltipEditor : PropertyValueEditor {
		static MyEditorResources resources = new MyEditorResources();

		public GlobalTooltipEditor() {
			base.InlineEditorTemplate = resources.GlobalTooltipEditorTemplate;
		}
	}
}
