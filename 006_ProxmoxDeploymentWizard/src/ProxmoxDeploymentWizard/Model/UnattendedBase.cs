/*
 * Empty abstract base shared by the deploy and download setting classes.
 */
using System.Security;

namespace ProxmoxDeploymentWizard.Model
{
    public abstract class UnattendedBase
    {
    }
}
