using WELLERO.PropertiesOfVisuals;

namespace WELLERO.Model
{
	/// <summary>VSE-Default Änderungen</summary>
	[System.Serializable]
	public class PresetVSEChanges
	{
		/// <summary>VSE-Default Änderungen initialisiert</summary>
		public PresetVSEChanges()
		{
			// New presets start visible and are not hidden on the user view; every other property
			// keeps its default value.
			IsVisible = true;
			IsHiddenOnUserView = false;
		}

		/// <summary>Erstellt eine Kopie der Preset-Parameter</summary>
		/// <returns></returns>
		public PresetVSEChanges CloneAsPresetVSEChanges()
		{
			// Copies every preset property into a new object; all values are value types or
			// strings, so the copy shares no changeable state.
			return new PresetVSEChanges()
			{
				VSEName = VSEName,
				TranslateX = TranslateX,
				TranslateY = TranslateY,
				RotateAngle = RotateAngle,
				Mirror = Mirror,
				IsVisible = IsVisible,
				IsHiddenOnUserView = IsHiddenOnUserView
			};
		}

		/// <summary>VE-Name (Eindeutige Identität)</summary>
		public string VSEName { get; set; }

		/// <summary>Änderung von X-Position</summary>
		public double TranslateX { get; set; }

		/// <summary>Änderung von Y-Position</summary>
		public double TranslateY { get; set; }
		/// <summary>Änderung von Rotationswinkel</summary>
		public double RotateAngle { get; set; }
		/// <summary>Änderung von Mirror-Flag</summary>
		public MirrorType Mirror { get; set; }
		/// <summary>Änderung von Visible-Flag</summary>
		public bool IsVisible { get; set; }
		/// <summary>Soll VE auf User Ebene versteckt sein</summary>
		public bool IsHiddenOnUserView { get; set; }
	}
}
