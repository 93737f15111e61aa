/*
 * Code-behind for a WPF window that hands its behaviour to a HostConfigurationSectionViewModel
 * taken from DataContext. On load it gives the view model a way to close the window, a handler for
 * its Closing event and itself as the message box service. Selection changes in four tree views
 * are copied into the view model's VM and ISO storage properties. The add and remove buttons call
 * the view model's matching storage methods.
 */
using EvveVex.Integrations.Common;
using EvveVex.SmartDeployment.Extensions;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;
using System.Windows;
using System.Windows.Controls;


namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// Interaction logic for HostConfigurationWindow.xaml
    /// </summary>
    public partial class HostConfigurationWindow : Window, IMessageBoxService
    {
        public HostConfigurationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wiring waits for Loaded, so DataContext must hold the section view model by then;
        /// otherwise the view model gets no close action, closing hook or message box service.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is HostConfigurationSectionViewModel viewModel)
            {
                viewModel.CloseAction = Close;
                Closing += viewModel.SectionConfigurationWindow_Closing;
                viewModel.MessageBoxService = this;
            }

        }

        /// <summary>
        /// Passing this as owner makes each message box belong to this window rather than appear
        /// unowned.
        /// </summary>
        MessageBoxResult IMessageBoxService.Show(string message, string caption) => MessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => MessageBox.Show(this, message, caption, button, image);
        /// <summary>
        /// The as cast stores null whenever the selected node is not a StorageDeviceViewModel, such
        /// as a host node, so the view model sees no VM storage selected.
        /// </summary>
        private void VMHostsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is HostConfigurationSectionViewModel viewModel)
                viewModel.SelectedVMStorage = e.NewValue as StorageDeviceViewModel;
        }

        /// <summary>
        /// The target selection is kept only when a HostViewModel node is picked; any other node
        /// clears it to null.
        /// </summary>
        private void VMTargetHostsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is HostConfigurationSectionViewModel viewModel)
                viewModel.SelectedTargetVMStorage= e.NewValue as HostViewModel;
        }

        private void ISOHostsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is HostConfigurationSectionViewModel viewModel)
                viewModel.SelectedISOStorage = e.NewValue as StorageDeviceViewModel;
        }

        private void ISOTargetHostsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is HostConfigurationSectionViewModel viewModel)
                viewModel.SelectedTargetISOStorage= e.NewValue as HostViewModel;
        }

        /// <summary>
        /// When DataContext is not the section view model, the null-conditional call is skipped and
        /// the click does nothing.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HostConfigurationSectionViewModel)?.VMStorageAdd();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HostConfigurationSectionViewModel)?.VMStorageRemove();
        }

        private void ISOAddButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HostConfigurationSectionViewModel)?.ISOStorageAdd();
        }

        private void ISORemoveButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as HostConfigurationSectionViewModel)?.ISOStorageRemove();
        }
    }
}
