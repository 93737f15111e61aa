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
        /// <summary>
        /// Gets or sets what the wizard is run for.
        /// </summary>
        public ProxmoxGuestOsConfigurationScenario Scenario { get; set; }

        /// <summary>
        /// Gets or sets the address of the cluster.
        /// </summary>
        public string ClusterAddress { get; set; }

        /// <summary>
        /// Gets or sets the nodes that get a storage server VM, with their VM names and storages.
        /// </summary>
        public HostConfiguration[] Hypervisors { get; set; }

        #region Virtual machines

        /// <summary>
        /// Gets or sets the number of CPUs of each VM.
        /// </summary>
        public int CpuCount { get; set; }

        /// <summary>
        /// Gets or sets the memory of each VM in MB.
        /// </summary>
        public int RamSizeMb { get; set; }

        /// <summary>
        /// Gets or sets the size of each VM's system disk in bytes.
        /// </summary>
        public ulong DiskMaxSizeBytes { get; set; }

        /// <summary>
        /// Gets or sets the time zone of the VMs.
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Gets or sets the language of the VMs' Windows.
        /// </summary>
        public string LanguagePackTag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether each storage server gets a pool.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the bridges of the nodes: those found and those the deployment creates.
        /// </summary>
        public NetworkBridgeConfiguration[] NetworkBridges { get; set; }

        /// <summary>
        /// Gets or sets the networks of the VMs.
        /// </summary>
        public NetworkConfiguration[] Networks { get; set; }

        /// <summary>
        /// Gets or sets the bridge each network is bound to on each node.
        /// </summary>
        public NetworkBinding[] NetworkBindings { get; set; }

        /// <summary>
        /// Gets or sets the expert settings of each network on each node's VM.
        /// </summary>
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
