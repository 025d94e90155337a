/*
 * Dialog that fills year, month, day, hour and minute spinners from this computer's current local
 * time and lets the user edit them within fixed ranges. On Set, it sends the five values to the
 * board through ConToPcb.Singleton and then closes.
 */
using System;
using System.Windows;
using ALDADEX.StandardControls;
using VelviBex.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Sets the board's clock; it starts at this computer's local time.
    /// </summary>
    public partial class SetLocalTimeDialog : Window
    {
        public SetLocalTimeDialog()
        {
            InitializeComponent();
            DateTime now = DateTime.Now;
            Init(numYear, 2000, 2099, now.Year);
            Init(numMonth, 1, 12, now.Month);
            Init(numDay, 1, 31, now.Day);
            Init(numHour, 0, 23, now.Hour);
            Init(numMinute, 0, 59, now.Minute);
        }

        private static void Init(NumericUpDown field, decimal minimum, decimal maximum, int value)
        {
            field.Minimum = minimum;
            field.Maximum = maximum;
            field.Value = value;
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            ConToPcb.Singleton.SendSetLocalTime((int)numYear.Value, (int)numMonth.Value, (int)numDay.Value, (int)numHour.Value, (int)numMinute.Value);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
