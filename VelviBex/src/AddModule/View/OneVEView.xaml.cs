/*
 * Draws a miniature of a device's VE when its canvas loads: the handler takes the Device from the
 * canvas's DataContext, wraps its VE properties in a new VEInVDProperties, attaches that with the
 * Configuration preset and VisualProducer as the visual source, then draws.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VelviBex.AddModule.View;
using VelviBex.Canvas;
using WELLERO.Visuals;
using VelviBex.AddModule.DataObjects;
using WELLERO.Visuals.DisplayOnly;
using WELLERO.Model;
using VelviBex.AddModule.ViewModel;

namespace VelviBex.AddModule.View
{
    /// <summary>
    /// Interaction logic for OneVEView.xaml
    /// </summary>
    public partial class OneVEView : UserControl
    {
        public OneVEView()
        {
            InitializeComponent();
        }

        private void VEMiniatureCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // This cast and the Device cast below throw if the sender or its DataContext is
            // another type.
            VEMiniatureCanvas ca = (VEMiniatureCanvas)sender;

            Device _device = (Device)ca.DataContext;

            VEProperties vep = _device.veInVDProperties.VE;

            VEInVDProperties ve = new VEInVDProperties();

            ve.AttachVEProperties(vep);

            ca.AttachVe(ve, ComposePreset.Configuration, VisualProducer, false);

            ca.Draw();
        }

        private IList<DisplayOnlyVisual> VisualProducer(VEInVDProperties ve, ComposePreset preset)
        {
            // Builds the visuals without VE translation, passing 0.125 and the given preset
            // through unchanged.
            return ve.CreateVisualsWithoutVETranslation(0.125, preset);
        }
    }
}
