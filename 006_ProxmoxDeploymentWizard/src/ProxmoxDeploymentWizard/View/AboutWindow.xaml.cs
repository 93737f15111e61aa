using System.Reflection;
using System.Windows;

namespace ProxmoxDeploymentWizard.View
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionText.Text = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
