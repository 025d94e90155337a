using System.Windows;
using Utils.Localisation;

namespace ALDADEX.Dialogs
{
    /// <summary>
    /// Multi-line editor of one text of the element (its name or tooltip); OK stores the text as
    /// a long text.
    /// </summary>
    public partial class EditLongTextDialog : Window
    {
        private readonly XmlLocalString iText;

        public EditLongTextDialog(XmlLocalString text)
        {
            InitializeComponent();
            iText = text;
            textBoxText.Text = text.DefaultPhrase;
        }

        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            iText.DefaultPhrase = textBoxText.Text;
            iText.Type = XmlLocalStringType.LongText;
            DialogResult = true;
        }
    }
}
