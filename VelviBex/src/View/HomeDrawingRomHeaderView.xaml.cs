/*
 * Two-page dialog that edits a location header held in HomeDrawingRomHeaderViewModel. The
 * constructor copies the view model's longitude and latitude degrees, minutes and seconds into
 * numeric controls once. From then on, each control's ValueChanged handler writes its new value
 * straight back, so the view model holds the latest entry. Next and Prev swap the visible page and
 * the button set, and Accept closes with a true result only while the view model reports IsValid.
 */
using System;
using System.Windows;
using System.Windows.Media;
using VelviBex.ViewModel;
using System.Windows.Controls;

namespace VelviBex.View
{
    // ------------------- HomeDrawingRomHeaderView class -------------------
    public partial class HomeDrawingRomHeaderView
    {

        //=========================== Constructors region ===========================
        public HomeDrawingRomHeaderView(HomeDrawingRomHeaderViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = viewModel;

            // Copied once here; later view-model changes do not reach these controls, only the
            // control-to-view-model direction stays in sync.
            numLongitudeDegress.Value = ViewModel.LongitudeDegrees;
            numLongitudeMinutes.Value = ViewModel.LongitudeMinutes;
            numLongitudeSeconds.Value = ViewModel.LongitudeSeconds;

            numLatitudeDegress.Value = ViewModel.LatitudeDegrees;
            numLatitudeMinutes.Value = ViewModel.LatitudeMinutes;
            numLatitudeSeconds.Value = ViewModel.LatitudeSeconds;

            Loaded += HomeDrawingRomHeaderView_Loaded;
        }

        //=============================== Properties ===============================
        private HomeDrawingRomHeaderViewModel ViewModel { get; set; }

        //=============================== Handlers region ===============================

        private void HomeDrawingRomHeaderView_Loaded(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the first country is chosen so a country is set by default.
            if (cmbCountries.SelectedIndex == -1)
                cmbCountries.SelectedIndex = 0;
        }

        private void numLongitudeDegress_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Each of the six handlers copies one control's decimal value into the matching
            // view-model property.
            ViewModel.LongitudeDegrees = numLongitudeDegress.Value;
        }

        private void numLongitudeMinutes_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ViewModel.LongitudeMinutes = numLongitudeMinutes.Value;
        }

        private void numLongitudeSeconds_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ViewModel.LongitudeSeconds = numLongitudeSeconds.Value;
        }

        private void numLatitudeDegress_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ViewModel.LatitudeDegrees = numLatitudeDegress.Value;
        }

        private void numLatitudeMinutes_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ViewModel.LatitudeMinutes = numLatitudeMinutes.Value;
        }

        private void numLatitudeSeconds_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            ViewModel.LatitudeSeconds = numLatitudeSeconds.Value;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel returns a false result whatever was entered.
            DialogResult = false;
            this.Close();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps each page in the layout, so its space stays
            // reserved while the other page shows.
            pnlFirstPage.Visibility = Visibility.Hidden;
            pnlSecondPage.Visibility = Visibility.Visible;
            btnPrev.IsEnabled = true;
            btnNext.Visibility = Visibility.Collapsed;
            btnAccept.Visibility = Visibility.Visible;
            // The colour is set when page two opens and is not refreshed by later edits; Accept
            // stays clickable either way.
            btnAccept.Foreground = ViewModel.IsValid ? Brushes.White : Brushes.LightGray;
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            pnlSecondPage.Visibility = Visibility.Hidden;
            pnlFirstPage.Visibility = Visibility.Visible;
            btnPrev.IsEnabled = false;
            btnAccept.Visibility = Visibility.Collapsed;
            btnNext.Visibility = Visibility.Visible;
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // An invalid header leaves the dialog open with no message, since this handler only
            // returns.
            if (!ViewModel.IsValid)
                return;
            DialogResult = true;
            Close();
        }
    }
}
