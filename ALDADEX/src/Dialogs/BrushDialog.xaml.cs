/*
 * Lets the user pick a solid color starting from a given brush, then either return it as
 * SelectedBrush or save it under a name as a shared brush XML file. A caller sets StartingBrush,
 * which pushes its color into the picker and records it as SelectedColor. OK stays disabled until
 * the picker reports a different color. OK then builds SelectedBrush from the picker, sets
 * DialogResult true and hides the window, while Cancel sets DialogResult false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Samples.CustomControls;

namespace ALDADEX.Dialogs
{
    public partial class BrushDialog : Window
    {
        public BrushDialog()
        {
            InitializeComponent();
        }

        private void okButtonClicked( object sender, RoutedEventArgs e )
        {
            // OK is disabled on every way out (OK, Cancel, closing), so the dialog stays disabled
            // until the next color change re-enables it.
            OKButton.IsEnabled = false;
            SelectedBrush = new SolidColorBrush(cPicker.SelectedColor);
            DialogResult = true;
            this.Hide();
        }

        private void cancelButtonClicked( object sender, RoutedEventArgs e )
        {
            OKButton.IsEnabled = false;
            DialogResult = false;
        }

        public Brush SelectedBrush
        {
            get; private set;
        }

        private Color SelectedColor
        {
            get; set;
        }

        private Brush fStartingBrush;
        public Brush StartingBrush
        {
            get
            {
                return fStartingBrush;
            }
            set
            {
                fStartingBrush = value;
                // The cast means any non-solid brush throws InvalidCastException, and a null value
                // throws NullReferenceException when Color is read.
                cPicker.SelectedColor = ( ( SolidColorBrush )value ).Color;
                SelectedColor = cPicker.SelectedColor;
                OKButton.IsEnabled = false;
            }
        }


        private void onSelectedColorChanged( object sender, RoutedPropertyChangedEventArgs<Color> e )
        {
            // This compares against the starting color only. Picking the starting color again
            // leaves OK enabled if it was already enabled.
            if (e.NewValue != SelectedColor)
            {
                OKButton.IsEnabled = true;
            }
        }

        protected override void OnClosing( CancelEventArgs e )
        {
            OKButton.IsEnabled = false;
            base.OnClosing( e );
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HEL.LibraryDirectories.EnsureDirectoriesExist();
            SharedPropertyNameDialog d = new SharedPropertyNameDialog("Brush", HEL.LibraryDirectories.LibrarySharedPropertiesBrushesDir);
            // Nothing is saved when the name dialog is cancelled or returns an empty name.
            if (d.ShowDialog() != true || string.IsNullOrEmpty(d.SharedPropertyName))
            {
                return;
            }
            WELLERO.PropertiesOfVisuals.SharedBrushSerializationHelper b = new WELLERO.PropertiesOfVisuals.SharedBrushSerializationHelper();
            b.Brush = new SolidColorBrush(cPicker.SelectedColor);
            // The file is named after the shared name plus .xml in the brushes directory, so the
            // name Red becomes Red.xml there.
            b.XmlSerialize(System.IO.Path.Combine(HEL.LibraryDirectories.LibrarySharedPropertiesBrushesDir, d.SharedPropertyName + ".xml"));
        }

    }
}
