/*
 * Holds one vector element placed in a display: its own ROM-object fields, per-cell settings,
 * translation, rotation and status flags, with the shared element definition loaded lazily from
 * XML through the injected root resource descriptor. Most members read VE, so
 * InjectRootResourceDescriptor (with VERelativePath) or AttachVEProperties must come before them.
 * FillRam writes the element's RAM bytes into a memory vector and records dynamic ROM entries.
 * CreateVisuals turns every sub-element into display-only visuals under the chosen preset,
 * rotation and mirroring, adds a description text and raises AdornerPaint. FixBoundingRect caches
 * the translated and rotated bounds that visual creation and the description layout read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using WELLERO.Helpers;
using WELLERO.PropertiesOfVisuals;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.VectorSubElements;
using Utils.Extensions;
using Utils.IO;
using log4net;

namespace WELLERO.Model
{
	#region Class VEInVDProperties

	/// <summary>
	/// Class VEInVDProperties
	/// </summary>
	public class VEInVDProperties : IRomObject, IVisualRepresentation
	{
		#region Variables

		/// <summary>
		/// Loaded definition. It stays null until VE or StandardROMObjectProperties is first read,
		/// or until AttachVEProperties sets it, and Clear sets it back to null.
		/// </summary>
		private VEProperties fVE;
		/// <summary>
		/// Backing field. The public getter loads VE first, so Class and Protocol hold the
		/// definition's values on first read.
		/// </summary>
		private StandardROMObjectProperties fStandardROMObjectProperties;
		private bool fVisible;
		/// <summary>
		/// Written only by FixBoundingRect. Until that runs it holds a zero-sized rect at the
		/// origin.
		/// </summary>
		private Rect fFixedBoundingRect;

		#endregion Variables

		#region Constructors

		/// <summary>
		/// Assigning Visible here only sets the flag, because the description properties are still
		/// null. The setter does not touch VE, so no XML is loaded.
		/// </summary>
		public VEInVDProperties()
		{
			StandardROMObjectProperties = new StandardROMObjectProperties();
			MemCellInVEPropertiesList = new List<MemCellInVEProperties>();
			Visible = true;
			IsMovable = true;
		}

		/// <summary>
		/// Order matters here. SetStandardRomObjectProperties reads StandardROMObjectProperties
		/// through the lazy getter, which loads VE, and that load needs RootResourceDescriptor and
		/// VERelativePath to be set first. Translation, rotation and display properties are not
		/// copied, and the copy starts hidden.
		/// </summary>
		public VEInVDProperties(VEInVDProperties props)
		{
			InjectRootResourceDescriptor(props.RootResourceDescriptor);
			VERelativePath = props.VERelativePath;
			StandardROMObjectProperties = new StandardROMObjectProperties();
			// The load triggered here writes Class and Protocol from the definition, and the field
			// copy then overwrites them with the source's values.
			SetStandardRomObjectProperties(props.StandardROMObjectProperties);
			MemCellInVEPropertiesList = new List<MemCellInVEProperties>();
			CopyMemCellInVEProperties(props.MemCellInVEPropertiesList);
			Visible = false;
		}

		/// <summary>
		/// Builds a new entry per source entry. MemCell and MemCellName are cloned, while Parent is
		/// shared by reference. A null MemCell or MemCellName throws NullReferenceException.
		/// </summary>
		private void CopyMemCellInVEProperties(List<MemCellInVEProperties> list)
		{
			foreach (MemCellInVEProperties props in list)
			{
				var memCellInVeProperties = new MemCellInVEProperties
				{
					Parent = props.Parent,
					MemCell = (MEMCellData) props.MemCell.Clone(),
					MemCellName = (string) props.MemCellName.Clone(),

					MemCellType = props.MemCellType
				};
				MemCellInVEPropertiesList.Add(memCellInVeProperties);
			}
		}

		private void SetStandardRomObjectProperties(StandardROMObjectProperties standardROMObjectProperties)
		{
			StandardROMObjectProperties.Protocol = standardROMObjectProperties.Protocol;
			StandardROMObjectProperties.Class = standardROMObjectProperties.Class;
			StandardROMObjectProperties.RouterID = standardROMObjectProperties.RouterID;
			StandardROMObjectProperties.NetworkID = standardROMObjectProperties.NetworkID;
			// The ID is reset to 0 so the copy does not report the source's ID through ID or
			// VisualRepresentationId.
			StandardROMObjectProperties.ObjectId = 0;
			StandardROMObjectProperties.ParentId = standardROMObjectProperties.ParentId;
			StandardROMObjectProperties.PosX = standardROMObjectProperties.PosX;
			StandardROMObjectProperties.PosY = standardROMObjectProperties.PosY;
			StandardROMObjectProperties.Preset = standardROMObjectProperties.Preset;
			StandardROMObjectProperties.Tag = standardROMObjectProperties.Tag;
			StandardROMObjectProperties.NodeID = standardROMObjectProperties.NodeID;
		}

		/// <summary>
		/// Each mem cell entry is cleared before the list is emptied.
		/// </summary>
		public void Clear()
		{
			foreach (MemCellInVEProperties memCellInVeProperties in MemCellInVEPropertiesList)
				memCellInVeProperties.Clear();
			UserSettingsDisplayVEProperties = null;
			VEDescriptionDisplayVEProperties = null;
			MemCellInVEPropertiesList.Clear();
			// The getter loads VE here if it is not loaded yet, before fVE is cleared and nulled
			// below. The next access therefore reloads from XML. Rotate, the visibility flag and
			// the cached bounds are left as they are.
			StandardROMObjectProperties.Clear();
			TranslateX = 0;
			TranslateY = 0;
			if (fVE != null) fVE.Clear();
			fVE = null;
		}

		/// <summary>
		/// Keeps a root clone at the descriptor's own path. A null argument throws
		/// NullReferenceException.
		/// </summary>
		public void InjectRootResourceDescriptor(ResourceDescriptor rootResDes)
		{
			RootResourceDescriptor = rootResDes.RootClone(rootResDes.Path);
		}

		#endregion Constructors

		#region Properties
		public ResourceDescriptor RootResourceDescriptor { get; set; }

		public String VERelativePath { get; set; }

		public double TranslateX { get; set; }

		public double TranslateY { get; set; }

		public UserSettingsDisplayVEProperties UserSettingsDisplayVEProperties { get; set; }

		public VEDescriptionDisplayVEProperties VEDescriptionDisplayVEProperties { get; set; }

		public bool IsMovable { get; set; } = true;

		/// <summary>
		/// Lazily yields the mem cell entries in list order, then the user-settings entry, then the
		/// description entry, skipping nulls. Changing the list while enumerating throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerable<SpecialVEProperties> AllAttachedSpecialVEProperties
		{
			get
			{
				if (MemCellInVEPropertiesList != null)
				{
					foreach (MemCellInVEProperties memCell in MemCellInVEPropertiesList)
					{
						yield return memCell;
					}
				}

				if (UserSettingsDisplayVEProperties != null)
					yield return UserSettingsDisplayVEProperties;
				if (VEDescriptionDisplayVEProperties != null)
					yield return VEDescriptionDisplayVEProperties;
			}
		}

		[System.Xml.Serialization.XmlIgnore]
		public VEProperties VE
		{
			get
			{
				if (fVE == null) LoadVEFromXml();
				return fVE;
			}
		}
		/// <summary>
		/// Deserializes the definition at VERelativePath relative to a clone of the root, then
		/// overwrites Class and Protocol in the standard properties with the definition's values.
		/// </summary>
		private void LoadVEFromXml()
		{
			if (RootResourceDescriptor == null)
				// This will happen when some generic code of undo and such will create a new instance of 
				// VEInVDProperties and will cause big trouble if something is trying to get the properties of this instance.
				throw new Exception("RootResourceDescriptor must be injected by InjectRootResourceDescriptor before calling this property.");
			fVE = VEProperties.XmlDeserialize(RootResourceDescriptor.RootClone(VERelativePath));
			fStandardROMObjectProperties.Class = fVE.Class;
			fStandardROMObjectProperties.Protocol = fVE.ProtocolName;
		}

		[System.Xml.Serialization.XmlIgnore]
		public int ID { get { return StandardROMObjectProperties.ObjectId; } }

		[System.Xml.Serialization.XmlIgnore]
		public bool HasProblemWithConnection { get; private set; }
		[System.Xml.Serialization.XmlIgnore]
		public Rect RectForConnectionProblemIcon { get; private set; }
		[System.Xml.Serialization.XmlIgnore]
		public bool HasProblemWithBattery { get; private set; }
		[System.Xml.Serialization.XmlIgnore]
		public Rect RectForBatteryProblemIcon { get; private set; }
		#endregion Properties

		#region Methods

		public IRomObject FinishCreation(IRomObject parent)
		{
			return parent;
		}

		/// <summary>
		/// Required size of the RAM of this VE instance in VD, aligned to 4 bytes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public int DesiredRAMSize
		{
			// Rounds the RAM size up to a multiple of 4. For example, 13 gives 13 % 4 = 1, so 13 +
			// 3 = 16, while 16 stays 16.
			get
			{
				// If there are input/output cells force RAM size to minimum: Ran size is recalculated in ProjectModel while sorting the ROM/RAM cells
				if (VE.RAMCells.Any(p => p.CellSize == MEMCellSize.InputOutput))
					VE.UpdateRamSize();

				if (VE.RAMSize%4 == 0)
					return VE.RAMSize;
				return VE.RAMSize + (4 - VE.RAMSize%4);
			}
		}

		/// <summary>
		/// Transparently lazy loading of VE from XML if not loaded yet.
		/// </summary>
		public StandardROMObjectProperties StandardROMObjectProperties
		{
			// The setter does not trigger a load.
			get
			{
				if (fVE == null) LoadVEFromXml();
				return fStandardROMObjectProperties;
			}
			set { fStandardROMObjectProperties = value; }
		}

		/// <summary>
		/// Fill the ram of the VE with desired values
		/// </summary>
		/// <param name="memory"></param>
		/// <param name="offset"> </param>
		/// <param name="dynamicRom"> </param>
		public int FillRam(MemoryVectorCellDescriptor[] memory, int offset, List<DynamicRomEntry> dynamicRom)
		{
			// Writes one descriptor per RAM-cell byte, starting at offset and advancing it.
			// FirstCell is true only for the element's very first byte. MaskValue is the
			// quick-update mask size, with bit 128 set when the cell has a value editor; for
			// example, mask 3 with an editor gives 131. The memory array must have room, or an
			// IndexOutOfRangeException is thrown.
			var firstCell = true;
			//Dump RAM
			for (var i = 0; i < VE.RAMCells.Count; i++)
			{
				var cell = VE.RAMCells[i];
				var cellValue = cell.MemCellValueAsByteArray();

				// The BYTE VALUE is used to determine whether rewriting of byte should happen while "quick update"
				var cellMaskUpdateValue = (byte) 0;
				// Cells that are not quick-updateable keep mask 0, apart from the editor bit.
				if (cell.IsQuickUpdateable)
					cellMaskUpdateValue = cell.CalcMemCellMaskSize();

				// Dynamic Memory case
				if (cell.MemCellValueEditor != MemCellValueEditorTypes.None)
					cellMaskUpdateValue |= 128;

				for (var j = 0; j < cellValue.Length; j++)
				{
					memory[offset++] = new MemoryVectorCellDescriptor
					{
						Value = cellValue[j],
						Description = cell.Name.DefaultPhrase + HVDL_Res.Byte + j,
						FirstCell = firstCell,
						MaskValue = cellMaskUpdateValue
					};

					firstCell = false;
				}
			}
			//Dump ROM
			foreach (var memCellData in VE.ROMCells.Where(p => p.CellSize == MEMCellSize.InputOutput))
			{
				// Every I/O ROM cell is passed the same offset, the one reached after the RAM
				// bytes, and the returned offset is discarded.
				if (memCellData.CellSize == MEMCellSize.InputOutput)
					SerializeDynamicMemoryCell(memCellData, offset,true, dynamicRom, memory);
			}

			// Returns DesiredRAMSize, which reads VE again and may call UpdateRamSize, rather than
			// the advanced offset.
			return DesiredRAMSize;
		}

		/// <summary>
		/// Cells with no editor and JoinWithIndex of -1 are skipped. Otherwise an entry is queued
		/// with an empty values array sized by the cell's subtype. The offset comes back unchanged
		/// in both cases.
		/// </summary>
		private int SerializeDynamicMemoryCell(MEMCellData realMemCell, int offset, bool unicode, List<DynamicRomEntry> dynamicRom, MemoryVectorCellDescriptor[] memory)
		{
			//We are interested in input/output (lets have also the alarm) controls that can be syncronized with VE
			if ((realMemCell.MemCellValueEditor == MemCellValueEditorTypes.None) &&
				(realMemCell.JoinWithIndex == -1))
				return offset;

			var cnt = 0;

			//Add size of 'not yet' in ram allocated value:
			cnt = AddRichMemCellSize(realMemCell.SubType, cnt);

			// The values slots are allocated but left null here.
			var dynamicEntry = new DynamicRomEntry
			{
				addressOffset = offset,
				values = new MemoryVectorCellDescriptor[cnt],
				unicode = unicode,
				Ve = this,
				VeID = ID,
				realMemCell = realMemCell
			};

			dynamicRom.Add(dynamicEntry);

			return offset;
		}

		/// <summary>
		/// Adds the byte size for the subtype to ret. S32 adds two DWord sizes, and any subtype not
		/// listed throws ArgumentOutOfRangeException, including one reached from
		/// SerializeDynamicMemoryCell.
		/// </summary>
		public static int AddRichMemCellSize(MemCellSubType subType, int ret)
		{
			switch (subType)
			{
				case MemCellSubType.U16:
					ret += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
					break;
				case MemCellSubType.U32:
					ret += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.DWord);
					break;
				case MemCellSubType.S16:
					ret += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.Word);
					break;
				case MemCellSubType.S32:
					ret += 2 * MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.DWord);
					break;
				case MemCellSubType.FLOAT:
					ret += MemCellHelper.CalcMemCellSizeInBytesForSimpleCells(MEMCellSize.DWord);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			return ret;
		}

		#endregion Methods

		#region IVisualRepresentation Members

		public int VisualRepresentationId
		{
			get { return StandardROMObjectProperties.ObjectId; }
		}

		public bool Visible
		{
			// Reading this loads VE. The result is false whenever no sub-element is visible under
			// the current preset, including when there are none, whatever the stored flag says.
			get
			{
				//zabezpeceni pred to, ze VE je displej, ale nikde neni vse visible.
				var isInVisibleVSE = false;
				var preset = VE.GetCurrentPreset();
				foreach (var visibleVse in VE.VectorSubElements)
				{
					if (visibleVse.ActualIsVisible(preset))
					{
						isInVisibleVSE = true;
						break;
					}
				}
				if (!isInVisibleVSE) return false;

				return fVisible;
			}
			set
			{
				// The flag is also pushed to the description display properties when they exist.
				fVisible = value;
                if (VEDescriptionDisplayVEProperties != null)
                    VEDescriptionDisplayVEProperties.Visible = value;
			}
		}

		public VisualRepresentationState VisualRepresentationState { get; set; }

		public int DisplayZOrderPriority { get; set; }

		public void ResetRepresentationState()
		{
			VisualRepresentationState = VisualRepresentationState.Unchanged;
		}

		public IList<DisplayOnlyVisual> CreateVisuals(double scale)
		{
			return CreateVisuals(scale, VE.Preset);
		}

		public IList<DisplayOnlyVisual> CreateVisuals(double scale, ComposePreset preset)
		{
			// A non-zero rotation refreshes the cached bounds, sub-elements included, before they
			// are read. With no rotation, whatever was last cached is used.
			if (Rotate != 0)
				FixBoundingRect();
			return CreateVisualHelper(scale, preset, true);
		}

		public event EventHandler<AdornerPaintEventArgs> AdornerPaint;

		protected void OnAdornerPaint(AdornerPaintEventArgs ea)
		{
			if (AdornerPaint != null)
				AdornerPaint(this, ea);
		}	

		public void AddMemCellInVEProperties(MemCellInVEProperties memCellInVEProps)
		{
			MemCellInVEPropertiesList.Add(memCellInVEProps);
        }

        #endregion

        #region Private instance variables

        [System.Xml.Serialization.XmlIgnore]
        public List<MemCellInVEProperties> MemCellInVEPropertiesList { get; }

		/// <summary>
		/// Sets the definition without any XML load. The getter below sees fVE already set, so it
		/// only overwrites Class and Protocol.
		/// </summary>
		public void AttachVEProperties(VEProperties veProperties)
		{
			fVE = veProperties;
			StandardROMObjectProperties.Class = fVE.Class;
			StandardROMObjectProperties.Protocol = fVE.ProtocolName;
		}

        #endregion Private instance variables

        public IList<DisplayOnlyVisual> CreateVisualsWithoutVETranslation(double scale)
        {
            return CreateVisualsWithoutVETranslation(scale, VE.Preset);
        }

        public IList<DisplayOnlyVisual> CreateVisualsWithoutVETranslation(double scale, ComposePreset preset)
        {
            return CreateVisualHelper(scale, preset, false);
        }

		/// <summary>
		/// Reads DesiredRAMSize and VE, so it can load XML, or throw when no root descriptor has
		/// been injected.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("VEInVDProperties: " + StandardROMObjectProperties + "; DesiredRAMSize = " + DesiredRAMSize +
				"; VE: " + VE + "; VERelativePath = " + VERelativePath + "; TranslateX = " + TranslateX + "; TranslateY + " +TranslateY);
			return sb.ToString();
		}

		public string ToShortString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("VEInVDProperties: Class = " + StandardROMObjectProperties.Class +"; " + "ObjectId = " + StandardROMObjectProperties.ObjectId + "; " + "Name = " + VE.VectorElementName.DefaultPhrase);
			return sb.ToString();
		}

        public void SetElementHasProblemWithConnection(Rect rectForConnectionProblemIcon)
		{
			HasProblemWithConnection = true;
			RectForConnectionProblemIcon = rectForConnectionProblemIcon;
		}

		public void ResetElementHasProblemWithConnection()
		{
			HasProblemWithConnection = false;
		}

		public void SetElementHasProblemWithBattery(Rect rectForBatteryProblemIcon)
		{
			HasProblemWithBattery = true;
			RectForBatteryProblemIcon = rectForBatteryProblemIcon;
		}
		
		public void ResetElementHasProblemWithBattery()
		{
			HasProblemWithBattery = false;
		}

		/// <summary>
		/// Starts from the definition's bounds, shifted by the element translation. The 90°
		/// transform is applied only when no separate "_90" preset exists. Rect.Transform keeps the
		/// axis-aligned box around the rotated rect, so at 90° a 100×40 rect becomes 40×100 with
		/// the same centre.
		/// </summary>
		public void FixBoundingRect(bool withVse = true)
		{
			fFixedBoundingRect = VE.BoundingRect;
			fFixedBoundingRect.Offset(TranslateX, TranslateY);

            var isSeparatePresetForRotation = IsSeparatePresetForRotation();

			if (withVse)
				VE.FixBoundingRectOfVectorSubElements(TranslateX, TranslateY, isSeparatePresetForRotation);

            if (!isSeparatePresetForRotation && Rotate != 0)
            {
                Matrix matrix = new Matrix();
                // The rotation is about the centre of the translated rect.
                matrix.RotateAt(Rotate, fFixedBoundingRect.GetCenterPoint().X, fFixedBoundingRect.GetCenterPoint().Y);
                fFixedBoundingRect.Transform(matrix);
            }
		}

		public Rect FixedBoundingRect
		{
			get { return fFixedBoundingRect; }
		}

		private int _rotate;
		/// <summary>
		/// Setting this rotates each sub-element, and the definition itself, about the centre of
		/// the untranslated definition bounds, passing the element translation.
		/// </summary>
		public int Rotate
		{
			get { return _rotate; }
			set
			{
				_rotate = value;
				foreach (var vse in VE.VectorSubElements)
				{
					vse.Rotate(Rotate, VE.BoundingRect.GetCenterPoint(), true, TranslateX, TranslateY,0);
                    VE.Rotate(Rotate, VE.BoundingRect.GetCenterPoint(), true, TranslateX, TranslateY, 0);
				}
			}
		}
		public Point LastPosition { get; set; }

		public double InitialScale { get; set; }

        const double CellDescriptionFontSize = 128;
        private IList<DisplayOnlyVisual> CreateVisualHelper(double scale, ComposePreset preset, bool addVETranslation)
		{
			// InitialScale is recorded only for translated calls.
			if (addVETranslation)
				InitialScale = scale;
			var ret = new List<DisplayOnlyVisual>(64);
			var vsTranslateX = addVETranslation ? TranslateX : 0;
			var vsTranslateY = addVETranslation ? TranslateY : 0;
			var defaultPreset = VE.GetDefaultPreset();
			// If the preset value is beyond the Presets array, no selected preset is used and only
			// default changes apply.
			var selectedPreset = (int)preset < VE.Presets.Length ? VE.Presets[(int)preset] : null;

		    // This centre is the mirror point for 180° and for 270° with a separate preset.
		    var veCenter = addVETranslation ? FixedBoundingRect.GetCenterPoint() : VE.BoundingRect.GetCenterPoint();
			foreach (var vse in VE.VectorSubElements)
			{
				if (vse.Type == VectorSubElementType.Input && !VE.AreInputVSEsVisible)
				{
					continue;
				}
				if (vse.Type == VectorSubElementType.Output && !VE.AreOutputVSEsVisible)
				{
					continue;
				}
                //Find what should be ignored (do not print on visual list)
                if (IsStrangeNameVse(vse.Name))
                {
                    // Sub-elements with one of the names listed in IsStrangeNameVse are never
                    // drawn.
                    continue;
                }

				// Changes from the selected preset win and default changes fill in. defaultChanges
				// is dereferenced whenever selected changes are null.
				var defaultChanges = defaultPreset.GetChangeFor(vse.Name);
				var selectedPresetChanges = selectedPreset?.GetChangeFor(vse.Name);
				// For 90° or 270° with an existing "_90" preset, this also replaces
				// selectedPresetChanges with that preset's changes.
				bool isSeparatePresetForRotation = IsSeparatePresetForRotationWithChanges(preset, selectedPreset, vse, ref selectedPresetChanges);

			    // Builds the rotation preset name. For example, a null selected preset at 90°
			    // gives "Default_90", and a name already ending in "_90" is kept as it is.
			    if ((Rotate == 90 || Rotate == 270))
			    {
			        var presetName = (selectedPreset != null ? selectedPreset.Name : "Default");
			        presetName =
			            (selectedPreset != null && selectedPreset.Name.EndsWith("_90")
			                ? presetName
			                : string.Concat(presetName, "_90"));
			        // Enum.Parse throws ArgumentException when the built name is not a
			        // ComposePreset member.
			        var presetWithRotationChanges = VE.Presets[(int)Enum.Parse(typeof(ComposePreset), presetName)];
			        if (presetWithRotationChanges != null)
			            selectedPresetChanges = presetWithRotationChanges.GetChangeFor(vse.Name);
			    }

				// For example, with an element TranslateX of 200, translated, and a preset change
				// of 15, the result is 215; untranslated it is 15.
				var translateX = vsTranslateX + (selectedPresetChanges?.TranslateX ?? defaultChanges.TranslateX);
				var translateY = vsTranslateY + (selectedPresetChanges?.TranslateY ?? defaultChanges.TranslateY);

				var isVisible = selectedPresetChanges?.IsVisible ?? defaultChanges.IsVisible;

				// With a separate rotation preset, 90° and 270° come from that preset's layout, so
				// nothing is rotated. 180° is done by the mirror below. All other angles, 0
				// included, rotate the sub-element.
				if((Rotate == 90 || Rotate == 270) && isSeparatePresetForRotation)
				{
					/* nothing */
				}
				else if (Rotate != 180)
				{
					vse.Rotate(Rotate, VE.BoundingRect.GetCenterPoint(), addVETranslation, TranslateX, TranslateY,scale);
				}

				// Hidden sub-elements have already been rotated before they are skipped.
				if (!isVisible)
				{
					continue;
				}
                foreach (var propsOfVisualOLD in vse.VSE.Properties)
				{
					// Works on a clone so that scale, translation, rotation and mirror are not
					// written into the definition's properties.
					var propsOfVisual = propsOfVisualOLD.Clone();
					propsOfVisual.Scale = scale;
					propsOfVisual.TranslateVector = new Vector(translateX, translateY);

					// The rotation and mirror centre is the sub-element's bounds centre, shifted
					// by the same translation as the visual.
					var rotationCenter = vse.VSE.BoundingRect.GetCenterPoint();
					rotationCenter.Offset(translateX, translateY);
					propsOfVisual.SetRotate(selectedPresetChanges?.RotateAngle ?? defaultChanges.RotateAngle, 
						rotationCenter);

                    // Mirroring on both axes about a point is the same as a 180° rotation about
                    // it.
                    if ((isSeparatePresetForRotation && Rotate == 270) || Rotate == 180)
                        propsOfVisual.SetMirror(MirrorType.Both, veCenter);
                    else
                        propsOfVisual.SetMirror(selectedPresetChanges?.Mirror ?? defaultChanges.Mirror,
						    rotationCenter);

					// Only the default preset's hide flag counts, and a null default change counts
					// as not hidden.
					var isHiddenOnUserView = defaultChanges != null && defaultChanges.IsHiddenOnUserView;

					propsOfVisual.Visible = true;
					var visual = propsOfVisual.CreateVisual<DisplayOnlyVisual>();
					visual.Tag = vse.Name;
					visual.DisplayZOrderPriority = DisplayZOrderPriority;
					visual.VisualRole = VisualRole.VectorElementPartVSE;
					// The roles are combined as flags, so one visual can carry several of them.
					if (vse.Type == VectorSubElementType.Input ||
						vse.Type == VectorSubElementType.Output)
						visual.VisualRole |= VisualRole.InputOrOutputVSE;
					if (VE.FilterCategory == VEFilterCategory.Drivers)
						visual.VisualRole |= VisualRole.VectorElementDriver;
					if (VE.FilterCategory == VEFilterCategory.RFUnits)
						visual.VisualRole |= VisualRole.VectorElementRFUnit;
					if (VE.FilterCategory == VEFilterCategory.Shapes)
						visual.VisualRole |= VisualRole.VectorElementShape;
					if (VE.FilterCategory == VEFilterCategory.Displays)
						visual.VisualRole |= VisualRole.VectorElementDisplay;
					if (isHiddenOnUserView)
						visual.VisualRole |= VisualRole.ProjectViewSpecificVSE;
					visual.InitialScale = scale;
					ret.Add(visual);
				}
			}


			// The untranslated variant subtracts the element translation to bring the cached
			// bounds back to element-local coordinates.
			var bottom = addVETranslation ? FixedBoundingRect.Bottom : FixedBoundingRect.Bottom - TranslateY;
		    var top = addVETranslation ? FixedBoundingRect.Top : FixedBoundingRect.Top - TranslateY;
			var left = addVETranslation ? FixedBoundingRect.Left : FixedBoundingRect.Left - TranslateX;
			var right = addVETranslation ? FixedBoundingRect.Right : FixedBoundingRect.Right - TranslateX;

            //
            // Add Description of VE
            //

			if ((Visible || !addVETranslation) && VE.FilterCategory == VEFilterCategory.Displays && VE.Protocol == VEProtocol.Rest && VE.ROMCells.Count > VEProperties.DESCRIPTIONCELLINDEX && //turn off autoGlyph if ROM is too small                  
				!Values.CompatibilityMode && VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[0] == 0x00 && VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[1] == 0x00)
			{//enable the autoGlifing in all Displays
				// This changes the shared definition's description cell, marking it displayable
				// with a Unicode text editor, every time visuals are built.
				VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].IsDisplayable = true;
				VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].MemCellValueEditor = MemCellValueEditorTypes.TextUnicode;
				string autoGlyph = MemCellHelper.GetUnicodeCharacters(VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value);
				const int hackVeShape = -64;
				// Places the text above the element. For example, with top = 1000 the band runs
				// from 1000 − 128 − 10 − 64 = 798 to 1000 − 64 + 10 = 946.
				AddVeDescription(scale, autoGlyph, ret, top - CellDescriptionFontSize - 10 + hackVeShape, top + hackVeShape + 10, left, right);
			}
			else if ((Visible || !addVETranslation) && VE.Class == 907)//IR Tag reader ID has different autoglyphing
			{
				string unicode8ByteString = MemCellHelper.GetUnicodeCharacters(VE.ROMCells[9].Value);
				const int hackIRID = -64;
				AddVeDescription(scale, unicode8ByteString, ret, top - CellDescriptionFontSize - 10 + hackIRID, top + hackIRID + 10, left, right);
			}
			else
			{
				// Places the name below the element, in a band from bottom to bottom + 448. A null
				// or empty name adds nothing.
				string displayName = GetDisplayName();
				if ((Visible || !addVETranslation) && !string.IsNullOrEmpty(displayName))
					AddVeDescription(scale, displayName, ret, bottom, bottom + 384 + 64, left, right);
			}
			// Handlers receive the same list that is returned, so whatever they add to it ends up
			// in the result.
			OnAdornerPaint(new AdornerPaintEventArgs { VisualList = ret, AddParentTranslation = addVETranslation });
			return ret;
		}

		/// <summary>
		/// Uses the same test as the description branch in CreateVisualHelper, minus the visibility
		/// check, and returns null when that test fails.
		/// </summary>
		public string GetIconName()
		{
			if (VE.FilterCategory == VEFilterCategory.Displays && VE.Protocol == VEProtocol.Rest && VE.ROMCells.Count > VEProperties.DESCRIPTIONCELLINDEX && //turn off autoGlifing if ROM is too small 
				!Values.CompatibilityMode && VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[0] == 0x00 && VE.ROMCells[VEProperties.PARENTIDCELLINDEX].Value[1] == 0x00)
			{
				return MemCellHelper.GetUnicodeCharacters(VE.ROMCells[VEProperties.DESCRIPTIONCELLINDEX].Value);
			}
			return null;
		}

        public string GetDisplayName()
        {
            string displayName = string.Empty;
            try
            {
                // Re-decodes the matching ROM cell's bytes from UTF-16 and trims trailing NULs. No
                // match gives null. More than one match makes SingleOrDefault throw, and the catch
                // then returns an empty string.
                displayName = VE.ROMCells.Where(p => p.Name.DefaultPhrase == VEProperties.NameRomName).Select(p => Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, p.Value)).TrimEnd('\0')).SingleOrDefault();
                if (VE.Class == 907)
                    return MemCellHelper.GetUnicodeCharacters(VE.ROMCells[9].Value);//IRTagCustomID string
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers always get a string or null.
                LogManager.GetLogger("CurrentAppFlowLog").Error(ex);
            }
            return displayName;
        }

	    /// <summary>
	    /// Exact, case-sensitive comparison against seven fixed names. A null name throws
	    /// NullReferenceException.
	    /// </summary>
	    public static bool IsStrangeNameVse(string vseName) {
	        return
	            vseName.Equals("ETH") || vseName.Equals("DMG") || vseName.Equals("NOCON") || vseName.Equals("DUP")
	            || vseName.Equals("BAT") || vseName.Equals("OVRHTD") || vseName.Equals("OVRLD");
	    }

	    /// <summary>
	    /// The text box extends 100 units past each side of the given bounds and uses a yellow pen
	    /// of width 5.
	    /// </summary>
	    private void AddVeDescription(double scale, string descriptionText, ICollection<DisplayOnlyVisual> ret, double posY, double posYd, 
            double fbrLeft, double fbrRight)
        {
            PropertiesOfText descriptionProp = new PropertiesOfText(new Pen(Brushes.Yellow, 5), fbrLeft - 100, posY, fbrRight + 100, posYd, 
                descriptionText, CellDescriptionFontSize, "Arial", FontStyles.Normal, FontWeights.ExtraLight, FontStretches.ExtraCondensed, 0);
            descriptionProp.Scale = scale;

            // Centres the text horizontally within the widened box. For example, a width of 600
            // and a text width of 300 give (600 + 200 − 300) / 2 = 250.
            var translateX = (FixedBoundingRect.Width + 200 - descriptionProp.FormattedTextWidth) / 2f;
            var translateY = translateX;
            descriptionProp.TranslateVector = new Vector(translateX, 0);
            DisplayOnlyVisual description = descriptionProp.CreateVisual<DisplayOnlyVisual>();
			// The +100 offset keeps the description above the element's own visuals in z-order.
			description.DisplayZOrderPriority = DisplayZOrderPriority + 100;
			description.VisualRole = VisualRole.AlwaysVisible;
            ret.Add(description);
        }

	    /// <summary>
	    /// Returns true only for 90° or 270° when the matching "_90" preset exists, and only then
	    /// replaces the caller's changes with that preset's changes for this sub-element.
	    /// </summary>
	    private bool IsSeparatePresetForRotationWithChanges(ComposePreset preset, Preset selectedPreset, VSEInVEProperties vse, ref PresetVSEChanges selectedPresetChanges)
	    {
	        if(Rotate == 90 || Rotate == 270)
	        {
                var presetName = (selectedPreset != null ? selectedPreset.Name : "Default");
                presetName =
                    (selectedPreset != null && selectedPreset.Name.EndsWith("_90")
                        ? presetName
                        : string.Concat(presetName, "_90"));
            var presetWithRotationChanges = VE.Presets[(int)Enum.Parse(typeof(ComposePreset), presetName)];
                if(presetWithRotationChanges == null)
                    return false;
                selectedPresetChanges = presetWithRotationChanges.GetChangeFor(vse.Name);
                return true;
            }
	        return false;
	    }

		/// <summary>
		/// Uses the definition's current preset rather than a passed one. FixBoundingRect relies on
		/// this to decide whether to apply the 90° transform.
		/// </summary>
		public bool IsSeparatePresetForRotation()
		{
			var selectedPreset = VE.GetCurrentPreset();
			
			if((Rotate == 90 || Rotate == 270))
			{
				var presetName = (selectedPreset != null ? selectedPreset.Name : "Default");
				presetName =
					(selectedPreset != null && selectedPreset.Name.EndsWith("_90")
						? presetName : string.Concat(presetName, "_90"));
				var presetWithRotationChanges = VE.Presets[(int)Enum.Parse(typeof(ComposePreset), presetName)];
				
				// no need to check the whole set of Vse's in presets. 
				// If there is one 'changes', there is a whole set for this preset.
				return presetWithRotationChanges != null;
			}
			
			return false;
		}
	}
	
	#endregion Class VEInVDProperties
}
