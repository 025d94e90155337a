namespace ALDADEX.MyEditors {
	using WpfPropertyGrid;

	//////////////////////////////////
	// Editors for the properties of TELBENIAComposeSerializationHelper; one resource instance
	// supplies the templates of all of them.
	//
	internal abstract class TELBENIAEditor : PropertyValueEditor {
		protected static readonly MyEditorResources resources = new MyEditorResources();
	}

	// Bindings
	internal class SettersEditor : TELBENIAEditor {
		public SettersEditor() {
			base.InlineEditorTemplate = resources.SettersTemplate_Inline;
			base.ExtendedEditorTemplate = resources.SettersTemplate_Extended;
		}
	}

	// VectorElementName and ToolTip; the extended template edits the property's text as a long text
	internal class GlobalTooltipEditor : TELBENIAEditor {
		public GlobalTooltipEditor() {
			base.InlineEditorTemplate = resources.GlobalTooltipEditorTemplate;
			base.ExtendedEditorTemplate = resources.LongTextEditorTemplate;
		}
	}

	// SelectedVectorSubElement: its memory cell and the setter builder
	internal class SelectedVectorSubElementEditor : TELBENIAEditor {
		public SelectedVectorSubElementEditor() {
			base.InlineEditorTemplate = resources.SelectedVectorSubElementEditorTemplate;
		}
	}

	// Presets
	internal class PresetsEditor : TELBENIAEditor {
		public PresetsEditor() {
			base.InlineEditorTemplate = resources.PresetsEditorTemplate;
		}
	}
}
