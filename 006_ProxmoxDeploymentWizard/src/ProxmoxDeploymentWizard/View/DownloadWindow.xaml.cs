using System.ComponentModel;
using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml: downloads the installation files as soon as it opens.
    /// </summary>
    public partial class DownloadWindow : Window, IMessageBoxService
    {
        public DownloadWindow()
        {
            InitializeComponent();
            var viewModel = new DownloadViewModel();
            viewModel.CloseAction = Close;
            viewModel.MessageBoxService = this;
            DataContext = viewModel;
        }

        private DownloadViewModel ViewModel => (DownloadViewModel)DataContext;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await ViewModel.DownloadFilesAsync();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.DownloadInProgress)
            {
                AbortText.Text = Properties.Resources.DownloadAbortNotification;
                ViewModel.Downloader?.Cancel();
                return;
            }

            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.Downloader?.Cancel();
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => WindowMessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => WindowMessageBox.Show(this, message, caption, button, image);
    }
}
