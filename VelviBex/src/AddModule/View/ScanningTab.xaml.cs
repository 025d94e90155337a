/*
 * Shows a per-second countdown for a scanning step in a user control. The constructor sets up a
 * one-second DispatcherTimer that does not run until Start. Start installs a name/value pair,
 * shows the progress bar and counter, and restarts the timer. Each tick then lowers the pair's
 * Value toward zero and redraws it. Stop hides both elements and halts the timer. Start, the ticks
 * and Stop all share the values field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using VelviBex.AddModule.DataObjects;

namespace VelviBex.AddModule.View
{
    /// <summary>
    /// Interaction logic for ScanningTab.xaml
    /// </summary>
    public partial class ScanningTab : UserControl
    {
        private DispatcherTimer iCountDownTimer;
        public NameValuePair values;

        public ScanningTab()
        {
            // A default pair is set before any Start call so that Stop or a tick never reads a
            // null pair.
            values = new NameValuePair(10);
            
            iCountDownTimer = new DispatcherTimer();
            iCountDownTimer.Interval = TimeSpan.FromSeconds(1);
            iCountDownTimer.Tick += new EventHandler(iCountDownTimer_Tick);
           
            InitializeComponent();
           
        }

        void iCountDownTimer_Tick(object sender, EventArgs e)
        {
            textScanning.Text = values.Name;
            // The guard holds Value at zero, and later ticks only redraw it: starting at 3, the
            // ticks show 2, 1, 0 and then 0 in red until Stop.
            if (values.Value > 0)
                 values.Value--;
            counterStep.Text = values.Value.ToString();
            if (values.Value == 0)
            {
                counterStep.Foreground = Brushes.Red;
            }
        }

        public void Start(NameValuePair v)
        {
            values = v;
            progressBarStep.Visibility = Visibility.Visible;
            counterStep.Visibility = Visibility.Visible;
            textScanning.Text = values.Name;
            // Stopping first restarts the interval, so the first tick comes a full second after
            // Start even if a countdown was already running.
            iCountDownTimer.Stop();
            iCountDownTimer.Start();
            counterStep.Text = values.Value.ToString();
            // Clears the red left by an earlier countdown that reached zero.
            counterStep.Foreground = Brushes.White;
        }

        public void Stop()
        {
            textScanning.Text = values.Name;
            progressBarStep.Visibility = Visibility.Hidden;
            counterStep.Visibility = Visibility.Hidden;
            iCountDownTimer.Stop();
        }
    }
}
