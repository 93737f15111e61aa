using System.Windows;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.Model;

namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// The message boxes of the wizard's windows: shown to the user, or in unattended mode answered through
    /// <see cref="UnattendedMessageBoxService"/> (which logs the message; a question is answered Yes when
    /// the deploy verb's -s switch suppresses it).
    /// </summary>
    internal static class WindowMessageBox
    {
        private static UnattendedMessageBoxService _unattended;

        private static UnattendedMessageBoxService Unattended =>
            _unattended ??= new UnattendedMessageBoxService((Wizard.GetInstance().CommandParameters as UnattendedDeploy)?.NsLookupSuppress ?? false);

        public static MessageBoxResult Show(Window owner, string message, string caption)
        {
            return App.IsHumanInteractiveMode ? MessageBox.Show(owner, message, caption) : Unattended.Show(message, caption);
        }

        public static MessageBoxResult Show(Window owner, string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return App.IsHumanInteractiveMode ? MessageBox.Show(owner, message, caption, button, image) : Unattended.Show(message, caption, button, image);
        }
    }
}
