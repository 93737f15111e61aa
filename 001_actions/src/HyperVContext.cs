/*
 * Reads and creates Hyper-V virtual machines over WMI on a local or remote host. Get resolves the
 * host and credential and finds the host's virtual system management service. It then pairs each
 * non-host computer system with its realized setting data, building the VirtualMachine entries of
 * a VirtualizationHost. DefineVirtualSystem uses the same host and credential handling, refuses a
 * display name already in use, and builds a setting data instance whose text form is handed to the
 * service's DefineSystem. The element classes further down are read-only data holders that these
 * two methods return.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using System.Management;

using EvveVex.SmartDeployment.Actions.Internal;
using EvveVex.SmartDeployment.Actions.Internal.Virtualization;

/*
 * https://docs.microsoft.com/en-us/archive/blogs/virtual_pc_guy/scripting-virtual-machine-management-in-hyper-v-part-1
 * https://docs.microsoft.com/en-us/archive/blogs/virtual_pc_guy/scripting-virtual-machine-management-in-hyper-v-part-3
 * 
 * https://docs.microsoft.com/en-us/previous-versions/windows/desktop/virtual/
 * https://docs.microsoft.com/en-us/previous-versions/windows/desktop/virtual/networking-classes
 * https://docs.microsoft.com/en-us/previous-versions/windows/desktop/virtual/msvm-syntheticethernetportsettingdata
 * https://docs.microsoft.com/en-us/previous-versions/windows/desktop/virtual/msvm-syntheticethernetportsettingdata
 * 
*/

namespace EvveVex.SmartDeployment.Actions
{
    public class VirtualizationContext : ManagementContext
    {
        /// <summary>
        /// Targets the local host, since a null host name resolves to the local DNS host name, and
        /// passes no credential.
        /// </summary>
        public static VirtualizationHost Get()
        {
            return Get(null);
        }

        public static VirtualizationHost Get(string hostName)
        {
            return Get(hostName, null);
        }

        /// <summary>
        /// A blank host name means the local machine. Any other name goes through a DNS lookup and
        /// is replaced by the canonical host name it returns, so an unresolvable name fails here
        /// before any WMI call is made.
        /// </summary>
        public static VirtualizationHost Get(string hostName, NetworkCredential credential)
        {
            // Target host
            hostName = string.IsNullOrWhiteSpace(hostName) ? System.Net.Dns.GetHostName() : System.Net.Dns.GetHostEntry(hostName).HostName;

            // Anonymous logon
            if (credential != null && string.IsNullOrWhiteSpace(credential.UserName))
            {
                // A credential with a blank user name is treated as no credential at all.
                credential = null;
            }

            VirtualSystemManagementService virtualSystemManagementService = null;
            try
            {
                // Only the first management service instance is used; its SystemName identifies
                // the host's own computer system in the loop below.
                virtualSystemManagementService = InternalEntity.GetInstanceList<VirtualSystemManagementService>(hostName, credential).First();
            }
            catch (ManagementException e)
            {
                // An invalid-namespace error is swallowed so that the method returns null instead
                // of throwing; every other WMI error propagates to the caller.
                if (e.ErrorCode != ManagementStatus.InvalidNamespace)
                    throw;

                // Suppress ManagementException: Invalid namespace            
            }

            // Null here means the namespace was missing, so callers get null rather than a host
            // with no machines.
            if (virtualSystemManagementService == null)
                return null;

            const StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            // Get computer system data
            var virtualSystemsData = InternalEntity.GetInstanceList<ComputerSystem>(hostName, credential).ToList();

            // Get virtual setting data
            var virtualSetting = InternalEntity.GetInstanceList<VirtualSystemSettingData>(hostName, credential).ToList();

            // Both lists are fetched once before the loop, so each system is matched to its
            // settings in memory rather than by a query per machine.
            var virtualMachines = new List<VirtualMachine>();
            foreach (var virtualSystemData in virtualSystemsData)
            {
                // Skip if system data is the host system
                if (virtualSystemData.Name.Equals(virtualSystemManagementService.SystemName, comparison))
                    continue; // If this is the host managment service

                // Settings with a blank VirtualSystemId are filtered out first so that Equals is
                // never called on a null id. A setting matches when its id equals the system's
                // Name and its type is SystemRealized, both compared ordinally and
                // case-insensitively, so snapshot and planned settings of the same machine are
                // passed over.
                var realizedSnapshotSetting = virtualSetting
                    .Where(s => !string.IsNullOrWhiteSpace(s.VirtualSystemId))
                    .FirstOrDefault(s => 
                        s.VirtualSystemId.Equals(virtualSystemData.Name, comparison) &&
                        s.VirtualSystemType.Equals(VirtualSystemType.SystemRealized, comparison)
                    );

                // Systems without a realized setting are left out of the result entirely.
                if (realizedSnapshotSetting != null)
                {
                    var virtualMachine  = new VirtualMachine(
                        virtualSystemData.Name, 
                        virtualSystemData.ElementName,
                        realizedSnapshotSetting.ConfigurationDataRoot,
                        realizedSnapshotSetting.SnapshotDataRoot,
                        realizedSnapshotSetting.SwapFileDataRoot);

                    virtualMachines.Add(virtualMachine);
                }
            }

            // Create and return the host virtualization element
            return new VirtualizationHost(virtualSystemManagementService.SystemName, virtualMachines);
        }

        /// <summary>
        /// Creates a virtual system with the given name and subtype, placing its configuration,
        /// snapshot and swap files all under dataRoot. Unlike Get, it throws when the management
        /// service is absent.
        /// </summary>
        public static VirtualMachine DefineVirtualSystem(string hostName, NetworkCredential credential, string name, string dataRoot, string subType)
        {
            #region Validation
            // Target host
            hostName = string.IsNullOrWhiteSpace(hostName) ? System.Net.Dns.GetHostName() : System.Net.Dns.GetHostEntry(hostName).HostName;
            
            // Anonymous logon
            if (credential != null && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            VirtualSystemManagementService virtualSystemManagementService = null;
            try
            {
                virtualSystemManagementService = InternalEntity.GetInstanceList<VirtualSystemManagementService>(hostName, credential).First();
            }
            catch (ManagementException e)
            {
                if (e.ErrorCode != ManagementStatus.InvalidNamespace)
                    throw;
            }

            if (virtualSystemManagementService == null)
                throw new NullReferenceException();

            const StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            // Check if the virtual machine exists already
            var virtualSystem = InternalEntity.GetInstanceList<ComputerSystem>(hostName, credential).FirstOrDefault(v => v.ElementName.Equals(name, comparison));
            // Display names are compared case-insensitively, so a name that differs from an
            // existing machine's only in case is rejected.
            if (virtualSystem != null)
                throw new Exception("if (virtualSystem != null)");

            #endregion

            // This instance is used only for its Namespace and Class, which build the WMI scope
            // and class path; none of its own properties are set.
            var setting = new VirtualSystemSettingData();

            // Create a setting data instance
            var options = new ConnectionOptions();
            if (credential != null)
            {
                options.Username = string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
                options.Password = credential.Password;
            }
            // The scope path takes the form \\host\namespace and uses the resolved host name.
            var scope = new ManagementScope(string.Format(@"\\{0}\{1}", hostName, setting.Namespace), options);
            var settingClass = new ManagementClass(scope, new ManagementPath(setting.Class), null);
            // The new instance exists only in memory, and nothing is written to the host by
            // filling its properties.
            var settingData = settingClass.CreateInstance();
            // After the property assignments below, the instance is serialized as CIM DTD 2.0 text
            // and passed to DefineSystem. The returned VirtualMachine takes its Name from
            // DefineSystem's result and reports dataRoot for all three roots, as requested.
            if (settingData == null)
                throw new Exception("if (settingData == null)");

            // Required settings
            // The name of the virtual system.
            settingData["elementname"] = name;
            // The file path of the files on disk that store the virtual machine’s configuration data.
            settingData["configurationdataroot"] = dataRoot;
            // The file path of the files on disk that store the revertible virtual machine snapshot’s configuration data.
            settingData["snapshotdataroot"] = dataRoot;
            // The file path of the files on disk that store the virtual machine’s swap file.
            settingData["swapfiledataroot"] = dataRoot;
            // Valid values:
            //   Microsoft:Hyper-V:SubType:2 – Specifies a virtual machine compatible with Windows Server, Hyper-V Server and Windows  8.
            //   Microsoft:Hyper-V:SubType:1 – Specifies a virtual machine compatible with Windows Server 2012 R2 (VSV 6.3) or earlier.
            //   Microsoft:Hyper-V:SubType:0 – Specifies a virtual machine compatible with Windows Server 2012 (VSV 6.2) or Windows Server 2008 R2 (VSV 5.0) 
            settingData["virtualsystemsubtype"] = subType;

            // Get the string image of the instance definition
            string settingDataText = settingData.GetText(TextFormat.CimDtd20);

            // Invoke DefineSystem.            
            return new VirtualMachine(virtualSystemManagementService.DefineSystem(settingDataText).Name, name, dataRoot, dataRoot, dataRoot);
        }
    }

    /// <summary>
    /// Base for the returned elements; it holds a Name fixed at construction.
    /// </summary>
    public abstract class VirtualizationElement
    {
        protected VirtualizationElement(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class VirtualizationHost : VirtualizationElement
    {
        public VirtualizationHost(string name, IEnumerable<VirtualMachine> virtualMachines)
            : base(name)
        {
            // The sequence is copied into an array at construction, so later changes to the source
            // are not seen, and a null sequence throws.
            VirtualMachines = virtualMachines.ToArray();
        }

        public VirtualMachine[] VirtualMachines { get; private set; }
    }

    /// <summary>
    /// String values found in the VirtualSystemType of setting data. Get keeps only settings of
    /// type SystemRealized, so snapshot and planned entries never produce a VirtualMachine.
    /// </summary>
    public class VirtualSystemType
    {
        public const string SystemRealized                  = "Microsoft:Hyper-V:System:Realized";
        public const string SystemPlanned                   = "Microsoft:Hyper-V:System:Planned";
        public const string SnapshotRealized                = "Microsoft:Hyper-V:Snapshot:Realized";
        public const string SnapshotRecovery                = "Microsoft:Hyper-V:Snapshot:Recovery";
        public const string SnapshotPlanned                 = "Microsoft:Hyper-V:Snapshot:Planned";
        public const string SnapshotMissing                 = "Microsoft:Hyper-V:Snapshot:Missing";
        public const string SnapshotReplicaStandard         = "Microsoft:Hyper-V:Snapshot:Replica:Standard";
        public const string SnapshotReplicaApplicationConsistent = "Microsoft:Hyper-V:Snapshot:Replica:ApplicationConsistent";
        public const string SnapshotReplicaPlannedFailover  = "Microsoft:Hyper-V:Snapshot:Replica:PlannedFailover";
    }    

    public class VirtualMachine : VirtualizationElement
    {
        /// <summary>
        /// Name is the system identifier that setting data refer to through VirtualSystemId, and
        /// ElementName is the display name that DefineVirtualSystem checks for duplicates. The
        /// constructor takes snapshotRoot before swapFileRoot.
        /// </summary>
        public VirtualMachine(string name, string elementName, string configurationRoot, string snapshotRoot, string swapFileRoot)
            : base(name)
        {
            ElementName = elementName;
            ConfigurationRoot = configurationRoot;
            SwapFileRoot = swapFileRoot;
            SnapshotRoot = snapshotRoot;
        }

        public string ElementName { get; private set; }

        public string ConfigurationRoot { get; private set; }

        public string SnapshotRoot { get; private set; }

        public string SwapFileRoot { get; private set; }
    }
}
