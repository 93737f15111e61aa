/*
 * Puts WPF message boxes behind an interface. UnattendedMessageBoxService is one implementation of
 * it.
 */
using System.Windows;

namespace ProxmoxDeploymentWizard.Helper
{
    public interface IMessageBoxService
    {
        MessageBoxResult Show(string message, string caption);
        MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image);
    }
}
