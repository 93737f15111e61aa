using System;
using System.Linq;
using System.Net;
using System.Threading;
using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common.Executive;

namespace SmartDeployment.Tests.StorageServerActions
{
    /// <summary>
    /// A group of two storage servers with disks and ports, started in-process by a test (the SDK stand-in).
    /// </summary>
    internal sealed class StorageServerGroup : IDisposable
    {
        internal const ulong GB = 1UL << 30;
        internal static readonly NetworkCredential Admin = new NetworkCredential("administrator", "Secret1!");
        internal static readonly NetworkCredential DcsAdmin = new NetworkCredential("DcsAdmin", "DcsAdmin1!");
        internal static readonly Guid Owners = new Guid("DAD4B92D-BFC8-4628-A313-51D8B2F57083");
        internal static readonly Guid Readers = new Guid("B1210FAD-5DAC-4a7b-B3D6-EEB8DFFE1F7A");
        internal static readonly Guid VVolManagers = new Guid("E1077253-9FD3-4460-A39A-7A13AF1E885E");

        private static int _groups;


        /// <summary>
        /// Starts a group of servers "&lt;address&gt;-1" and "-2". Each has a boot disk, two free disks of 100 GB and a
        /// 4K disk of 50 GB in <paramref name="diskStatus"/> (in use by the host when <paramref name="disksInUse"/>), a front-end iSCSI target port "FE&lt;n&gt;" and a mirror
        /// port "MR&lt;n&gt;"; a client initiator port is seen.
        /// </summary>
        public StorageServerGroup(string productBuild = "15.0.1000.0", PhysicalDiskStatus diskStatus = PhysicalDiskStatus.PinnedOnline,
            string productType = "Full", bool disksInUse = false, int operationMilliseconds = 200)
        {
            var number = Interlocked.Increment(ref _groups);
            ServerSetup Server(int n) => new ServerSetup
            {
                HostName = $"{Address}-{n}", IpAddresses = new[] { $"10.{number >> 8 & 0xff}.{number & 0xff}.{n}" }, ProductType = productType,
                ProductName = "SANsymphony",
                Disks = new[]
                {
                    new DiskSetup { Serial = $"BOOT{n}", Size = 100 * GB, IsBootDisk = true, Status = diskStatus },
                    new DiskSetup { Serial = $"D{n}A", Size = 100 * GB, Status = diskStatus, InUse = disksInUse },
                    new DiskSetup { Serial = $"D{n}B", Size = 100 * GB, Status = diskStatus, InUse = disksInUse },
                    new DiskSetup { Serial = $"D{n}C", Size = 50 * GB, SectorSize = 4096, Status = diskStatus, InUse = disksInUse }
                },
                Ports = new[]
                {
                    new PortSetup { PhysicalName = $"FE{n}", Address = $"10.0.{n}.1" },
                    new PortSetup { PhysicalName = $"MR{n}", Address = $"10.1.{n}.1", Role = PortRole.HAMirror }
                }
            };
            StandIn = StorageServer.Start(new StorageServerSetup
            {
                Address = Address, UserName = Admin.UserName, Password = Admin.Password, ProductBuild = productBuild,
                OperationMilliseconds = operationMilliseconds, Accounts = { [DcsAdmin.UserName] = DcsAdmin.Password },
                Roles = new[]
                {
                    new RoleData { Id = Owners.ToString(), Alias = "Full Privileges" },
                    new RoleData { Id = Readers.ToString(), Alias = "Read Only" },
                    new RoleData { Id = VVolManagers.ToString(), Alias = "VVol Managers" }
                },
                Servers = new[] { Server(1), Server(2) },
                InitiatorPorts = new[] { "iqn.1993-08.org.debian:01:pve1" }
            });
        }

        /// <summary>
        /// The address the group answers on.
        /// </summary>
        public string Address { get; } = "ssy" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The in-memory group.
        /// </summary>
        public StorageServer StandIn { get; }

        public string Server1 => Address + "-1";

        public string Server2 => Address + "-2";

        /// <summary>
        /// The group as the administrator sees it.
        /// </summary>
        public ServiceProxy Proxy => ServiceProxy.Connect(Address, Admin).StorageProxy;

        public ServerHostData Server(string hostName) => Proxy.GetServers().Single(s => s.HostName == hostName);

        public void Dispose()
        {
            StandIn.Stop();
        }
    }
}
