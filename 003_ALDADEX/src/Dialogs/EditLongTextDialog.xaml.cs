using System.Windows;
using ALDADEX.TELBENIA;
using Utils.Localisation;

namespace ALDADEX.Dialogs
{
    /// <summary>
    /// Multi-line editor of the element's tooltip; OK stores the text as a long text.
    /// </summary>
    public partial class EditLongTextDialog : Window
    {
        private readonly TELBENIAComposeSerializationHelper iHelper;

        public EditLongTextDialog(TELBENIAComposeSerializationHelper helper)
        {
            InitializeComponent();
            iHelper = helper;
            textBoxText.Text = helper.ToolTip.DefaultPhrase;
        }

        private void okButtonClicked(object sender, RoutedEventArgs e)
        {
            iHelper.ToolTip.DefaultPhrase = textBoxText.Text;
            iHelper.ToolTip.Type = XmlLocalStringType.LongText;
            DialogResult = true;
        }
    }
}
