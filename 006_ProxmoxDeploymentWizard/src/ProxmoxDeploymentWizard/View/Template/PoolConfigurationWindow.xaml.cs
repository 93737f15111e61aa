using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View.Template
{
    /// <summary>
    /// Interaction logic for PoolConfigurationWindow.xaml
    /// </summary>
    public partial class PoolConfigurationWindow : Window, IMessageBoxService
    {
        public PoolConfigurationWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is PoolConfigurationSectionViewModel viewModel)
            {
                viewModel.CloseAction = Close;
                Closing += viewModel.SectionConfigurationWindow_Closing;
                viewModel.MessageBoxService = this;
            }
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => MessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => MessageBox.Show(this, message, caption, button, image);
    }
}
