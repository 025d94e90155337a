/*
 * Links a row of text boxes, such as the four octets of an IPv4 address, so that typing moves
 * between them. Only digit text is accepted. A third digit or a period advances focus, and
 * Backspace in an empty box steps back. The constructor hooks three handlers on each box and keeps
 * the array, whose order defines next and previous; a null array attaches nothing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelviBex.Utils
{
    class IPTextBoxFilters
    {
        private TextBox[] ipTextBoxes = null;


        public IPTextBoxFilters(TextBox[] ipTextBoxes)
        {
            this.ipTextBoxes = ipTextBoxes;

            if (this.ipTextBoxes != null)
            {
                foreach (TextBox tb in this.ipTextBoxes)
                {
                    tb.PreviewKeyDown += ipTextBox_PreviewKeyDown;
                    tb.KeyUp += ipTextBox_KeyUp;
                    tb.PreviewTextInput += ipTextBox_PreviewTextInput;
                }
            }
        }
        public IPTextBoxFilters(TextBox ipA, TextBox ipB, TextBox ipC, TextBox ipD) : this(new TextBox[] { ipA, ipB, ipC, ipD }) { }

        void ipTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any composed text that is not all digits is marked handled and never reaches the
            // box; for example "7" passes while "a" or "." is swallowed.
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
        }

        void ipTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Only an unshifted digit key advances, so Shift+digit symbols and navigation keys
            // never jump; KeyUp fires after the text has changed, so Length 3 means the third
            // digit was just entered.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                && !e.KeyboardDevice.IsKeyDown(Key.LeftShift) && !e.KeyboardDevice.IsKeyDown(Key.RightShift))
            {

                if ((sender as TextBox).Text.Length == 3)
                {
                    this.IPFocusNext(sender as TextBox);
                }
            }
        }

        void ipTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox ipTextBox = sender as TextBox;

            // A period from either keyboard advances only when the box already has text, and is
            // always swallowed.
            if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                if (ipTextBox.Text.Length > 0)
                    IPFocusNext(ipTextBox);
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // Backspace in an empty box moves back instead; in a non-empty box it deletes
                // normally.
                if (ipTextBox.Text.Length == 0)
                {
                    IPFocusPrev(ipTextBox);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        void IPFocusNext(TextBox after)
        {
            TextBox next = null;

            // Linear search for the sender; the last box has no successor, so next stays null and
            // focus does not move.
            for (int i = 0; this.ipTextBoxes != null && i < this.ipTextBoxes.Length; i++)
                if (this.ipTextBoxes[i] == after && i + 1 < this.ipTextBoxes.Length)
                    next = this.ipTextBoxes[i + 1];

            if (next != null)
            {

                next.Focus();
            }


        }

        void IPFocusPrev(TextBox before)
        {

            TextBox prev = null;
            
             for (int i = 0; this.ipTextBoxes != null && i < this.ipTextBoxes.Length; i++)
                 if (this.ipTextBoxes[i] == before && i > 0)
                     prev = this.ipTextBoxes[i - 1];
            if (prev != null)
            {
                    prev.Focus();
                    // Puts the caret at the end, so a further Backspace deletes the previous box's
                    // last digit.
                    prev.Select(prev.Text.Length, 0);
                
            }
        }
    }
}
