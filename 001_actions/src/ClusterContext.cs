using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;

namespace EvveVex.SmartDeployment.Actions
{
    /// <summary>
    ///     Provides access to Windows Management Instrumentation (WMI) objects that represent a failover cluster's
    ///     configuration and status.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ClusterContext : ManagementContext
    {
        #region Methods / Cluster Object

        /// <summary>
        ///     Connect to the local failover cluster and retrieve the object representing it's configuration.
        /// </summary>
        /// <returns>
        ///     A <see cref="Cluster" /> instance describing the local node's cluster. If the local is not participating in a
        ///     failover cluster null will be returned.
        /// </returns>
        /// <remarks>
        ///     If the machine does not have role windows high-availability role installed this method will immediately return
        ///     <see langword="null" />.
        /// </remarks>
        public static Cluster Get()
        {
            return Get(null);
        }

        /// <summary>
        ///     Connect to a failover cluster on the specified host and retrieve the object representing its
        ///     configuration.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <returns>
        ///     A <see cref="Cluster" /> instance describing the specified cluster. If the system is not in a cluster null
        ///     will be returned.
        /// </returns>
        public static Cluster Get(string hostName)
        {
            return Get(hostName, null);
        }

        /// <summary>
        ///     Connect to a failover cluster on the specified host and retrieve the object representing its
        ///     configuration using the supplied network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="usePacketPrivacy">Whether to use encryption when processing messages (XP / Server 2003 do not permit this)</param>
        /// <returns>
        ///     A <see cref="Cluster" /> instance describing the specified cluster. If the system is not in a cluster null
        ///     will be returned.
        /// </returns>
        public static Cluster Get(string hostName, NetworkCredential credential, bool usePacketPrivacy = false)
        {
            // An empty or blank host name means the local machine. Any other name is resolved
            // through DNS to its canonical host name, and an unresolvable name makes GetHostEntry
            // throw.
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                // A credential with no user name is dropped, so the connection uses the default
                // credentials of the current process.
                credential = null;
            }

            Cluster result = null;

            List<Internal.Cluster> clusterList = new List<Internal.Cluster>();
            try
            {
                // The flag is static, so it applies to every management query made from here until
                // the finally block clears it. Each helper in this class calls Get without this
                // argument, so its own queries run with packet privacy off.
                Internal.InternalEntity.UsePacketPrivacy = usePacketPrivacy;

                //Get list of clusters
                try
                {
                    // The query enumerates every cluster instance on the host. Only the first one
                    // describes the returned Cluster.
                    clusterList = Internal.InternalEntity.GetInstanceList<Internal.Cluster>(hostName, credential).ToList();
                }
                catch (ManagementException mex)
                {
                    // An invalid namespace means the host has no cluster management namespace. The
                    // error is swallowed, the list stays empty and the method returns null. Any
                    // other management error is rethrown.
                    if (mex.ErrorCode != ManagementStatus.InvalidNamespace)
                    {
                        throw;
                    }
                }

                //If we have hold of the cluster
                if (clusterList.Count != 0)
                {
                    //Load all the core cluster entities
                    List<Internal.ClusterNode> nodeList = Internal.InternalEntity.GetInstanceList<Internal.ClusterNode>(hostName, credential).ToList();
                    List<Internal.ClusterGroup> groupList = Internal.InternalEntity.GetInstanceList<Internal.ClusterGroup>(hostName, credential).ToList();
                    List<Internal.ClusterResource> resourceList = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).ToList();
                    List<Internal.ClusterDisk> disksList = Internal.InternalEntity.GetInstanceList<Internal.ClusterDisk>(hostName, credential).ToList();
                    List<Internal.ClusterDiskPartition> partitionsList = Internal.InternalEntity.GetInstanceList<Internal.ClusterDiskPartition>(hostName, credential).ToList();
                    List<Internal.ClusterSharedVolume> sharedVolumeList = Internal.InternalEntity.GetInstanceList<Internal.ClusterSharedVolume>(hostName, credential).ToList();

                    //Load all the cluster core reference objects
                    List<Internal.ClusterElementReference> refData = LoadRefData(hostName, credential).ToList();

                    // Relative paths, names and type strings from the management API are all
                    // compared with ordinal, case-insensitive rules.
                    StringComparison comparison = StringComparison.OrdinalIgnoreCase;

                    //resources
                    Dictionary<string, ClusterDisk> diskResources = new Dictionary<string, ClusterDisk>();
                    foreach (Internal.ClusterResource resource in resourceList)
                    {
                        // Disk resources are identified by this type string, not by a class.
                        if (resource.Type.Equals("Physical Disk", comparison))
                        {
                            string volGuid, diskId, diskGuid;
                            long signature = 0;
                            List<ClusterDiskPartition> partitions = new List<ClusterDiskPartition>();

                            // A disk belongs to this resource when some reference has the
                            // resource's relative path as Group and the disk's relative path as
                            // Part. All link kinds from LoadRefData are searched together, not
                            // only resource-to-disk links.
                            Internal.ClusterDisk disk = disksList.FirstOrDefault(d => refData.Any(r => r.Group.Equals(resource.RelPath, comparison) && r.Part.Equals(d.RelPath, comparison)));
                            if (disk != null)
                            {
                                foreach (Internal.ClusterDiskPartition partition in partitionsList)
                                {
                                    // For example, resource R, disk D and partition P are joined
                                    // by two links: (Group = R, Part = D) and then (Group = D,
                                    // Part = P). Only partitions reached through the second link
                                    // are attached to the disk.
                                    if (refData.FirstOrDefault(r => r.Group.Equals(disk.RelPath, comparison) &&
                                        r.Part.Equals(partition.RelPath, comparison)) != null)
                                    {
                                        //create partition
                                        ClusterDiskPartition partitionObj;
                                        // Partitions of a shared-volume resource become
                                        // ClusterSharedVolume objects that carry the volume name
                                        // and fault state. All other partitions keep the partition
                                        // name.
                                        if (resource.IsClusterSharedVolume)
                                        {
                                            //get the CSV reference
                                            Internal.SharedVolumeToPartition volumeLink = refData.OfType<Internal.SharedVolumeToPartition>().First(r => r.Part.Equals(partition.RelPath, comparison));

                                            //get the CSV details
                                            Internal.ClusterSharedVolume volume = sharedVolumeList.First(v => v.RelPath.Equals(volumeLink.Group, comparison));

                                            //appropriately flag
                                            partitionObj = new ClusterSharedVolume(
                                                volume.Name, partition.PartitionPath, partition.VolumeGuid, partition.VolumeLabel,
                                                (SharedVolumeState)volume.FaultState);
                                        }
                                        else
                                        {
                                            //none cluster shared volume partition
                                            partitionObj = new ClusterDiskPartition(partition.Name, partition.PartitionPath, partition.VolumeGuid, partition.VolumeLabel);
                                        }
                                        partitions.Add(partitionObj);
                                    }
                                }
                                volGuid = disk.Name;
                                diskId = disk.Id;
                                diskGuid = disk.GptGuid;
                                signature = disk.Signature;
                            }
                            else
                            {
                                try
                                {
                                    // When no disk object is linked, the identifiers are read from
                                    // the resource's private properties. If parsing fails, the ids
                                    // fall back to empty strings and the signature stays 0, so the
                                    // resource is still listed.
                                    Internal.ClusterDiskData diskInfo = new Internal.ClusterDiskData(resource.PrivateProperties);
                                    // In this path the volume GUID and the disk id are the same
                                    // value.
                                    diskId = volGuid = diskInfo.Id;
                                    diskGuid = diskInfo.DiskIdGuid;
                                    signature = diskInfo.DiskSignature;
                                }
                                catch (Exception)
                                {
                                    diskGuid = volGuid = diskId = string.Empty;
                                }
                            }

                            ClusterDisk diskResource = new ClusterDisk(resource.Name, new ClusterResourceType(resource.Type), (ClusterResuorceState)resource.State,
                                volGuid, diskId, diskGuid, signature, partitions, resource.IsClusterSharedVolume);
                            // Keys are resource names compared with the default case-sensitive
                            // comparer. A second disk resource with the same name makes Add throw
                            // ArgumentException.
                            diskResources.Add(diskResource.Name, diskResource);
                        }
                    }

                    //Groups
                    List<ClusterGroup> groups = new List<ClusterGroup>();
                    foreach (Internal.ClusterGroup group in groupList)
                    {
                        List<ClusterResource> resources = new List<ClusterResource>();
                        foreach (Internal.ClusterResource resource in resourceList)
                        {
                            // A resource is placed in a group when a link has the group's relative
                            // path as Group and the resource's relative path as Part. A resource
                            // with no such link appears in no group.
                            if (refData.FirstOrDefault(r => r.Group.Equals(group.RelPath, comparison) && r.Part.Equals(resource.RelPath, comparison)) != null)
                            {
                                ClusterResource resourceObj;
                                if (resource.Type.Equals("Physical Disk", comparison))
                                {
                                    // Every "Physical Disk" resource was added to diskResources in
                                    // the loop above, so this lookup reuses that object instead of
                                    // building a second one.
                                    resourceObj = diskResources[resource.Name];
                                }
                                else if (resource.Type.Equals("Virtual Machine", comparison))
                                {
                                    // Virtual machine and IP address resources parse their private
                                    // properties, and a parse failure propagates out of Get.
                                    Internal.ClusterVirtualMachineData vmInfo = new Internal.ClusterVirtualMachineData(resource.PrivateProperties);
                                    resourceObj = new ClusterVirtualMachine(resource.Name, new ClusterResourceType(resource.Type), (ClusterResuorceState)resource.State, vmInfo.VmId, "");
                                }
                                else if (resource.Type.Equals("IP Address", comparison))
                                {
                                    Internal.ClusterIpAddressData addressInfo = new Internal.ClusterIpAddressData(resource.PrivateProperties);
                                    resourceObj = new ClusterIpAddress(resource.Name, new ClusterResourceType(resource.Type), (ClusterResuorceState)resource.State, addressInfo.Address);
                                }
                                else
                                {
                                    resourceObj = new ClusterResource(resource.Name, new ClusterResourceType(resource.Type), (ClusterResuorceState)resource.State);
                                }
                                resources.Add(resourceObj);
                            }
                        }

                        // The raw integer values from the management objects are cast straight to
                        // the public enums.
                        ClusterGroup groupObj = new ClusterGroup(group.Name, resources, (ClusterGroupType)group.GroupType, (ClusterGroupState)group.State, group.OwnerNode);
                        groups.Add(groupObj);
                    }

                    //Settings / quorum
                    IEnumerable<ClusterDisk> sharedVolumes = diskResources.Values.Where(d => d.IsSharedVolume);
                    // Only the first quorum link is used. When there is no link, or the linked
                    // resource is missing from resourceList, the quorum resource stays null.
                    Internal.ClusterToQuorumResourceReference quorumLink = refData.OfType<Internal.ClusterToQuorumResourceReference>().FirstOrDefault();
                    ClusterResource quorumResource = null;
                    if (quorumLink != null)
                    {
                        Internal.ClusterResource quorumData = resourceList.FirstOrDefault(r => r.RelPath.Equals(quorumLink.Part, comparison));
                        if (quorumData != null)
                        {
                            // The quorum resource must belong to some group in the snapshot.
                            // Otherwise First throws InvalidOperationException.
                            quorumResource = groups.SelectMany(g => g.Resources).First(r => r.Name.Equals(quorumData.Name, comparison));
                        }
                    }

                    //nodes
                    List<ClusterNode> nodes = nodeList.Select(n => new ClusterNode(n.Name)).ToList();

                    //cluster
                    result = new Cluster(
                        clusterList[0].Name,
                        clusterList[0].Fqdn,
                        (QuorumType)clusterList[0].QuorumTypeValue,
                        quorumResource,
                        nodes,
                        groups,
                        clusterList[0].EnableSharedVolumes,
                        sharedVolumes);
                }
            }
            finally
            {
                // Reset in finally so that a thrown query does not leave packet privacy switched
                // on for later calls that never asked for it.
                Internal.InternalEntity.UsePacketPrivacy = false;
            }

            return result;
        }

        #endregion

        #region Methods / Available Disks

        /// <summary>
        ///     Gets the list of disks available to be set as cluster resources from the local machine.
        /// </summary>
        /// <returns>A list of <see cref="ClusterAvailableDisk"/> instances describing the disks discovered.</returns>
        public static IEnumerable<ClusterAvailableDisk> GetAvailableDisks()
        {
            return GetAvailableDisks(null);
        }

        /// <summary>
        ///     Gets the list of disks available to be set as cluster resources from the specified node.
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns>A list of <see cref="ClusterAvailableDisk"/> instances describing the disks discovered.</returns>
        public static IEnumerable<ClusterAvailableDisk> GetAvailableDisks(string hostName)
        {
            return GetAvailableDisks(hostName, null);
        }

        /// <summary>
        ///     Gets the list of disks available to be set as cluster resources from the specified node.
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="credential"></param>
        /// <returns>A list of <see cref="ClusterAvailableDisk"/> instances describing the disks discovered.</returns>
        public static IEnumerable<ClusterAvailableDisk> GetAvailableDisks(string hostName, NetworkCredential credential)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            // Get is called only to confirm that the host is clustered and to obtain its node
            // list.
            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                // A null cluster, meaning the host is not in a cluster or has no cluster
                // namespace, is reported as NullReferenceException. Every operation below follows
                // the same rule.
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //Load all available disks
            IEnumerable<Internal.ClusterAvailableDisk> disks = Internal.InternalEntity.GetInstanceList<Internal.ClusterAvailableDisk>(hostName, credential);

            List<ClusterAvailableDisk> availableDisks = new List<ClusterAvailableDisk>();
            foreach (Internal.ClusterAvailableDisk disk in disks)
            {
                IEnumerable<ClusterNode> nodes;
                // Property names are looked up in lower case. A missing connectednodes entry means
                // every node of the cluster sees the disk.
                if (!disk.Properties.ContainsKey("connectednodes"))
                {
                    nodes = cluster.Nodes; //this only happens for shared disks
                }
                else
                {
                    // Each connected-node name must match a cluster node, ignoring case, or First
                    // throws. The Select is deferred, so the lookup runs each time the caller
                    // enumerates the nodes.
                    nodes = ((string[])disk.Properties["connectednodes"]).Select(data => cluster.Nodes.First(n => n.Name.Equals(data, comparison)));
                }
                availableDisks.Add(new ClusterAvailableDisk(disk.Name, disk.Id, disk.GptGuid, disk.Signature, nodes));
            }
            return availableDisks;
        }

        #endregion

        #region Methods / Add/Import existing LUN to a cluster

        /// <summary>
        /// Adds an available disk from the local host to the cluster
        /// </summary>
        /// <param name="disk">The <see cref="ClusterAvailableDisk"/> object to add to the cluster</param>
        public static void AddToCluster(ClusterAvailableDisk disk)
        {
            AddToCluster(null, disk);
        }

        /// <summary>
        /// Adds an available disk from the specified host to the cluster
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="disk">The <see cref="ClusterAvailableDisk"/> object to add to the cluster</param>
        public static void AddToCluster(string hostName, ClusterAvailableDisk disk)
        {
            AddToCluster(hostName, null, disk);
        }

        /// <summary>
        /// Adds an available disk from the specified host to the cluster using the supplied network credentials
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="disk">The <see cref="ClusterAvailableDisk"/> object to add to the cluster</param>
        public static void AddToCluster(string hostName, NetworkCredential credential, ClusterAvailableDisk disk)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //Get the disk object to add as a resource
            Internal.ClusterAvailableDisk availableDisk = Internal.InternalEntity.GetInstanceList<Internal.ClusterAvailableDisk>(hostName, credential).
                First(d => d.Id.Equals(disk.Id, comparison));

            //This import process supports updating the disk resource name if already registered as a cluster resource.
            //passing undocumented parameter
            //Resource Name [String] - Default is "Cluster Disk" - For more details:
            //  https://docs.microsoft.com/en-us/windows/win32/api/clusapi/nf-clusapi-clusterresourcecontrol
            bool diskAlreadyRegistered = availableDisk.Properties.ContainsKey("resourcename");

            try
            {
                availableDisk.AddToCluster();
            }
            catch (Exception)
            {
                //the disk could have been partially registered as a cluster resource because it already had a cluster resource name

                //If a cluster storage disk was created above with the same name (or if a new LUN was assigned to a cluster and the resource name exists on each node), remove it
                try
                {
                    //get all existing cluster resources
                    IEnumerable<Internal.ClusterResource> resourceList = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).ToList();

                    //get all existing cluster disk resources
                    List<Internal.ClusterDisk> disksList = Internal.InternalEntity.GetInstanceList<Internal.ClusterDisk>(hostName, credential).ToList();

                    //get all existing cluster resource to disk resource references
                    List<Internal.ResourceToDisk> refData = Internal.InternalEntity.GetInstanceList<Internal.ResourceToDisk>(hostName, credential).ToList();

                    //for each existing cluster resource
                    foreach (Internal.ClusterResource resource in resourceList)
                    {
                        if (resource.Type.Equals("Physical Disk", comparison))
                        {
                            //find a match
                            Internal.ClusterDisk foundDisk = disksList.FirstOrDefault(d => refData.Any(r => r.Group.Equals(resource.RelPath, comparison) && r.Part.Equals(d.RelPath, comparison)));

                            string diskId;
                            if (foundDisk != null)
                            {
                                diskId = foundDisk.Id;
                            }
                            else
                            {
                                // A disk resource with no linked disk object falls back to its
                                // private properties. If those cannot be parsed, the exception is
                                // caught by the enclosing catch and cleanup ends early.
                                Internal.ClusterDiskData diskInfo = new Internal.ClusterDiskData(resource.PrivateProperties);
                                diskId = diskInfo.Id;
                            }

                            //A resource matches when it has the same disk id or the same resource name as the disk being imported
                            string resourceName = string.Empty;
                            if (diskAlreadyRegistered)
                            {
                                resourceName = (string)availableDisk.Properties["resourcename"];
                            }
                            if (diskId.Equals(availableDisk.Id, comparison) || resourceName.Equals(resource.Name, comparison))
                            {
                                //match found
                                resource.Delete();
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DeploymentLog.Write(ex);
                }

                //from there a re-import should work...
                throw;
            }
        }

        #endregion

        #region Methods / Quorum

        /// <summary>
        ///     Sets the persistent storage resource as the cluster quorum resource.
        /// </summary>
        /// <param name="disk">Cluster disk resource</param>
        public static void SetMajorityQuorum(ClusterDisk disk)
        {
            SetMajorityQuorum(null, disk);
        }

        /// <summary>
        ///     Sets the persistent cluster disk support resource as the cluster quorum resource.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="disk">Cluster disk resource</param>
        public static void SetMajorityQuorum(string hostName, ClusterDisk disk)
        {
            SetMajorityQuorum(hostName, null, disk);
        }

        /// <summary>
        ///     Sets the persistent storage resource as the cluster quorum resource using the supplied network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="disk">Cluster disk resource</param>
        public static void SetMajorityQuorum(string hostName, NetworkCredential credential, ClusterDisk disk)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest disk resource
            disk = cluster.Groups.SelectMany(g => g.Resources).OfType<ClusterDisk>().
                First(r => r.Name.Equals(disk.Name, comparison));

            //only if different
            if ((cluster.QuorumType != QuorumType.NodeAndDiskMajority) ||
                !cluster.QuorumResource.Name.Equals(disk.Name, comparison))
            {
                //must be online otherwise the method hangs indefinitely without exception
                if (disk.State != ClusterResuorceState.Online)
                {
                    BringOnline(hostName, credential, disk);
                }

                //obtain the cluster group owning the storage
                ClusterGroup sourceGroup = cluster.Groups.First(g => g.Resources.Any(r => r.Name.Equals(disk.Name, comparison)));

                //IF the resource is in the storage group - move it so that the group is no longer tied to a storage group
                if (sourceGroup.Type == ClusterGroupType.Storage)
                {
                    //find cluster system group
                    ClusterGroup newGroup = cluster.Groups.First(g => g.Type == ClusterGroupType.Cluster);

                    //move to the new group prior to setting as a quorum resource
                    MoveToNewGroup(hostName, credential, disk, newGroup);
                }

                //call standard Microsoft API to change disk resource to quorum resource.
                try
                {
                    Internal.Cluster instance = Internal.InternalEntity.GetInstanceList<Internal.Cluster>(hostName, credential).First();
                    instance.SetMajorityQuorum(disk.Name);
                }
                catch (Exception)
                {
                    //An error occured - move the disk back to the storage group it came from
                    if (sourceGroup.Type == ClusterGroupType.Storage)
                    {
                        MoveToNewGroup(hostName, credential, disk, sourceGroup);
                    }
                    throw;
                }

                //resolve the issue of the previously set quorum resource being locked in the cluster group.
                if ((cluster.QuorumResource is ClusterDisk)
                    && (cluster.Groups.First(g => g.Resources.Any(r => r.Name.Equals(cluster.QuorumResource.Name, comparison))).Type == ClusterGroupType.Cluster))
                {
                    //find storage group
                    ClusterGroup storageGroup = cluster.Groups.First(g => g.Type == ClusterGroupType.Storage);

                    //move the previous quorum disk back to the storage group
                    MoveToNewGroup(hostName, credential, cluster.QuorumResource, storageGroup);
                }
            }
        }

        #endregion

        #region Methods / Shared Volumes

        /// <summary>
        ///     Enables or disables cluster share volumes. Enabling cluster shared volumes will allow multiple Hyper-V
        ///     virtual machines to use the same disk.
        /// </summary>
        /// <param name="enable">Set to <see langref="true" /> to enable or <see langref="false" /> to disable.</param>
        public static void EnableSharedVolumes(bool enable)
        {
            EnableSharedVolumes(null, enable);
        }

        /// <summary>
        ///     Enables or disables cluster share volumes for the cluster on the specified. Enabling cluster shared volumes
        ///     will allow multiple Hyper-V virtual machines to use the same disk.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="enable">Set to <see langref="true" /> to enable or <see langref="false" /> to disable.</param>
        public static void EnableSharedVolumes(string hostName, bool enable)
        {
            EnableSharedVolumes(hostName, null, enable);
        }

        /// <summary>
        ///     Enables or disables cluster share volumes for the cluster on the specified host using the supplied network
        ///     credentials. Enabling cluster shared volumes will allow multiple Hyper-V virtual machines to use the same disk.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="enable">Set to <see langref="true" /> to enable or <see langref="false" /> to disable.</param>
        public static void EnableSharedVolumes(string hostName, NetworkCredential credential, bool enable)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            //Change only if the request is different from the current configuration
            if (cluster.IsSharedVolumesEnabled != enable)
            {
                Internal.Cluster instance = Internal.InternalEntity.GetInstanceList<Internal.Cluster>(hostName, credential).First();
                instance.EnableSharedVolumes = enable;
            }
        }

        /// <summary>
        ///     Adds the specified disk to the shared volumes.
        /// </summary>
        /// <param name="disk">Cluster disk resource</param>
        public static void AddToSharedVolumes(ClusterDisk disk)
        {
            AddToSharedVolumes(null, disk);
        }

        /// <summary>
        ///     Adds the specified disk to the cluster shared volumes for the specified host.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="disk">Cluster disk resource</param>
        public static void AddToSharedVolumes(string hostName, ClusterDisk disk)
        {
            AddToSharedVolumes(hostName, null, disk);
        }

        /// <summary>
        ///     Adds the specified disk to the cluster shared volumes for the specified host using the supplied
        ///     network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="disk">Cluster disk resource</param>
        public static void AddToSharedVolumes(string hostName, NetworkCredential credential, ClusterDisk disk)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest disk resource
            disk = cluster.Groups.SelectMany(g => g.Disks).First(d => d.Name.Equals(disk.Name, comparison));

            Internal.Cluster instance = Internal.InternalEntity.GetInstanceList<Internal.Cluster>(hostName, credential).First();
            instance.AddResourceToClusterSharedVolumes(disk.Name);
        }

        #endregion

        #region Methods / Groups

        /// <summary>
        ///     Moves the resource to a new group.
        /// </summary>
        /// <param name="resource">Resource to be moved</param>
        /// <param name="group">Target group for the resource</param>
        public static void MoveToNewGroup(ClusterResource resource, ClusterGroup group)
        {
            MoveToNewGroup(null, resource, group);
        }

        /// <summary>
        ///     Moves the resource to a new group on the specified host.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="resource">Resource to be moved</param>
        /// <param name="group">Target group for the resource</param>
        public static void MoveToNewGroup(string hostName, ClusterResource resource, ClusterGroup group)
        {
            MoveToNewGroup(hostName, null, resource, group);
        }

        /// <summary>
        ///     Moves the resource to a new group on the specified host using the supplied network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource to be moved</param>
        /// <param name="group">Target group for the resource</param>
        public static void MoveToNewGroup(string hostName, NetworkCredential credential, ClusterResource resource, ClusterGroup group)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(r => r.Name.Equals(resource.Name, comparison));

            //The group we are from
            ClusterGroup sourceGroup = cluster.Groups.First(g => g.Resources.Any(r => r.Name.Equals(resource.Name, comparison)));

            //A copy of the new group
            ClusterGroup newGroup = cluster.Groups.First(g => g.Name.Equals(group.Name, comparison));

            //if source & destination groups are the same - ignore
            if (!sourceGroup.Name.Equals(newGroup.Name, comparison))
            {
                //Take the Resource Offline
                TakeOffline(hostName, credential, resource);

                try
                {
                    //Move the Resource to a new group
                    Internal.ClusterResource instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).
                        First(r => r.Name.Equals(resource.Name, comparison));
                    instance.MoveToNewGroup(newGroup.Name);
                }
                finally
                {
                    //Bring the Resource Online
                    BringOnline(hostName, credential, resource);
                }
            }
        }

        /// <summary>
        ///     Moves the specified group to a new node owner.
        /// </summary>
        /// <param name="group">Group to be moved</param>
        /// <param name="node">Target node for the group</param>
        public static void MoveToNewNode(ClusterGroup group, ClusterNode node)
        {
            MoveToNewNode(null, group, node);
        }

        /// <summary>
        ///     Moves the specified group to a new node owner on the specified host.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="group">Group to be moved</param>
        /// <param name="node">Target node for the group</param>
        public static void MoveToNewNode(string hostName, ClusterGroup group, ClusterNode node)
        {
            MoveToNewNode(hostName, null, group, node);
        }

        /// <summary>
        ///     Moves the specified group to a new node owner on the specified host using the supplied network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="group">Group to be moved</param>
        /// <param name="node">Target node for the group</param>
        public static void MoveToNewNode(string hostName, NetworkCredential credential, ClusterGroup group, ClusterNode node)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest group
            group = cluster.Groups.First(g => g.Name.Equals(group.Name, comparison));

            //get the latest node
            node = cluster.Nodes.First(n => n.Name.Equals(node.Name));

            // The owner node is compared ignoring case. The group is moved only when it is not
            // already owned by the target node.
            if (!group.OwnerNode.Equals(node.Name, comparison))
            {
                Internal.ClusterGroup instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterGroup>(hostName, credential).
                    First(g => g.Name.Equals(group.Name, comparison));
                instance.MoveToNewNode(node.Name);
            }
        }

        #endregion

        #region Methods / Possible Owners

        /// <summary>
        ///     Gets the list of nodes that can be owners of the specified resource.
        /// </summary>
        /// <param name="resource">Resource for which the list of owners will be produced</param>
        /// <returns>List of possible nodes</returns>
        public static string[] GetPossibleOwners(ClusterResource resource)
        {
            return GetPossibleOwners(null, resource);
        }

        /// <summary>
        ///     Gets the list of nodes that can be owners of the specified resource on the local node.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="resource">Resource for which the list of owners will be produced</param>
        /// <returns>List of possible nodes</returns>
        public static string[] GetPossibleOwners(string hostName, ClusterResource resource)
        {
            return GetPossibleOwners(hostName, null, resource);
        }

        /// <summary>
        ///     Gets the list of nodes that can be owners of the specified resource on the specified host using the supplied
        ///     network credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource for which the list of owners will be produced</param>
        /// <returns>List of possible nodes</returns>
        public static string[] GetPossibleOwners(string hostName, NetworkCredential credential, ClusterResource resource)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(g => g.Name.Equals(resource.Name, comparison));

            // The management object is matched by resource name ignoring case, and the first match
            // is used.
            Internal.ClusterResource instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).
                First(r => r.Name.Equals(resource.Name, comparison));

            return instance.GetPossibleOwners();
        }

        /// <summary>
        ///     Adds a new node as a possible owner of the resource on the specified host using the supplied network
        ///     credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource for which the list of owners will be produced</param>
        /// <param name="nodeName">Names of new nodes to add.</param>
        public static void AddPossibleOwner(string hostName, NetworkCredential credential, ClusterResource resource, string nodeName)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(g => g.Name.Equals(resource.Name, comparison));

            Internal.ClusterResource instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).
                First(r => r.Name.Equals(resource.Name, comparison));

            //It is possible that node is already part of possible owners
            if (!instance.GetPossibleOwners().Contains(nodeName, StringComparer.OrdinalIgnoreCase))
            {
                instance.AddPossibleOwner(nodeName);
            }
        }

        /// <summary>
        ///     Removes an older node from being a possible owner of the resource on the specified host using the supplied network
        ///     credentials.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource for which the list of owners will be produced</param>
        /// <param name="nodeName">Names of the node to remove</param>
        public static void RemovePossibleOwner(string hostName, NetworkCredential credential, ClusterResource resource, string nodeName)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(g => g.Name.Equals(resource.Name, comparison));

            Internal.ClusterResource instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).
                First(r => r.Name.Equals(resource.Name, comparison));


            // Removal is attempted only for a node that is currently listed, so removing an absent
            // node does nothing.
            if (instance.GetPossibleOwners().Contains(nodeName, StringComparer.OrdinalIgnoreCase))
            {
                instance.RemovePossibleOwner(nodeName);
            }
        }

        #endregion

        #region Methods / Start and Stop Groups and Resources

        /// <summary>
        ///     Takes the specified resource offline
        /// </summary>
        /// <param name="resource">Resource to take offline</param>
        public static void TakeOffline(ClusterResource resource)
        {
            TakeOffline(null, resource);
        }

        /// <summary>
        ///     Takes the specified resource offline on the target host
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="resource">Resource to take offline</param>
        public static void TakeOffline(string hostName, ClusterResource resource)
        {
            TakeOffline(hostName, null, resource);
        }

        /// <summary>
        ///     Takes the specified resource offline on the target host using a network credential
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource to take offline</param>
        public static void TakeOffline(string hostName, NetworkCredential credential, ClusterResource resource)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(r => r.Name.Equals(resource.Name, comparison));

            Internal.ClusterResource instance = Internal.InternalEntity.
                GetInstanceList<Internal.ClusterResource>(hostName, credential).First(r => r.Name.Equals(resource.Name, comparison));
            instance.TakeOffline();
        }

        /// <summary>
        ///     Takes the specified group offline
        /// </summary>
        /// <param name="group">Group to take offline</param>
        public static void TakeOffline(ClusterGroup group)
        {
            TakeOffline(null, group);
        }

        /// <summary>
        ///     Takes the specified group offline on the target host
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="group">Group to take offline</param>
        public static void TakeOffline(string hostName, ClusterGroup group)
        {
            TakeOffline(hostName, null, group);
        }

        /// <summary>
        ///     Takes the specified group offline on the target host using a network credential
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="group">Group to take offline</param>
        public static void TakeOffline(string hostName, NetworkCredential credential, ClusterGroup group)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest group
            group = cluster.Groups.First(g => g.Name.Equals(group.Name, comparison));

            Internal.ClusterGroup instance = Internal.InternalEntity.
                GetInstanceList<Internal.ClusterGroup>(hostName, credential).First(g => g.Name.Equals(group.Name, comparison));
            instance.TakeOffline();
        }

        /// <summary>
        ///     Brings the specified resource online.
        /// </summary>
        /// <param name="resource">Resource to bring online</param>
        public static void BringOnline(ClusterResource resource)
        {
            BringOnline(null, resource);
        }

        /// <summary>
        ///     Brings the specified resource online on the target host.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="resource">Resource to bring online</param>
        public static void BringOnline(string hostName, ClusterResource resource)
        {
            BringOnline(hostName, null, resource);
        }

        /// <summary>
        ///     Brings the specified resource online on the target host using the supplied network credential.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource to bring online</param>
        public static void BringOnline(string hostName, NetworkCredential credential, ClusterResource resource)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest resource
            resource = cluster.Groups.SelectMany(g => g.Resources).First(r => r.Name.Equals(resource.Name, comparison));

            Internal.ClusterResource instance = Internal.InternalEntity.
                GetInstanceList<Internal.ClusterResource>(hostName, credential).First(r => r.Name.Equals(resource.Name, comparison));
            instance.BringOnline();
        }

        /// <summary>
        ///     Brings the specified group online.
        /// </summary>
        /// <param name="group">Group to bring online</param>
        public static void BringOnline(ClusterGroup group)
        {
            BringOnline(null, group);
        }

        /// <summary>
        ///     Brings the specified group online on the target host.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="group">Group to bring online</param>
        public static void BringOnline(string hostName, ClusterGroup group)
        {
            BringOnline(hostName, null, group);
        }

        /// <summary>
        ///     Brings the specified group online on the target host using the supplied network credential.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="group">Group to bring online</param>
        public static void BringOnline(string hostName, NetworkCredential credential, ClusterGroup group)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            //get the latest group
            group = cluster.Groups.First(g => g.Name.Equals(group.Name, comparison));

            Internal.ClusterGroup instance = Internal.InternalEntity.
                GetInstanceList<Internal.ClusterGroup>(hostName, credential).First(g => g.Name.Equals(group.Name, comparison));
            instance.BringOnline();
        }

        #endregion

        #region Methods / Rename Resource

        /// <summary>
        ///     Renames the resource
        /// </summary>
        /// <param name="resource">Resource to be renamed</param>
        /// <param name="newName">New name for the cluster resource</param>
        public static void RenameResource(ClusterResource resource, string newName)
        {
            RenameResource(null, resource, newName);
        }

        /// <summary>
        ///     Renames the resource on the target host
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="resource">Resource to be renamed</param>
        /// <param name="newName">New name for the cluster resource</param>
        public static void RenameResource(string hostName, ClusterResource resource, string newName)
        {
            RenameResource(hostName, null, resource, newName);
        }

        /// <summary>
        ///     Renames the resource on the target host using the supplied network credential
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <param name="resource">Resource to be renamed</param>
        /// <param name="newName">New name for the cluster resource</param>
        public static void RenameResource(string hostName, NetworkCredential credential, ClusterResource resource, string newName)
        {
            hostName = string.IsNullOrWhiteSpace(hostName) ?
                Dns.GetHostName() :
                Dns.GetHostEntry(hostName).HostName;

            //If the cluster credentials only have the password but no username.
            //Reset the credentials to null which are the default credentials
            //for the target machine
            if ((credential != null) && string.IsNullOrWhiteSpace(credential.UserName))
            {
                credential = null;
            }

            Cluster cluster = Get(hostName, credential);
            if (cluster == null)
            {
                throw new NullReferenceException();
            }

            // Shared volumes are appended so that a shared-volume disk with no group link can
            // still be found by name. When a disk appears in both, First takes the copy from the
            // group.
            IEnumerable<ClusterResource> resources = cluster.Groups.SelectMany(g => g.Resources).Concat(cluster.SharedVolumes);

            //get the latest resource
            resource = resources.First(r => r.Name.Equals(resource.Name, StringComparison.OrdinalIgnoreCase));

            Internal.ClusterResource instance = Internal.InternalEntity.GetInstanceList<Internal.ClusterResource>(hostName, credential).
                First(r => resource.Name.Equals(r.Name, StringComparison.OrdinalIgnoreCase));
            // This check is case-sensitive on purpose, so a change that only alters letter case
            // still calls Rename.
            if (!instance.Name.Equals(newName))
            {
                instance.Rename(newName);
            }
        }

        #endregion

        #region Methods / Utility

        /// <summary>
        ///     Load all the reference data of the cluster.
        /// </summary>
        /// <param name="hostName">Cluster host name or FQDN</param>
        /// <param name="credential">Credentials to use when connecting using the management API</param>
        /// <returns>
        ///     An <see cref="IEnumerable{T}" /> containing all of the cluster's reference data.
        /// </returns>
        private static IEnumerable<Internal.ClusterElementReference> LoadRefData(string hostName, NetworkCredential credential)
        {
            // Five kinds of link are read and concatenated. In each link, Group is the containing
            // object's relative path and Part is the member's. Consumers select one kind with
            // OfType or match on the paths alone.
            IEnumerable<Internal.ClusterToQuorumResourceReference> quorumLinks =
                Internal.InternalEntity.GetInstanceList<Internal.ClusterToQuorumResourceReference>(hostName, credential);
            IEnumerable<Internal.ResourceGroupToResource> resourceLinks =
                Internal.InternalEntity.GetInstanceList<Internal.ResourceGroupToResource>(hostName, credential);
            IEnumerable<Internal.ResourceToDisk> diskLinks =
                Internal.InternalEntity.GetInstanceList<Internal.ResourceToDisk>(hostName, credential);
            IEnumerable<Internal.DiskToDiskPartition> diskPartitionLinks =
                Internal.InternalEntity.GetInstanceList<Internal.DiskToDiskPartition>(hostName, credential);
            IEnumerable<Internal.SharedVolumeToPartition> sharedVolumePartitionLinks =
                Internal.InternalEntity.GetInstanceList<Internal.SharedVolumeToPartition>(hostName, credential);

            // The sequence is deferred, so every enumeration queries the host again. Get calls
            // ToList to read it only once.
            return quorumLinks.Cast<Internal.ClusterElementReference>().Concat(resourceLinks).Concat(diskLinks).Concat(diskPartitionLinks).Concat(sharedVolumePartitionLinks);
        }

        #endregion
    }
}
