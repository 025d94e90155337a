namespace ALDADEX.MyEditors {
	using System.Windows;
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editor for the Bindings property
	//
	internal class SettersEditor : PropertyValueEditor {
		static MyEditorResources resources = new MyEditorResources();

		public SettersEditor() {
			base.InlineEditorTemplate = resources.SettersTemplate_Inline;
			base.ExtendedEditorTemplate = resources.SettersTemplate_Extended;
		}
	}
}
