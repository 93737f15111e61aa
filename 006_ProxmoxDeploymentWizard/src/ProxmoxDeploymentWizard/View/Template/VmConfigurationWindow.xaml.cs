using System;
using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View.Template
{
    /// <summary>
    /// Interaction logic for VmConfigurationWindow.xaml
    /// </summary>
    public partial class VmConfigurationWindow : Window, IMessageBoxService
    {
        public VmConfigurationWindow()
        {
            InitializeComponent();
            TimeZoneComboBox.ItemsSource = TimeZoneInfo.GetSystemTimeZones();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is VmConfigurationSectionViewModel viewModel)
            {
                viewModel.CloseAction = Close;
                Closing += viewModel.SectionConfigurationWindow_Closing;
                viewModel.MessageBoxService = this;
            }
        }

        // A PasswordBox cannot be bound. The passwords typed replace the ones of the configuration once both boxes
        // of a pair hold the same text; while they differ the password is unset, and the section can't be saved.
        private void Password_Changed(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is VmConfigurationSectionViewModel viewModel))
                return;

            if (sender == VmPasswordBox || sender == VmRepeatPasswordBox)
            {
                viewModel.VmPasswordText = VmPasswordBox.Password;
                viewModel.VmPassword = VmPasswordBox.Password == VmRepeatPasswordBox.Password ? VmPasswordBox.SecurePassword : null;
            }
            else
            {
                viewModel.DcsAdminPasswordText = DcsAdminPasswordBox.Password;
                viewModel.DcsAdminPassword = DcsAdminPasswordBox.Password == DcsAdminRepeatPasswordBox.Password ? DcsAdminPasswordBox.SecurePassword : null;
            }
        }

        MessageBoxResult IMessageBoxService.Show(string message, string caption) => MessageBox.Show(this, message, caption);

        MessageBoxResult IMessageBoxService.Show(string message, string caption, MessageBoxButton button, MessageBoxImage image) => MessageBox.Show(this, message, caption, button, image);
    }
}
