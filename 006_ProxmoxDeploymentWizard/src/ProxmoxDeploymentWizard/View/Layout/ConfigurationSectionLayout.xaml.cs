/*
 * Code-behind for a user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace ProxmoxDeploymentWizard.View.Layout
{
    public partial class ConfigurationSectionLayout : UserControl
    {
        public ConfigurationSectionLayout()
        {
            InitializeComponent();
        }
    }
}
