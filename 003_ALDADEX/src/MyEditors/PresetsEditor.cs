namespace ALDADEX.MyEditors {
	using System.Windows;
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editor for the Presets property
	//
	internal class PresetsEditor : PropertyValueEditor {
		static MyEditorResources resources = new MyEditorResources();

		public PresetsEditor() {
			base.InlineEditorTemplate = resources.PresetsEditorTemplate;
		}
	}
}
