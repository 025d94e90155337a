namespace ALDADEX.MyEditors {
	using System.Windows;
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editor for the SelectedVectorSubElement property: its memory cell and the setter builder
	//
	internal class SelectedVectorSubElementEditor : PropertyValueEditor {
		static MyEditorResources resources = new MyEditorResources();

		public SelectedVectorSubElementEditor() {
			base.InlineEditorTemplate = resources.SelectedVectorSubElementEditorTemplate;
		}
	}
}
