// Stand-in for a storage server group that can't be had: what the in-memory server (StorageServer) starts with,
// set by a test or read from a data file (a JSON array of StorageServerSetup, see StorageServer.Find).
using System.Collections.Generic;
using EvveVex.Executive.Scsi;

namespace EvveVex.Executive
{
    /// <summary>
    /// The initial state of an in-memory storage server group.
    /// </summary>
    public class StorageServerSetup
    {
        /// <summary>
        /// Address the group answers on, besides the host names and addresses of its servers.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The administrator account: a user of the group that holds every role.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Other accounts of the machines (name, password) that may be made users of the group.
        /// </summary>
        public Dictionary<string, string> Accounts { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The built-in roles.
        /// </summary>
        public RoleData[] Roles { get; set; } = new RoleData[0];

        public string GroupAlias { get; set; } = "Server Group";

        public string ProductBuild { get; set; } = "15.0.1000.0";

        /// <summary>
        /// How long a long operation (server offline/online, support bundle, pool creation) runs.
        /// </summary>
        public int OperationMilliseconds { get; set; } = 1000;

        public ServerSetup[] Servers { get; set; } = new ServerSetup[0];

        /// <summary>
        /// Names of the initiator ports of client hosts that the servers see.
        /// </summary>
        public string[] InitiatorPorts { get; set; } = new string[0];
    }

    /// <summary>
    /// A server of the group.
    /// </summary>
    public class ServerSetup
    {
        public string HostName { get; set; }
        public string[] IpAddresses { get; set; } = new string[0];
        public string ProductName { get; set; }
        public string ProductType { get; set; }
        public string InstallPath { get; set; } = @"C:\Program Files\EvveVex\SANsymphony";
        public ulong CacheSize { get; set; }
        public ServerState State { get; set; } = ServerState.Online;
        public DiskSetup[] Disks { get; set; } = new DiskSetup[0];
        public PortSetup[] Ports { get; set; } = new PortSetup[0];
    }

    /// <summary>
    /// A physical disk of a server.
    /// </summary>
    public class DiskSetup
    {
        public string Serial { get; set; }
        public ulong Size { get; set; }
        public uint SectorSize { get; set; } = 512;
        public PhysicalDiskStatus Status { get; set; } = PhysicalDiskStatus.Online;
        public bool IsBootDisk { get; set; }
        public bool Partitioned { get; set; }
        public bool InUse { get; set; }
        public bool Protected { get; set; }
    }

    /// <summary>
    /// A front-end or mirror port of a server.
    /// </summary>
    public class PortSetup
    {
        public string PhysicalName { get; set; }

        /// <summary>
        /// The port name (iSCSI qualified name or WWN); made from the server and physical name when not set.
        /// </summary>
        public string PortName { get; set; }

        public ScsiPortType Type { get; set; } = ScsiPortType.iSCSI;
        public PortRole Role { get; set; } = PortRole.Target;

        /// <summary>
        /// The iSCSI portal address.
        /// </summary>
        public string Address { get; set; }

        public ushort TcpPort { get; set; } = 3260;
    }
}
