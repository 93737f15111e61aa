using System;
using System.Windows;
using System.Windows.Controls;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View.Template
{
    /// <summary>
    /// Interaction logic for NetworkConfigurationWindow.xaml
    /// </summary>
    public partial class NetworkConfigurationWindow : Window, IMessageBoxService
    {
        private bool _showingAdapters;

        public NetworkConfigurationWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is NetworkConfigurationSectionViewModel viewModel)
            {
                viewModel.CloseAction = Close;
                Closing += viewModel.SectionConfigurationWindow_Closing;
                viewModel.MessageBoxService = this;
            }
        }

        // The physical adapters of a Linux bridge are a multiple selection, which can't be bound: the list shows the
        // adapters of the selected bridge, and what the user selects goes into the bridge's SelectedAdapters.
        // Both lists change with the selected host, so the bridge's adapters are shown once both bindings are done.
        private void BridgesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowBridgeAdapters));
        }

        private void ShowBridgeAdapters()
        {
            var bridge = BridgesListBox.SelectedItem as LinuxBridgeViewModel;
            _showingAdapters = true;
            AdaptersListBox.SelectedItems.Clear();
            if (bridge?.SelectedAdapters != null)
            {
                foreach (var adapter in bridge.SelectedAdapters)
                    AdaptersListBox.SelectedItems.Add(adapter);
            }
            AdaptersListBox.IsEnabled = bridge != null && !bridge.IsReadOnly;
            _showingAdapters = false;
        }

        private void AdaptersListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only what the user selects in the list counts: a new host's adapter list also clears the selection.
            var bridge = BridgesListBox.SelectedItem as LinuxBridgeViewModel;
            if (_showingAdapters || !AdaptersListBox.IsKeyboardFocusWithin || bridge?.SelectedAdapters == null)
                return;

            foreach (PhysicalAdapterViewModel adapter in e.RemovedItems)
                bridge.SelectedAdapters.Remove(adapter);
            foreach (PhysicalAdapterViewModel adapter in e.AddedItems)
                bridge.SelectedAdapters.Add(adapter);
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => MessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => MessageBox.Show(this, message, caption, button, image);
    }
}
