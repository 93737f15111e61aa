// Stand-in for the typed WMI classes of root.virtualization.v2 (Hyper-V) of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.virtualization.v2
{
    /// <summary>
    /// States a virtual machine can be asked to enter (Msvm_ComputerSystem.RequestStateChange).
    /// </summary>
    public enum ElementRequestedState : ushort
    {
        /// <summary>Turn on.</summary>
        Enabled = 2,

        /// <summary>Turn off.</summary>
        Disabled = 3,

        /// <summary>Reboot.</summary>
        Reboot = 10,

        /// <summary>Reset.</summary>
        Reset = 11
    }

    /// <summary>
    /// A resource of a virtual machine or switch (WMI class CIM_ResourceAllocationSettingData and its subclasses).
    /// </summary>
    public class CIM_ResourceAllocationSettingData : WmiObject
    {
        /// <summary>Wraps a resource allocation setting data object.</summary>
        public CIM_ResourceAllocationSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Instance id of the resource.</summary>
        public string InstanceId
        {
            get { return Get<string>("InstanceID"); }
        }

        /// <summary>Resource subtype, e.g. Microsoft:Hyper-V:Synthetic Disk Drive.</summary>
        public string ResourceSubType
        {
            get { return Get<string>("ResourceSubType"); }
        }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
            set { Set("ElementName", value); }
        }

        /// <summary>Path of the parent resource (e.g. the controller of a drive).</summary>
        public string Parent
        {
            get { return Get<string>("Parent"); }
            set { Set("Parent", value); }
        }

        /// <summary>Address on the parent (e.g. the drive's slot on the controller).</summary>
        public string AddressOnParent
        {
            get { return Get<string>("AddressOnParent"); }
            set { Set("AddressOnParent", value); }
        }

        /// <summary>Host resources behind the resource (disk paths, switch path …).</summary>
        public string[] HostResource
        {
            get { return Get<string[]>("HostResource"); }
            set { Set("HostResource", value); }
        }
    }

    /// <summary>A drive or controller of a virtual machine (WMI class Msvm_ResourceAllocationSettingData).</summary>
    public class Msvm_ResourceAllocationSettingData : CIM_ResourceAllocationSettingData
    {
        /// <summary>Wraps an Msvm_ResourceAllocationSettingData object.</summary>
        public Msvm_ResourceAllocationSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }
    }

    /// <summary>A disk or ISO image of a virtual machine (WMI class Msvm_StorageAllocationSettingData).</summary>
    public class Msvm_StorageAllocationSettingData : CIM_ResourceAllocationSettingData
    {
        /// <summary>Wraps an Msvm_StorageAllocationSettingData object.</summary>
        public Msvm_StorageAllocationSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }
    }

    /// <summary>The connection of a port to a switch (WMI class Msvm_EthernetPortAllocationSettingData).</summary>
    public class Msvm_EthernetPortAllocationSettingData : CIM_ResourceAllocationSettingData
    {
        /// <summary>Wraps an Msvm_EthernetPortAllocationSettingData object.</summary>
        public Msvm_EthernetPortAllocationSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }
    }

    /// <summary>A network adapter of a virtual machine (WMI class Msvm_SyntheticEthernetPortSettingData).</summary>
    public class Msvm_SyntheticEthernetPortSettingData : CIM_ResourceAllocationSettingData
    {
        /// <summary>Wraps an Msvm_SyntheticEthernetPortSettingData object.</summary>
        public Msvm_SyntheticEthernetPortSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>True when the adapter keeps a fixed MAC address.</summary>
        public bool StaticMacAddress
        {
            get { return Get<bool>("StaticMacAddress"); }
            set { Set("StaticMacAddress", value); }
        }

        /// <summary>The MAC address.</summary>
        public string Address
        {
            get { return Get<string>("Address"); }
        }
    }

    /// <summary>A virtual machine, or the host (WMI class Msvm_ComputerSystem).</summary>
    public class Msvm_ComputerSystem : WmiObject
    {
        /// <summary>Wraps an Msvm_ComputerSystem object.</summary>
        public Msvm_ComputerSystem(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Id of the virtual machine (the host's name for the host).</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }

        /// <summary>Enabled state (2 running, 3 off …).</summary>
        public ushort EnabledState
        {
            get { return Get<ushort>("EnabledState"); }
        }
    }

    /// <summary>The settings of a virtual machine (WMI class Msvm_VirtualSystemSettingData).</summary>
    public class Msvm_VirtualSystemSettingData : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualSystemSettingData object.</summary>
        public Msvm_VirtualSystemSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Realized or snapshot settings type.</summary>
        public string VirtualSystemType
        {
            get { return Get<string>("VirtualSystemType"); }
        }
    }

    /// <summary>The Hyper-V virtual system management service (WMI class Msvm_VirtualSystemManagementService).</summary>
    public class Msvm_VirtualSystemManagementService : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualSystemManagementService object.</summary>
        public Msvm_VirtualSystemManagementService(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Name of the host.</summary>
        public string SystemName
        {
            get { return Get<string>("SystemName"); }
        }
    }

    /// <summary>Host-wide Hyper-V settings (WMI class Msvm_VirtualSystemManagementServiceSettingData).</summary>
    public class Msvm_VirtualSystemManagementServiceSettingData : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualSystemManagementServiceSettingData object.</summary>
        public Msvm_VirtualSystemManagementServiceSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Default folder of virtual hard disks.</summary>
        public string DefaultVirtualHardDiskPath
        {
            get { return Get<string>("DefaultVirtualHardDiskPath"); }
        }

        /// <summary>Default folder of virtual machine files.</summary>
        public string DefaultExternalDataRoot
        {
            get { return Get<string>("DefaultExternalDataRoot"); }
        }
    }

    /// <summary>A physical network adapter of the host (WMI class Msvm_ExternalEthernetPort).</summary>
    public class Msvm_ExternalEthernetPort : WmiObject
    {
        /// <summary>Wraps an Msvm_ExternalEthernetPort object.</summary>
        public Msvm_ExternalEthernetPort(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Port id.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Device id.</summary>
        public string DeviceId
        {
            get { return Get<string>("DeviceID"); }
        }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }

        /// <summary>MAC address.</summary>
        public string PermanentAddress
        {
            get { return Get<string>("PermanentAddress"); }
        }
    }

    /// <summary>A virtual switch (WMI class Msvm_VirtualEthernetSwitch).</summary>
    public class Msvm_VirtualEthernetSwitch : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualEthernetSwitch object.</summary>
        public Msvm_VirtualEthernetSwitch(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Switch id.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }
    }

    /// <summary>The settings of a virtual switch (WMI class Msvm_VirtualEthernetSwitchSettingData).</summary>
    public class Msvm_VirtualEthernetSwitchSettingData : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualEthernetSwitchSettingData object.</summary>
        public Msvm_VirtualEthernetSwitchSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }

        /// <summary>Bandwidth reservation mode of the switch.</summary>
        public uint BandwidthReservationMode
        {
            get { return Get<uint>("BandwidthReservationMode"); }
        }
    }

    /// <summary>The virtual switch management service (WMI class Msvm_VirtualEthernetSwitchManagementService).</summary>
    public class Msvm_VirtualEthernetSwitchManagementService : WmiObject
    {
        /// <summary>Wraps an Msvm_VirtualEthernetSwitchManagementService object.</summary>
        public Msvm_VirtualEthernetSwitchManagementService(ManagementBaseObject wmiObject) : base(wmiObject) { }
    }

    /// <summary>A port of a virtual switch (WMI class Msvm_EthernetSwitchPort).</summary>
    public class Msvm_EthernetSwitchPort : WmiObject
    {
        /// <summary>Wraps an Msvm_EthernetSwitchPort object.</summary>
        public Msvm_EthernetSwitchPort(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }
    }

    /// <summary>The bandwidth setting of a switch port (WMI class Msvm_EthernetSwitchPortBandwidthSettingData).</summary>
    public class Msvm_EthernetSwitchPortBandwidthSettingData : WmiObject
    {
        /// <summary>Wraps an Msvm_EthernetSwitchPortBandwidthSettingData object.</summary>
        public Msvm_EthernetSwitchPortBandwidthSettingData(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Relative minimum bandwidth weight.</summary>
        public ulong Weight
        {
            get { return Get<ulong>("Weight"); }
            set { Set("Weight", value); }
        }
    }

    /// <summary>The IP settings of a virtual machine's network adapter (WMI class Msvm_GuestNetworkAdapterConfiguration).</summary>
    public class Msvm_GuestNetworkAdapterConfiguration : WmiObject
    {
        /// <summary>Wraps an Msvm_GuestNetworkAdapterConfiguration object.</summary>
        public Msvm_GuestNetworkAdapterConfiguration(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>IP addresses of the adapter.</summary>
        public string[] IPAddresses
        {
            get { return Get<string[]>("IPAddresses"); }
        }

        /// <summary>Subnets of the addresses.</summary>
        public string[] Subnets
        {
            get { return Get<string[]>("Subnets"); }
        }

        /// <summary>Default gateways.</summary>
        public string[] DefaultGateways
        {
            get { return Get<string[]>("DefaultGateways"); }
        }

        /// <summary>DNS servers.</summary>
        public string[] DNSServers
        {
            get { return Get<string[]>("DNSServers"); }
        }
    }

    /// <summary>A physical disk of the host that can be given to a virtual machine (WMI class Msvm_DiskDrive).</summary>
    public class Msvm_DiskDrive : WmiObject
    {
        /// <summary>Wraps an Msvm_DiskDrive object.</summary>
        public Msvm_DiskDrive(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Display name.</summary>
        public string ElementName
        {
            get { return Get<string>("ElementName"); }
        }

        /// <summary>Index of the disk on the host.</summary>
        public uint DriveNumber
        {
            get { return Get<uint>("DriveNumber"); }
        }
    }
}
