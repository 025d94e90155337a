/*
 * Shows a grid of miniature previews of a device's presets and lets the user pick one by clicking.
 * The constructor takes the starting Preset from the view model and shows a wait cursor. The
 * Loaded handler builds one button with a VEMiniatureCanvas for each usable preset, sizes the
 * window by row count and restores the cursor. A click stores that button's preset and closes the
 * window, and closing detaches the visuals of every canvas built. Hovering a preview sends the
 * device's help page to the context help.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VelviBex.Canvas;
using VelviBex.Model;
using VelviBex.ViewModel.Dialogs;
using WELLERO.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Interaction logic for PresetSelectorView.xaml
    /// </summary>
    public partial class PresetSelectorView : Window
    {
        /// <summary>
        /// Buttons per grid row; the row count in the Loaded handler is derived from it.
        /// </summary>
        private const int ColumnsCount = 4;
        /// <summary>
        /// Fixed window heights for one, two and three rows of buttons, applied by
        /// CalculateControlDimensions.
        /// </summary>
        private const int Rows1Height = 150;
        private const int Rows2Height = 250;
        private const int Rows3Height = 350;

        /// <summary>
        /// Backing field of Preset, seeded with the device's current preset, so closing without a
        /// click leaves that preset in Preset.
        /// </summary>
        private ComposePreset preset;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">Connected view model</param>
        public PresetSelectorView(PresetSelectorViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
            preset = viewModel.VE.VE.Preset;

            Loaded += PresetSelectorView_Loaded;
            Closed += PresetSelectorView_Closed;

            KeyDown += PresetSelectorView_KeyDown;

            // The wait cursor stays until the Loaded handler has drawn every preview and clears
            // it.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        void PresetSelectorView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.F1)
            {
                ApplicationMainView appMainWindow = Application.Current.MainWindow as ApplicationMainView;
                appMainWindow.ShowContextHelp();
            }
        }

        private void presetCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            PresetSelectorViewModel viewModel = (PresetSelectorViewModel) DataContext;
            string protocol = WELLERO.Helpers.MemCellHelper.GetProtocolValue(viewModel.VE.VE.Protocol).ToString();
            string deviceType = viewModel.VE.VE.Class.ToString();

            // Sets the dialog's own ToolTip, not the button's, to the device class name.
            ToolTip = deviceType;

            // The help page is protocol\protocol.class\class.html under the library resources
            // root; for protocol P and class C that gives P\P.C\C.html.
            string relativePath = System.IO.Path.Combine(protocol, System.IO.Path.Combine(protocol + "." + deviceType, deviceType + ".html"));
            Mediator.Mediator.ContextHelpContentSend(HEL.LibraryDirectories.LibraryResourcesRootDir, relativePath);
        }

        void PresetSelectorView_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.UniformGrid uniformGrid = new System.Windows.Controls.Primitives.UniformGrid();
            PresetSelectorViewModel viewModel = (PresetSelectorViewModel)DataContext;

            int PresetsCount = viewModel.VE.VE.ActivePresets.Count();
            // Rows is the count of active presets divided by four, rounded up, and includes
            // presets skipped below; 9 presets give 9/4 = 2, plus one for the remainder, so 3
            // rows.
            int Rows = PresetsCount / ColumnsCount;
            if (PresetsCount % ColumnsCount != 0)
                Rows++;
            // Only one to three rows change the window height; larger counts keep the current
            // height.
            CalculateControlDimensions(Rows);
            uniformGrid.Rows = Rows;
            uniformGrid.Columns = ColumnsCount;

            CanvasList = new List<VEMiniatureCanvas>();
            for(int presetIndex = 0; presetIndex < PresetsCount; presetIndex++)
            {
                string presetName = viewModel.VE.VE.Presets[presetIndex]?.Name;
                // Skips null presets, the OUT_OF_RANGE entry and names ending in 90; the null test
                // short-circuits before EndsWith is reached.
                if ((presetName == "OUT_OF_RANGE") || ((viewModel.VE.VE.Presets[presetIndex] == null) || (presetName.EndsWith("90")))) //special preset which has to be ignored + PlcObject prests
                    continue;

                System.Windows.Controls.Button presetButton = new System.Windows.Controls.Button();
                presetButton.Width = 90;
                presetButton.Height = 90;
                presetButton.MaxWidth = 90;
                presetButton.MaxHeight = 90;
                presetButton.ClipToBounds = true;
                // The Tag keeps the preset index so button_Click can turn it back into a
                // ComposePreset.
                presetButton.Tag = presetIndex;
                presetButton.Click += button_Click;
                
                VEMiniatureCanvas presetCanvas = new VEMiniatureCanvas();
                presetCanvas.Width = 80;
                presetCanvas.Height = 80;
                presetCanvas.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(178, 128, 128, 128));
                // The index string parses to the ComposePreset with that numeric value, so index 3
                // maps to value 3; VisualProducer supplies the cached visuals that are drawn.
                presetCanvas.AttachVe(viewModel.VE, (ComposePreset)Enum.Parse(typeof (ComposePreset), presetIndex.ToString()), VisualProducer, false);
                presetCanvas.MouseEnter += presetCanvas_MouseEnter;
                presetCanvas.Draw();

                CanvasList.Add(presetCanvas);
                presetButton.Content = presetCanvas;

                // The tooltip names the preset by its DisplayName phrase when there is one,
                // otherwise by the ComposePreset enum name.
                presetButton.ToolTip = String.Format("Class: {0}, Preset: {1}", viewModel.VE.StandardROMObjectProperties.Class, viewModel.VE.VE.Presets[presetIndex]?.DisplayName != null ? viewModel.VE.VE.Presets[presetIndex]?.DisplayName.Phrase : ((ComposePreset)Enum.Parse(typeof (ComposePreset), presetIndex.ToString())).ToString());
                uniformGrid.Children.Add(presetButton);
            }
            scrollViewer.Content = uniformGrid;

            Mouse.OverrideCursor = null;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Parses the Tag index the same way the canvas was attached, so the chosen value
            // matches the clicked preview.
            Preset = (ComposePreset)Enum.Parse(typeof (ComposePreset), ((System.Windows.Controls.Button) sender).Tag.ToString());
            PresetSelectorViewModel viewModel = (PresetSelectorViewModel) DataContext;
            Close();
        }

        void PresetSelectorView_Closed(object sender, EventArgs e)
        {
            foreach (VEMiniatureCanvas canvas in CanvasList)
            {
                canvas.DetachVisuals();
            }
        }

        private IList<WELLERO.Visuals.DisplayOnly.DisplayOnlyVisual> VisualProducer(VEInVDProperties ve, ComposePreset preset)
        {
            return RenderedPresetCache.GetVisuals(ve, preset);
        }

        private void CalculateControlDimensions(int rows)
        {
            // MinHeight and MaxHeight equal Height, so the window cannot be resized vertically.
            switch (rows)
            {
                case 1:
                    MinHeight = Rows1Height;
                    MaxHeight = Rows1Height;
                    Height = Rows1Height;
                    break;
                case 2:
                    MinHeight = Rows2Height;
                    MaxHeight = Rows2Height;
                    Height = Rows2Height;
                    break;
                case 3:
                    MinHeight = Rows3Height;
                    MaxHeight = Rows3Height;
                    Height = Rows3Height;
                    break;
            }
        }

        private List<VEMiniatureCanvas> CanvasList { get; set; }
        public ComposePreset Preset { get { return preset; } set { preset = value; }}
    }
}
