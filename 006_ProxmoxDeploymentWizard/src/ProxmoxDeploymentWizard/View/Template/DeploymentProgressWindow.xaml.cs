using System.ComponentModel;
using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View.Template
{
    /// <summary>
    /// Interaction logic for DeploymentProgressWindow.xaml: starts the deployment as soon as it opens.
    /// </summary>
    public partial class DeploymentProgressWindow : Window, IMessageBoxService
    {
        public DeploymentProgressWindow()
        {
            InitializeComponent();
            var viewModel = new DeploymentProgressViewModel();
            viewModel.CloseAction = Close;
            viewModel.MessageBoxService = this;
            DataContext = viewModel;
        }

        private DeploymentProgressViewModel ViewModel => (DeploymentProgressViewModel)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StartDeployment();
        }

        // While the deployment runs the button aborts it (when the ShowAbortButton setting allows); afterwards it closes the window.
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsDeployProgress)
            {
                ViewModel.CloseAction();
                return;
            }

            ViewModel.AbortRequested = true;
            // SetCurrentValue keeps the binding to ExitButtonEnabled, which enables the button again once the deployment ends.
            ((FrameworkElement)sender).SetCurrentValue(IsEnabledProperty, false);
            AbortText.Text = Properties.Resources.DeploymentAbortNotification;
            WizardController.GetInstance().EngineController.Engine.AbortActionThreads();
        }

        // While the deployment runs the window stays open, as its Exit button is disabled then: it is aborted first.
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = ViewModel.IsDeployProgress;
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => WindowMessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => WindowMessageBox.Show(this, message, caption, button, image);
    }
}
