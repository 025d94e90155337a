/*
 * Finds the first null entry in the helper's Presets array and keeps its index. The OK handler
 * then fills that slot through CreateOrGetPreset with the typed name and display name. When every
 * entry is filled, OK is disabled, so the handler only runs with an index inside the array.
 */
using System.Windows;
using ALDADEX.TELBENIA;
using Utils.Localisation;
using WELLERO.Model;

namespace ALDADEX.Dialogs
{
    /// <summary>
    /// Adds a preset in the first empty slot, the default one included, and makes it the current
    /// preset.
    /// </summary>
    public partial class AddPresetDialog : Window
    {
        private readonly TELBENIAComposeSerializationHelper iHelper;
        private readonly int iSlot;

        public AddPresetDialog(TELBENIAComposeSerializationHelper helper)
        {
            InitializeComponent();
            iHelper = helper;

            // Example: with the first two entries filled and the third null, the scan stops at 2,
            // and the label shows the name of ComposePreset value 2.
            iSlot = 0;
            while (iSlot < helper.Presets.Length && helper.Presets[iSlot] != null)
                iSlot++;

            if (iSlot < helper.Presets.Length)
            {
                textBlockSlot.Text = ((ComposePreset)iSlot).ToString();
                // The slot's enum name is offered as the preset name until the user types another.
                textBoxName.Text = textBlockSlot.Text;
            }
            else
            {
                textBlockSlot.Text = "All preset slots are used.";
                OKButton.IsEnabled = false;
            }
        }

        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            ComposePreset preset = (ComposePreset)iSlot;
            Preset p = iHelper.CreateOrGetPreset(preset);
            p.Name = textBoxName.Text;
            // The display name carries only a default phrase, taken as typed.
            p.DisplayName = new XmlLocalString { DefaultPhrase = textBoxDisplayName.Text };
            iHelper.Preset = preset;
            DialogResult = true;
        }
    }
}
