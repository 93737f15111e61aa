using System.Windows;
using ProxmoxDeploymentWizard.ViewModel;

namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// Interaction logic for SelectWinVersionWindow.xaml
    /// </summary>
    public partial class SelectWinVersionWindow : Window
    {
        public SelectWinVersionWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (((SelectWinVersionViewModel)DataContext).CheckValidity())
                DialogResult = true;
        }
    }
}
