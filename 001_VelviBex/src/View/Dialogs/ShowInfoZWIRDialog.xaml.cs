using System.Windows;
using WELLERO.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Shows the name, object id, class and protocol of a radio module on the drawing.
    /// </summary>
    public partial class ShowInfoZWIRDialog : Window
    {
        public ShowInfoZWIRDialog(VEInVDProperties ve)
        {
            InitializeComponent();
            textBlockInfo.Text = string.Format("{0}\nId: {1}\nClass: {2}\nProtocol: {3}",
                ve.VE.VectorElementName, ve.StandardROMObjectProperties.ObjectId,
                ve.StandardROMObjectProperties.Class, ve.VE.Protocol);
        }
    }
}
