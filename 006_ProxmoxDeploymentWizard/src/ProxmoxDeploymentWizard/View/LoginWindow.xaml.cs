using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window, IMessageBoxService
    {
        public LoginWindow()
        {
            InitializeComponent();
            DataContext = new LoginViewModel();
        }

        private LoginViewModel ViewModel => (LoginViewModel)DataContext;

        // A PasswordBox cannot be bound: the passwords are pushed into the view model's SecureStrings.
        private void ClusterPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.ClusterPassword = ClusterPasswordBox.SecurePassword;
        }

        private void SsyPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModel.SsyPassword = SsyPasswordBox.SecurePassword;
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => WindowMessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => WindowMessageBox.Show(this, message, caption, button, image);
    }
}
