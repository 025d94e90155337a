/*
 * Builds the picker's panel of collapsible element groups from the bound view model and rebuilds
 * it whenever that view model reports its manager was reinitialized. When the DataContext changes,
 * the view keeps the new VEPickerViewModel, subscribes to its reinitialization event and calls
 * reinitialize. reinitialize clears the dock panel, puts the protocols expander first, then adds
 * one expander per key of VEs. Expanding the protocols group refreshes protocols and gateways
 * through the project view model before its items are rebuilt. Mouse enter and leave on the panel
 * post a drag hint through the mediator.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelviBex.ViewModel;
using VelviBex.ViewModel.MainWorkArea;
using VelviBex.Utils;
using WELLERO.Model;
using VelviBex.Model;
using VelviBex.Mediator;

namespace VelviBex.View
{
	/// <summary>
	/// Interaction logic for VEPickerView.xaml
	/// </summary>
	public partial class VEPickerView : UserControl
	{
        /// <summary>
        /// Set from the DataContext; the rebuild methods read it without a null check, so they rely
        /// on a VEPickerViewModel having arrived first.
        /// </summary>
        private VEPickerViewModel vm = null;

        public VEPickerView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(VEPickerView_DataContextChanged);
        }

        void VEPickerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            vm = e.NewValue as VEPickerViewModel;
            // A context of another type leaves the current panel content unchanged.
            if (vm == null)
                return;
            vm.VEManagerReinitialized += new EventHandler(vm_VEManagerReinitialized);
            reinitialize();
        }

        private void reinitialize()
        {
            // Clearing first means reinitializeProtocols always sees an empty panel and inserts a
            // fresh protocols expander at index 0.
            dockPanelMain.Children.Clear();
            
            reinitializeProtocols();

            foreach (string klass in vm.VEs.Keys)
            {
                string FUNCTION = EnumLocalization.GetLocalizedString(VEStructuralCategory.Function);
                string LOGIC_COMPARISON = EnumLocalization.GetLocalizedString(VEStructuralCategory.LogicAndComparisonExpressions);
                string ARITHMETIC_OPERATIONS = EnumLocalization.GetLocalizedString(VEStructuralCategory.ArithmeticOperations);
                string TIMERS = EnumLocalization.GetLocalizedString(VEStructuralCategory.Timers);
                string TRIGGERS = EnumLocalization.GetLocalizedString(VEStructuralCategory.Triggers);

                Expander expander = new Expander();
                expander.Margin = new Thickness(2, 0, 2, 0);
                expander.SetValue(DockPanel.DockProperty, Dock.Top);
                expander.IsExpanded = false;
                expander.Header = klass;
                expander.ExpandDirection = System.Windows.Controls.ExpandDirection.Down;
                dockPanelMain.Children.Add(expander);

                ItemsControl itemControl = new ItemsControl()
                {
                    ItemsSource = vm.VEs[klass].OrderBy(a => a.VEProperties.Class)
                };

                expander.Content = itemControl;

                // Keys are localized strings, so they are compared with the localized names of
                // five categories, and only those groups get a transparent 130x10 gap below them.
                if (klass.Equals(FUNCTION) || klass.Equals(LOGIC_COMPARISON) || klass.Equals(ARITHMETIC_OPERATIONS) ||
                    klass.Equals(TIMERS) || klass.Equals(TRIGGERS))
                {
                    Border group_separator = new Border();
                    group_separator.Background = Brushes.Transparent;
                    group_separator.Width = 130;
                    group_separator.Height = 10;
                    group_separator.Margin = new System.Windows.Thickness(2, 5, 2, 5);
                    group_separator.CornerRadius = new System.Windows.CornerRadius(3);
                    group_separator.SetValue(DockPanel.DockProperty, Dock.Top);
                    dockPanelMain.Children.Add(group_separator);
                }
            }
        }

        private void reinitializeProtocols()
        {
            string PROTOCOLS = EnumLocalization.GetLocalizedString(VEStructuralCategory.Protocols);
            Expander expander = new Expander();
            expander.Margin = new Thickness(2, 0, 2, 0);
            expander.SetValue(DockPanel.DockProperty, Dock.Top);
            expander.IsExpanded = false;
            expander.Header = PROTOCOLS;
            expander.ExpandDirection = System.Windows.Controls.ExpandDirection.Down;
            expander.Expanded += new RoutedEventHandler(Expander_Expanded);

            // On an empty panel the new expander, with its Expanded handler, goes first; otherwise
            // the existing first child is reused and the new one is dropped.
            if (dockPanelMain.Children.Count == 0)
            {
                dockPanelMain.Children.Insert(0, expander);
            }
            else
            {
                expander = dockPanelMain.Children[0] as Expander;
            }

            // A non-empty ProtocolsVEs must hold the localized Protocols key or the indexer
            // throws; with no entries the expander keeps its previous content.
            if (vm.ProtocolsVEs.Count > 0)
            {
                ItemsControl itemControl = new ItemsControl()
                {
                    ItemsSource = vm.ProtocolsVEs[PROTOCOLS].OrderBy(a => a.VEProperties.Class)
                };

                expander.Content = itemControl;
            }

            Border group_separator = new Border();
            group_separator.Background = Brushes.Transparent;
            group_separator.Width = 130;
            group_separator.Height = 10;
            group_separator.Margin = new System.Windows.Thickness(2, 5, 2, 5);
            group_separator.CornerRadius = new System.Windows.CornerRadius(3);
            group_separator.SetValue(DockPanel.DockProperty, Dock.Top);
            dockPanelMain.Children.Add(group_separator);
        }

        private void vm_VEManagerReinitialized(object sender, EventArgs e)
        {
            // The sender is cast back to the view model and replaces the stored reference.
            vm = (VEPickerViewModel)sender;
            
            reinitialize();
        }

        private void dockPanelMain_MouseEnter(object sender, MouseEventArgs e)
        {
            // TimeSpan.MaxValue keeps the drag hint up while the pointer is over the panel;
            // leaving sends the same hint with TimeSpan.Zero.
            NotificationDescriptor notify = NotificationMessages.Hints.DragToMainCanvas(TimeSpan.MaxValue);
            Mediator.Mediator.NotifyColleagues("NotificationDescriptorSend", notify);
        }

        private void dockPanelMain_MouseLeave(object sender, MouseEventArgs e)
        {
            NotificationDescriptor notify = NotificationMessages.Hints.DragToMainCanvas(TimeSpan.Zero);
            Mediator.Mediator.NotifyColleagues("NotificationDescriptorSend", notify);
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // A wait cursor covers the refresh, which updates protocols and gateways through a
            // model built from the parent ProjectViewModel before the protocols content is
            // replaced.
            Mouse.OverrideCursor = Cursors.Wait;
            var parentProjectViewModel = vm.ParentViewModel as ProjectViewModel;
            var addModuleModel = new AddModule.Model.BaseAddModuleModel(parentProjectViewModel);
            addModuleModel.UpdateProtocolsAndGateways();
            reinitializeProtocols();
            Mouse.OverrideCursor = null;
        }
    }
}
