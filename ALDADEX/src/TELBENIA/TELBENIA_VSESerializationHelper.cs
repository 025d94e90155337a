/*
 * Holds an XML-serializable snapshot of a TELBENIAComposeVSE. One constructor copies the element's
 * path, identity, tooltip and memory-cell fields. CreateTELBENIAComposeVSE rebuilds an element by
 * loading its visuals from the library-relative path and reassigning those fields. It then applies
 * the preset changes whose VSEName matches Name: the default preset first, then the current one on
 * top. CreateTELBENIAComposeVSEWithNewID wraps that build and gives the element a different ID.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using HEL;
using Utils.Localisation;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.VectorSubElements;
using WELLERO.Model;
using Utils.IO;

namespace ALDADEX.TELBENIA
{
    /// <summary>
    /// XML. .
    /// </summary>
    public class TELBENIA_VSESerializationHelper
    {
        /// <summary>
        /// Ctor..
        /// </summary>
        public TELBENIA_VSESerializationHelper()
        {
            // Used when the helper is created empty, as during XML deserialization; it starts
            // ToolTip as an empty value rather than null.
            ToolTip = new XmlLocalString();
        }

        /// <summary>
        /// Ctor..
        /// </summary>
        public TELBENIA_VSESerializationHelper(TELBENIAComposeVSE vse)
        {
            VisualsInVSELibRelativePath = vse.VisualsInVSELibRelativePath;
            ID = vse.ID;
            Name = vse.Name;
            Type = vse.Type;
            ToolTip = vse.ToolTip;
            MemCellId = vse.MemCellId;
        }

        /// <summary>
        /// XML      .
        /// </summary>
        public string VisualsInVSELibRelativePath { get; set; }

        /// <summary>
        /// XML  .
        /// </summary>
        public string Name { get; set; }

        public XmlLocalString ToolTip { get; set; }

        public VectorSubElementType Type { get; set; }

        /// <summary>
        /// ID is not written to XML, so a deserialized helper carries 0 unless the caller assigns
        /// it before CreateTELBENIAComposeVSE.
        /// </summary>
        [XmlIgnore]
        public int ID { get; set; }

        /// <summary>
        /// XML  MemCell.
        /// </summary>
        public int? MemCellId { get; set; }
        /// <summary>
        /// XML XML.
        /// </summary>
        public bool IsBinarySerialized { get; set; }

        public bool IsOnUserView { get; set; }

        public bool AreInputsVisible { get; set; }

        public bool AreOutputsVisible { get; set; }

        /// <summary>
        ///    XML      TELBENIAComposeVSE.
        /// </summary>
        /// <param name="parent"><see cref="Visual"/>. </param>
        /// <param name="defaultPreset"><see cref="Preset"/>     .</param>
        /// <param name="currentPreset"><see cref="Preset"/>     .</param>
        /// <returns>TELBENIAComposeVSE.</returns>
        public TELBENIAComposeVSE CreateTELBENIAComposeVSE(Visual parent, double scale, Preset defaultPreset, Preset currentPreset)
        {
            TELBENIAComposeVSE vse = new TELBENIAComposeVSE(parent);
            // The visuals are loaded from the file that VisualsInVSELibRelativePath names under
            // the library root. The helper's identity fields and the scale argument are assigned
            // only afterwards.
            vse.XmlDeserialize(new ResourceDescriptor(VisualsInVSELibRelativePath, ResourceLookupType.LibraryRelative, LibraryDirectories.LibraryRootDir));
            vse.ID = ID;
            vse.Name = Name;
            vse.Type = Type;
            vse.Scale = scale;
            vse.ToolTip = ToolTip;
            vse.MemCellId = MemCellId;

            PresetVSEChanges pvDefault = null;
            if (defaultPreset != null)
            {
                // SingleOrDefault gives null when no change names this element and throws
                // InvalidOperationException when two or more do. A null Name matches nothing,
                // because Equals(null) is false.
                pvDefault = defaultPreset.Changes.
                    Where(defPC => defPC.VSEName != null && defPC.VSEName.Equals(Name)).SingleOrDefault();
            }

            PresetVSEChanges pvCurrent = null;
            if (currentPreset != null)
            {
                pvCurrent = currentPreset.Changes.
                    Where(curPC => curPC.VSEName != null && curPC.VSEName.Equals(Name)).SingleOrDefault();
            }

            // Because the default is applied before the current preset, the current preset wins
            // when both match. If only the default matches, its transform and visibility remain.
            if (pvDefault != null)
            {
                vse.TranslateX = pvDefault.TranslateX;
                vse.TranslateY = pvDefault.TranslateY;
                vse.RotateAngle = pvDefault.RotateAngle;
                vse.Mirror = pvDefault.Mirror;

                foreach (DisplayOnlyVisual vsevisual in vse)
                {
                    // Each child's properties are unfrozen only long enough to set Visible, then
                    // frozen again. One preset's IsVisible is applied to every visual alike.
                    vsevisual.Properties.Unfreeze();
                    vsevisual.Properties.Visible = pvDefault.IsVisible;
                    vsevisual.Properties.Freeze();
                }
            }
            if (pvCurrent != null)
            {
                vse.TranslateX = pvCurrent.TranslateX;
                vse.TranslateY = pvCurrent.TranslateY;
                vse.RotateAngle = pvCurrent.RotateAngle;
                vse.Mirror = pvCurrent.Mirror;

                foreach (DisplayOnlyVisual vsevisual in vse)
                {
                    vsevisual.Properties.Unfreeze();
                    vsevisual.Properties.Visible = pvCurrent.IsVisible;
                    vsevisual.Properties.Freeze();
                }
            }

            // Redraws with false, the same argument the IsSelected setter passes when deselecting.
            vse.Refresh(false);
            return vse;
        }


        /// <summary>
        ///     XML      TELBENIAComposeVSE  ID.
        /// </summary>
        /// <param name="parent"><see cref="Visual"/>. </param>
        /// <param name="defaultPreset"><see cref="Preset"/>     .</param>
        /// <param name="currentPreset"><see cref="Preset"/>     .</param>
        /// <returns>TELBENIAComposeVSE.</returns>
        public TELBENIAComposeVSE CreateTELBENIAComposeVSEWithNewID(Visual parent, double scale, Preset defaultPreset, Preset currentPreset)
        {
            TELBENIAComposeVSE vse = CreateTELBENIAComposeVSE(parent, scale, defaultPreset, currentPreset);
            // Overwrites the ID copied from this helper with the new element's hash code.
            // Everything else stays as CreateTELBENIAComposeVSE built it.
            vse.ID = vse.GetHashCode();
            return vse;
        }
    }

}
