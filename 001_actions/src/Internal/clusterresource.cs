using System;
using System.Collections.Generic;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a Failover Cluster <c>MSCluster_Resource</c> object.
    /// </summary>
    /// <remarks>
    /// https://docs.microsoft.com/en-us/previous-versions/windows/desktop/mscs/mscluster-resource
    /// </remarks>
    public class ClusterResource : ClusterElement
    {
        private const string ClassTag = "mscluster_resource";

        private const string StateTag = "state";
        private const string TypeTag = "type";
        private const string IsClusterSharedVolumeTag = "isclustersharedvolume";
        private const string PrivatePropertiesTag = "privateproperties";

        private const string MoveToNewGroupTag = "movetonewgroup";
        private const string TakeOfflineTag = "takeoffline";
        private const string BringOnlineTag = "bringonline";
        private const string RenameTag = "rename";
        private const string DeleteResourceTag = "deleteresource";
        private const string GetPossibleOwnersTag = "getpossibleowners";
        private const string AddPossibleOwnerTag = "addpossibleowner";
        private const string RemovePossibleOwnerTag = "removepossibleowner";

        /// <summary>
        /// Creates a new <see cref="ClusterResource"/> instance.
        /// </summary>
        public ClusterResource() { }
        /// <summary>
        /// Creates a new <see cref="ClusterResource"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public ClusterResource(ManagementBaseObject entity) : base(entity)
        {
        }

        /// <summary>
        /// Gets the resource current state.
        /// </summary>
        public long State
        {
            get { return GetProperty<uint>(StateTag); }
        }

        /// <summary>
        /// Gets the resource type.
        /// </summary>
        public string Type
        {
            get { return GetProperty<string>(TypeTag); }
        }

        /// <summary>
        /// Gets the resource private properties.
        /// </summary>
        public ManagementBaseObject PrivateProperties
        {
            // The raw embedded object is returned as is. Its fields are read from its own
            // Properties.
            get { return GetProperty<ManagementBaseObject>(PrivatePropertiesTag); }
        }

        /// <summary>
        /// Gets whether the resource is a Cluster Shared Volume (CSV).
        /// </summary>
        public bool IsClusterSharedVolume
        {
            // A null value reads as false, and a missing property throws KeyNotFoundException.
            get { return GetProperty<bool>(IsClusterSharedVolumeTag); }
        }
        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
        /// <summary>
        /// Move the resource to another group.  Has to be inherited from the CIM Resource class
        /// so that IP Addresses can be moved to as per https://msdn.microsoft.com/en-us/library/windows/desktop/mscs/mscluster-ipaddress
        /// </summary>
        /// <param name="group">Name of the group to move the resource into.</param>
        public virtual void MoveToNewGroup(string group)
        {
            // Only the group name is sent, and no TimeOut is set for this method.
            var @params = new Dictionary<string, object>
            {
                { "Group", group }
            };
            InvokeFunction(MoveToNewGroupTag, @params);
        }

        /// <summary>
        /// Take the resource offline.  Has to be inherited from the CIM Resource class
        /// so that IP Addresses can be moved to as per https://msdn.microsoft.com/en-us/library/windows/desktop/mscs/mscluster-ipaddress
        /// </summary>
        public virtual void TakeOffline()
        {
            // Single resources wait 60, a tenth of the 600 used by ClusterGroup.
            var @params = new Dictionary<string, object>
            {
                { "TimeOut", 60u }
            };
            InvokeFunction(TakeOfflineTag, @params);
        }

        /// <summary>
        /// Bring the resource online.  Has to be inherited from the CIM Resource class
        /// so that IP Addresses can be moved to as per https://msdn.microsoft.com/en-us/library/windows/desktop/mscs/mscluster-ipaddress
        /// </summary>
        public virtual void BringOnline()
        {
            var @params = new Dictionary<string, object>
            {
                { "TimeOut", 60u }
            };
            InvokeFunction(BringOnlineTag, @params);
        }

        /// <summary>
        /// Renames the resources.
        /// </summary>
        /// <param name="newName">New name for the resource.</param>
        public void Rename(string newName)
        {
            // The key must name an existing WMI in-parameter, since assigning an unknown name
            // throws.
            var @params = new Dictionary<string, object>
            {
                { "newName", newName }
            };
            InvokeFunction(RenameTag, @params);
        }
        /// <summary>
        /// Deletes the resource.
        /// </summary>
        public virtual void Delete()
        {
            // The empty dictionary sets no in-parameters, but InvokeFunction still fetches the
            // parameter set.
            InvokeFunction(DeleteResourceTag, new Dictionary<string, object>());
        }

        /// <summary>
        /// Gets the nodes that are capable of hosting the resource.
        /// </summary>
        /// <returns>List of distinct node names.</returns>
        public string[] GetPossibleOwners()
        {
            var methodResults = InvokeFunction(GetPossibleOwnersTag, new Dictionary<string, object>());
            // Out-parameter names are matched case-insensitively. A null NodeNames yields null
            // rather than an empty array, and a missing key throws KeyNotFoundException.
            return (string[])methodResults["NodeNames"];
        }
        /// <summary>
        /// Adds a node as a possible owner of the resource.
        /// </summary>
        /// <param name="nodeName">Name of the cluster node that is capable of hosting the resource.</param>
        public void AddPossibleOwner(string nodeName)
        {
            var @params = new Dictionary<string, object>
            {
                { "NodeName", nodeName }
            };
            // Any value the method returns is discarded.
            InvokeFunction(AddPossibleOwnerTag, @params);
        }
        /// <summary>
        /// Removes a node as a possible owner of the resource.
        /// </summary>
        /// <param name="nodeName">Name of the cluster node to remove.</param>
        public void RemovePossibleOwner(string nodeName)
        {
            var @params = new Dictionary<string, object>
            {
                { "NodeName", nodeName }
            };
            InvokeFunction(RemovePossibleOwnerTag, @params);
        }
    }
}
