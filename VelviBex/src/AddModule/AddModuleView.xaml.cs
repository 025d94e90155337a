/*
 * Hosts the add-module dialog and adapts it to one protocol by creating a matching view model, to
 * which nearly every button, selection and key handler delegates. The window takes part in the
 * mediator message scheme. It registers on load for DragAndDropFinished, closes itself with a true
 * result when that message carries true, and on closing unregisters and broadcasts false if no
 * result was set. ZWIR device and gateway fields are copied by hand between controls and the
 * window's DataContext in both directions, and each edit triggers revalidation. A custom
 * mouse-wheel handler scrolls the module list at a fixed rate.
 */
#region System Imports

using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

#endregion

#region WPF Imports

using System.Windows;
using System.Windows.Input;

#endregion

#region Custom Imports

using WELLERO.Model;
using WELLERO.Helpers;
using VelviBex.Mediator;
using VelviBex.ViewModel;
using VelviBex.AddModule.Model;
using VelviBex.AddModule.ViewModel;
using VelviBex.AddModule.DataObjects;

#endregion

#region System Imports

using System.Windows.Controls;

#endregion

namespace VelviBex.AddModule
{
    /// <summary>
    /// Interaction logic for AddModule.xaml
    /// </summary>
    public partial class AddModuleView : Window, IColleague
    {
        private const bool DEBUG_ON = false;

        /// <summary>
        /// The protocol-specific view model chosen in ConstructViewModel; the Next, Prev and Add
        /// buttons and every validation call go through it, so it must exist before Loaded fires.
        /// </summary>
        BaseAddModuleViewModel viewModel;
        /// <summary>
        /// Set only for ZWIR, alongside viewModel, so RadioButton_Checked can reach SetAction; it
        /// stays null for other protocols, which makes that handler do nothing.
        /// </summary>
        ZwirViewModel zwirViewModel;

        #region Public Properties - GatewaysList & ZwirDevicesList

        public ObservableCollection<GatewayData> GatewaysList { get; set; }
        public ObservableCollection<ZwirDevice> ZwirDevicesList { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the dialog for adding a new module of the given protocol; the view model is
        /// initialised with no existing VE.
        /// </summary>
        public AddModuleView(ApplicationMainViewModel amVM, VEProtocol vEProtocol)
        //Add
        {
            InitializeComponent();

            SetTitle(vEProtocol);                   // sets the title (EnOcean, Brinotia ...)

            ConstructViewModel(amVM, vEProtocol);

            this.KeyDown += new KeyEventHandler(RibbonWindow_KeyDown);
            this.Loaded += new RoutedEventHandler(AddModule_Loaded);
        }

        /// <summary>
        /// Opens the dialog on an existing VE, whose protocol is read from its ROM properties
        /// rather than passed in.
        /// </summary>
        public AddModuleView(ApplicationMainViewModel amVM, VEInVDProperties ve, AddModuleActions action)
        //Modify & Duplicate
        {
            InitializeComponent();

            VEProtocol protocol = MemCellHelper.ParseProtocol(ve.StandardROMObjectProperties.Protocol);

            SetTitle(protocol);                     // sets the title (EnOcean, Brinotia ...)

            ConstructViewModel(amVM, protocol, ve);

            // This must follow ConstructViewModel because Model belongs to the view model created
            // there; it is also set before Loaded, so the first HandleNext already sees the
            // action.
            viewModel.Model.Action = action;

            this.KeyDown += new KeyEventHandler(RibbonWindow_KeyDown);
            this.Loaded += new RoutedEventHandler(AddModule_Loaded);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs once the window is shown. It starts listening for drag-and-drop completion,
        /// collapses every step tab, and lets the view model reveal the first step through
        /// HandleNext.
        /// </summary>
        private void AddModule_Loaded(object sender, RoutedEventArgs e)
        {
            Mediator.Mediator.Register(this, MediatorMessages.DragAndDropFinished);

            // hide all ZWIR specific tabs untill user has validated some info
            tabError.Visibility = System.Windows.Visibility.Collapsed;

            tabProtocols.Visibility = System.Windows.Visibility.Collapsed;
            tabModulesOffline.Visibility = System.Windows.Visibility.Collapsed;
            tabGatewaysInProject.Visibility = System.Windows.Visibility.Collapsed;
            tabPresets.Visibility = System.Windows.Visibility.Collapsed;

            tabScanning.Visibility = System.Windows.Visibility.Collapsed;

            tabDevicesZWIR.Visibility = System.Windows.Visibility.Collapsed;
            tabRegisterGatewayZWIR.Visibility = System.Windows.Visibility.Collapsed;
            tabRegisterModuleZWIR.Visibility = System.Windows.Visibility.Collapsed;
            tabSelectActionZWIR.Visibility = System.Windows.Visibility.Collapsed;

            viewModel.HandleNext();
        }

        private void RibbonWindow_Closing(object sender, CancelEventArgs e)
        {
            viewModel.CancelPendingRequest();
            // Unregistering before the broadcast below keeps this closing window from receiving
            // its own message.
            Mediator.Mediator.UnRegister(this);

            // A null result means the window was not closed through MessageNotification, which
            // sets true first, so listeners are told the drag-and-drop ended without success.
            if (DialogResult == null)
            {
                Mediator.Mediator.NotifyColleagues(MediatorMessages.DragAndDropFinished, false);
            }
        }

        private void SetTitle(VEProtocol vEProtocol)
        {
            // Protocols not listed here leave the title unchanged.
            switch (vEProtocol)
            {
                case VEProtocol.BRINOTIA:
                    this.Title = View.AddModule_Res.TitleBrinotia;
                    break;
                case VEProtocol.ENOCEAN:
                    this.Title = View.AddModule_Res.TitleEnOcean;
                    break;
                case VEProtocol.ZWIR:
                    this.Title = View.AddModule_Res.TitleZWIR;
                    break;
                case VEProtocol.LAN:
                case VEProtocol.LAN9IN1:
                    this.Title = View.AddModule_Res.TitleLAN;
                    break;
            }
        }

        public BaseAddModuleViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
        }

        /// <summary>
        /// The args for DragAndDropFinished must be a bool. When it is true, the dialog result is
        /// set and the window closes, and RibbonWindow_Closing then skips its false broadcast
        /// because the result is no longer null.
        /// </summary>
        public virtual void MessageNotification(string message, object args)
        {
            switch (message)
            {
                case MediatorMessages.DragAndDropFinished:

                    if ((bool)args)
                    {
                        DialogResult = true;
                        Close();
                    }
                    break;
            }
        }

        #endregion

        #region Construct View Model

        /// <summary>
        /// Maps the protocol to its view model: LAN and LAN9IN1 share one, and unlisted protocols
        /// get the generic model over Device. Init receives ve, which is null on the add path.
        /// </summary>
        private void ConstructViewModel(ApplicationMainViewModel applicationMainViewModel, VEProtocol vEProtocol, VEInVDProperties ve = null)
        {
            switch (vEProtocol)
            {
                case VEProtocol.ZWIR:
                    zwirViewModel = new ZwirViewModel(applicationMainViewModel.ProjectViewModel, this);
                    viewModel = zwirViewModel;
                    break;
                case VEProtocol.BRINOTIA:
                    viewModel = new BrinotiaViewModel(applicationMainViewModel.ProjectViewModel, this);
                    break;
                case VEProtocol.ENOCEAN:
                    viewModel = new EnOceanViewModel(applicationMainViewModel.ProjectViewModel, this);
                    break;
                case VEProtocol.LAN:
                case VEProtocol.LAN9IN1:
                    viewModel = new LanViewModel(applicationMainViewModel.ProjectViewModel, this);
                    break;
                // Any other protocol falls back to the generic view model.
                default:
                    viewModel = new AddModuleViewModel<VelviBex.AddModule.DataObjects.Device>(applicationMainViewModel.ProjectViewModel, this);
                    break;
            }

            viewModel.Init(ve);
        }

        #endregion

        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AddOffline();
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            viewModel.HandleNext();
        }

        private void ButtonPrev_Click(object sender, RoutedEventArgs e)
        {
            viewModel.HanldePrev();
        }

        /// <summary>
        /// Toggles the extra ZWIR gateway panel and swaps the button label between its more and
        /// less texts. Hidden keeps the panel's layout space, unlike the Collapsed used for tabs.
        /// </summary>
        private void ButtonOther_Click(object sender, RoutedEventArgs e)
        {
            if (ZwirGWmore.Visibility == System.Windows.Visibility.Visible)
            {
                ZwirGWmore.Visibility = System.Windows.Visibility.Hidden;
                other.Content = View.AddModule_Res.more;
            }
            else
            {
                ZwirGWmore.Visibility = System.Windows.Visibility.Visible;
                other.Content = View.AddModule_Res.less;
            }
        }

        /// <summary>
        /// Sends the context help page for the selected module. For example, a protocol value of 5
        /// and a class "Dimmer" give 5\5.Dimmer\Dimmer.html under the library resources root.
        /// Validation runs even when the selection is cleared.
        /// </summary>
        private void modulesForProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Device listItem = modulesForProtocol.SelectedItem as Device;
            if (listItem != null)
            {
                string protocol = MemCellHelper.GetProtocolValue(listItem.veInVDProperties.VE.Protocol).ToString();
                string className = listItem.veInVDProperties.VE.Class.ToString();
                Mediator.Mediator.ContextHelpContentSend(HEL.LibraryDirectories.LibraryResourcesRootDir,
                                System.IO.Path.Combine(protocol, System.IO.Path.Combine(protocol + "." + className, className + ".html")));
            }

            viewModel.ValidateTab();
        }

        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.ValidateTab();
        }

        private void gateways_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.ValidateTab();
        }


        private void ZwirDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.ValidateTab();
        }


        /// <summary>
        /// The ZWIR handlers test the window's DataContext, not the sender's. The edited value is
        /// written into the model only when that context is of the expected type, and the tab is
        /// then revalidated.
        /// </summary>
        private void ZwirFactoryPSK_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ZwirDevice)
            {
                PasswordBox passwordBox = (PasswordBox)sender;
                (DataContext as ZwirDevice).FactoryPSK = passwordBox.Password;
                viewModel.ValidateTab();
            }
        }

        private void ZwirAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is ZwirDevice)
            {
                TextBox textBox = (TextBox)sender;
                (DataContext as ZwirDevice).IPv6Address = textBox.Text;
                viewModel.ValidateTab();
            }
        }

        //Here we set the Password specifically when Data is loaded from Server
        private void ZwirPasswordBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ZwirDevice)
            {
                PasswordBox passwordBox = (PasswordBox)sender;
                // Fills the box from the model when a new device object arrives; this is the
                // reverse direction of ZwirFactoryPSK_PasswordChanged.
                passwordBox.Password = (DataContext as ZwirDevice).FactoryPSK;
            }
        }

        private void ZwirGWRadioChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ZwirGateway)
            {
                ComboBox comboBox = (ComboBox)sender;
                (DataContext as ZwirGateway).RadioChannel = (NameValuePair)comboBox.SelectedItem;
                viewModel.ValidateTab();
            }
        }

        private void ZwirGWModulation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ZwirGateway)
            {
                ComboBox comboBox = (ComboBox)sender;
                (DataContext as ZwirGateway).Modulation = (NameValuePair)comboBox.SelectedItem;
                viewModel.ValidateTab();
            }
        }

        //Here we set the Index specifically when Data is loaded from Server
        private void ZwirGWModulation_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ZwirGateway)
            {
                // Selects the combo entry that matches the model's modulation, so a gateway loaded
                // from elsewhere shows its stored value.
                ZwirGWModulation.SelectedIndex = ZwirGateway.GetModulationIndex((DataContext as ZwirGateway).Modulation);
            }
        }

        //Here we set the Index specifically when Data is loaded from Server
        private void ZwirGWRadioChannel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ZwirGateway)
            {
                ZwirGWRadioChannel.SelectedIndex = ZwirGateway.GetRadioChannelIndex((DataContext as ZwirGateway).RadioChannel);
            }
        }

        private void ZwirPANID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (DataContext is ZwirGateway)
            {
                TextBox textBox = (TextBox)sender;
                // If the text does not convert, it is cleared and PanID keeps its previous value;
                // validation runs in both cases.
                try
                {
                    (DataContext as ZwirGateway).PanID = BaseAddModuleModel.StringToInt(textBox.Text);
                }
                catch (Exception)
                {
                    textBox.Text = "";
                }
                viewModel.ValidateTab();
            }
        }


        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is checked explicitly because it is a nullable bool. The button's Content
            // must be a string, since it is passed on as the action name.
            if (((RadioButton)sender).IsChecked == true && zwirViewModel != null)
            {
                RadioButton rButton = (RadioButton)sender;
                zwirViewModel.SetAction((string)rButton.Content);
            }
        }

        private void RibbonWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the main window's context help only on the second tab; amw is null when the
            // main window is of another type.
            if (tab.SelectedIndex == 1 && e.Key == Key.F1)
            {
                var amw = Application.Current.MainWindow as VelviBex.View.ApplicationMainView;
                amw.ShowContextHelp();
            }
        }
        /// Return the first ScrollViewer child from a dependency object's visual tree.
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer)
            { return o; }

            // Searches depth-first, so a child's whole subtree is searched before the next
            // sibling; null is returned when no ScrollViewer exists below o.
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result == null)
                    continue;
                else
                    return result;
            }
            return null;
        }
        /// <summary>
        /// Divisor for wheel deltas: a standard notch of 120 moves the offset by 1.0.
        /// </summary>
        private double scrollSpeed = 120.0;
        /// <summary>
        /// Replaces the default wheel scrolling of the module list with a clamped fixed step. For
        /// example, at offset 5.0 one notch down (Delta -120) gives 5.0 + 1.0 = 6.0.
        /// </summary>
        private void modulesForProtocol_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var container = sender as DependencyObject;

            if (GetScrollViewer(container) is ScrollViewer scrollViewer)
            {
                // Delta is positive when the wheel turns away from the user, so it is subtracted
                // to scroll up.
                double newVerticalPos = scrollViewer.VerticalOffset - e.Delta / scrollSpeed;

                // Clamps the target to the range 0 through ExtentHeight.
                if (newVerticalPos < 0)
                {
                    scrollViewer.ScrollToVerticalOffset(0.0);
                }
                else if (newVerticalPos > scrollViewer.ExtentHeight)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
                }
                else
                {
                    scrollViewer.ScrollToVerticalOffset(newVerticalPos);
                }
                // Marking the preview event handled keeps the bubbling MouseWheel from scrolling
                // the list a second time.
                e.Handled = true;
            }
            else
            {
                throw new NotSupportedException(
                    "ScrollSpeed Attached Property is not attached to an element containing a ScrollViewer.");
            }
        }
    }
}
