using System.Xml.Serialization;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate
{
    /// <summary>
    /// The configuration of a Proxmox guest OS deployment as an XML template: what the wizard saves and loads, and what
    /// the <c>deploy</c> verb deploys. Passwords are never written; they come from the command line or the wizard.
    /// </summary>
    [XmlRoot("ProxmoxConfiguration")]
    public class ProxmoxXmlConfigurationTemplate
    {
        public ProxmoxGuestOsConfigurationScenario Scenario { get; set; }
        public string ClusterAddress { get; set; }
        public HostConfiguration[] Hypervisors { get; set; }

        #region Virtual machines

        public int CpuCount { get; set; }
        public int RamSizeMb { get; set; }
        public ulong DiskMaxSizeBytes { get; set; }
        public string TimeZoneId { get; set; }
        public string LanguagePackTag { get; set; }
        public bool AutoCreatePool { get; set; }

        /// <summary>
        /// Not written: the VM administrator's password comes from the command line or the wizard.
        /// </summary>
        [XmlIgnore]
        public string AdministratorPassword { get; set; }

        /// <summary>
        /// Not written: the storage server administrator's password comes from the command line or the wizard.
        /// </summary>
        [XmlIgnore]
        public string DcsAdminPassword { get; set; }

        /// <summary>
        /// Not written: each host's VM name is in <see cref="Hypervisors"/>.
        /// </summary>
        [XmlIgnore]
        public string ComputerName { get; set; }

        #endregion

        #region Networks

        public NetworkBridgeConfiguration[] NetworkBridges { get; set; }
        public NetworkConfiguration[] Networks { get; set; }
        public NetworkBinding[] NetworkBindings { get; set; }
        public CustomPortConfiguration[] CustomPorts { get; set; }

        /// <summary>
        /// Gets or sets the nodes' adapters with the bridges they are ports of.
        /// </summary>
        public PhysicalAdapterConfiguration[] PhysicalAdapters { get; set; }

        #endregion

        /// <summary>
        /// Gets or sets the expert pool section (null when the template was saved without it).
        /// </summary>
        public PoolConfiguration[] PoolSettings { get; set; }
    }
}
