using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WELLERO.Model;
using WELLERO.Visuals.DisplayOnly;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Thumbnail visuals of an element's presets, drawn once per element and preset and kept
    /// while the element lives, so reopening the preset chooser does not redraw them.
    /// </summary>
    public static class RenderedPresetCache
    {
        /// <summary>
        /// Scale of the thumbnails, as in the add-module element previews.
        /// </summary>
        private const double ThumbnailScale = 0.125;

        private static readonly ConditionalWeakTable<VEInVDProperties, Dictionary<ComposePreset, IList<DisplayOnlyVisual>>> Cache =
            new ConditionalWeakTable<VEInVDProperties, Dictionary<ComposePreset, IList<DisplayOnlyVisual>>>();

        public static IList<DisplayOnlyVisual> GetVisuals(VEInVDProperties ve, ComposePreset preset)
        {
            Dictionary<ComposePreset, IList<DisplayOnlyVisual>> presets = Cache.GetOrCreateValue(ve);
            IList<DisplayOnlyVisual> visuals;
            if (!presets.TryGetValue(preset, out visuals))
            {
                visuals = ve.CreateVisualsWithoutVETranslation(ThumbnailScale, preset);
                presets[preset] = visuals;
            }
            return visuals;
        }
    }
}
