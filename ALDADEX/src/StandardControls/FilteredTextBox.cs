/*
 * Keeps the text box to one set of characters. Typed text is checked as it arrives and pasted text
 * through a pasting handler, both by IsAllowed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ALDADEX.StandardControls
{
    /// <summary>
    /// TextBox that takes only the characters in AllowedCharacters, typed or pasted; by default
    /// those of a phone number.
    /// </summary>
    public class FilteredTextBox : TextBox
    {
        public FilteredTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        public string AllowedCharacters { get; set; } = "0123456789+ ";

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // Marking the input handled keeps it out of the box, so "12a" is refused whole, not
            // just its letter.
            e.Handled = !IsAllowed(e.Text);
            base.OnPreviewTextInput(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(typeof(string)) as string;
            // A paste with no string form is cancelled too.
            if (text == null || !IsAllowed(text))
                e.CancelCommand();
        }

        private bool IsAllowed(string text)
        {
            // Empty text passes, since All holds on no characters.
            return text.All(c => AllowedCharacters.IndexOf(c) >= 0);
        }
    }
}
