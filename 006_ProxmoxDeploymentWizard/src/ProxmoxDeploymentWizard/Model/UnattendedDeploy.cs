/*
 * Holds the settings for one deployment: credentials and passwords, cluster and initial host
 * addresses, nslookup and expert pool flags, hypervisors, scenario, Windows type and version, and
 * the XML path. It has no logic of its own.
 */
using System.Net;
using System.Security;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;

namespace ProxmoxDeploymentWizard.Model
{
    public class UnattendedDeploy : UnattendedBase
    {
        public NetworkCredential Credential { get; set; }
        public SecureString DcsAdminPassword { get; set; }
        public SecureString AdministratorPassword { get; set; }
        public string ClusterAddress { get; set; }
        /// <summary>
        /// This is a plain flag, like LoadExpertPoolConfigEnabled below; nothing in this class
        /// applies either of them.
        /// </summary>
        public bool NsLookupSuppress { get; set; }
        public bool LoadExpertPoolConfigEnabled { get; set; }
        public HostConfiguration[] Hypervisors { get; set; }
        public ProxmoxGuestOsConfigurationScenario Scenario { get; set; }
        public string InitialConnectionHost { get; set; }
        public KnownWindowsVersion WindowsVersion { get; set; }
        public OperatingSystemType WinType { get; set; }
        public string XmlConfigurationPath { get; set; }
    }
}
