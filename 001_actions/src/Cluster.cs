/*
 * Holds a cluster's configuration as fixed arrays, taken from the sequences given to the
 * constructor. The group accessors filter the one Groups array by ClusterGroupType, and Domain is
 * derived from Fqdn and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions
{
              public class Cluster : ClusterElement
    {
        string _domain;
        public Cluster(string name, string fqdn, QuorumType quorumType, ClusterResource quorumResource, IEnumerable<ClusterNode> nodes, IEnumerable<ClusterGroup> groups, bool isSharedVolumesEnabled, IEnumerable<ClusterDisk> sharedVolumes) : base(name)
        {
            this.Fqdn = fqdn;
            this.QuorumType = quorumType;
            this.QuorumResource = quorumResource;
            // ToArray reads each sequence once, so later changes to the caller's collections are
            // not seen here.
            this.Nodes = nodes.ToArray();
            this.Groups = groups.ToArray();
            this.IsSharedVolumesEnabled = isSharedVolumesEnabled;
            this.SharedVolumes = sharedVolumes.ToArray();
        }

        public string Fqdn { get; private set; }

        public QuorumType QuorumType { get; private set; }

        public ClusterResource QuorumResource { get; private set; }

        public bool IsSharedVolumesEnabled { get; private set; }

        public ClusterNode[] Nodes { get; private set; }

        /// <summary>
        /// First throws InvalidOperationException when no group has this type; Storage behaves the
        /// same.
        /// </summary>
        public ClusterGroup Core => Groups.First(g => g.Type == ClusterGroupType.Cluster);

        public ClusterGroup Storage => Groups.First(g => g.Type == ClusterGroupType.Storage);

        public ClusterGroup[] Groups { get; private set; }

        /// <summary>
        /// The filter runs again on every enumeration; with no matching group the result is empty.
        /// </summary>
        public IEnumerable<ClusterGroup> FileServers => Groups.Where(g => g.Type == ClusterGroupType.FileServer);

        public IEnumerable<ClusterGroup> VirtualMachines => Groups.Where(g => g.Type == ClusterGroupType.VirtualMachine);

        public IEnumerable<ClusterGroup> ScaleOutFileServers => Groups.Where(g => g.Type == ClusterGroupType.ScaleOutFileServer);

        public ClusterDisk[] SharedVolumes { get; private set; }

        public string Domain
        {
            get {
                if (string.IsNullOrWhiteSpace(this._domain))
                {
                    // Keeps the text after the first dot, so "node.corp.local" gives "corp.local";
                    // with no dot, IndexOf returns -1 and the whole Fqdn is kept.
                    this._domain = this.Fqdn.Substring(this.Fqdn.IndexOf('.')+1);
                }
                return this._domain;
            }
         }
    }
}
