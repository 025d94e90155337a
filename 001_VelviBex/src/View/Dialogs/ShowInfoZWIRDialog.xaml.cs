using System.Windows;
using VelviBex.AddModule.View;
using VelviBex.ViewModel;
using WELLERO.Model;

namespace VelviBex.View.Dialogs
{
    /// <summary>
    /// Shows the name, object id, class and protocol of a radio module on the drawing, with the
    /// network data kept in its ROM: interface, IPv6 address, radio channel, modulation and PAN id.
    /// </summary>
    public partial class ShowInfoZWIRDialog : Window
    {
        public ShowInfoZWIRDialog(VEInVDProperties ve)
        {
            InitializeComponent();
            textBlockInfo.Text = string.Format("{0}\nId: {1}\nClass: {2}\nProtocol: {3}\nInterface: {4}\n{5}: {6}\n{7}: {8}\n{9}: {10}\n{11}: {12}",
                ve.VE.VectorElementName.Phrase, ve.StandardROMObjectProperties.ObjectId,
                ve.StandardROMObjectProperties.Class, ve.VE.Protocol,
                InclusionZWIRViewModel.GetInterface(ve),
                AddModule_Res.ZwirIPv6, InclusionZWIRViewModel.GetIPv6Address(ve),
                AddModule_Res.ZwirRadioCh, InclusionZWIRViewModel.GetFrequencyName(ve),
                AddModule_Res.ZwirModulation, InclusionZWIRViewModel.GetModulationName(ve),
                AddModule_Res.ZwirPANID, new InclusionZWIRViewModel(ve, null).GetPanid());
        }
    }
}
