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
            textBlockInfo.Text = string.Format("{0}\n{1}: {2}\n{3}: {4}\n{5}: {6}\n{7}: {8}\n{9}: {10}\n{11}: {12}\n{13}: {14}\n{15}: {16}",
                ve.VE.VectorElementName.Phrase,
                ShowInfoZWIRDialog_Res.Id_Text, ve.StandardROMObjectProperties.ObjectId,
                ShowInfoZWIRDialog_Res.Class_Text, ve.StandardROMObjectProperties.Class,
                ShowInfoZWIRDialog_Res.Protocol_Text, ve.VE.Protocol,
                ShowInfoZWIRDialog_Res.Interface_Text, InclusionZWIRViewModel.GetInterface(ve),
                AddModule_Res.ZwirIPv6, InclusionZWIRViewModel.GetIPv6Address(ve),
                AddModule_Res.ZwirRadioCh, InclusionZWIRViewModel.GetFrequencyName(ve),
                AddModule_Res.ZwirModulation, InclusionZWIRViewModel.GetModulationName(ve),
                AddModule_Res.ZwirPANID, new InclusionZWIRViewModel(ve, null).GetPanid());
        }
    }
}
