/*
 * Stores a Windows type and version for a download, plus a retry count.
 */
using System.Security;

namespace ProxmoxDeploymentWizard.Model
{
    public class UnattendedDownload : UnattendedBase
    {
        public WinType WindowsType { get; set; }
        public WinVersion WindowsVersion { get; set; }
        public int RetryCount { get; set; }
    }
}
