/*
 * Represents a named machine with its host ports and disk drives, held as read-only lists that
 * default to empty. __DiskLetter turns a virtual disk id into a drive letter. It runs a
 * DiskDiscoverIndexInstallAction against this host's name to get a disk index, then looks that
 * index up among DiskDrives.
 */
using System.Collections.Generic;
using System.Linq;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions
{
	public class Host
	{
		public Host( string name )
		{
			this.Name = name;
			this.HostPorts = new List<IHostPort>().AsReadOnly();
			this.DiskDrives = new List<DiskDrive>().AsReadOnly();
		}

		public Host( string name, IEnumerable<IHostPort> hostPorts, IEnumerable<DiskDrive> diskDrives )
			: this( name )
		{
			this.HostPorts = hostPorts.ToList().AsReadOnly();
			this.DiskDrives = diskDrives.ToList().AsReadOnly();
		}

		public string Name { get; private set; }

		public IList<IHostPort> HostPorts { get; private set; }

		public IList<DiskDrive> DiskDrives { get; private set; }


        public char __DiskLetter(string virtualDiskId)
        {
            int index;
            this.GetDiskName(virtualDiskId, out index);

            // The result stays '\0' when the id is blank, when no drive has the discovered index,
            // or when that drive has no logical disk.
            char result = '\0';
            if (!string.IsNullOrWhiteSpace(virtualDiskId))
            {
                DiskDrive diskDrive = this.DiskDrives.FirstOrDefault(d => index == d.Index);
                if (diskDrive != null)
                {
                   // This takes the first logical disk across the partitions in order, so a disk
                   // with several volumes yields only the first one's letter.
                   LogicalDisk logicalDisk = diskDrive.Partitions.SelectMany(p => p.LogicalDisks).FirstOrDefault();
                   if (logicalDisk != null)
                       result = logicalDisk.Letter;
                }
            }
            return result;
        }

		private string GetDiskName( string virtualDiskId, out int index )
		{
			var discoverAction = new DiskDiscoverIndexInstallAction
								{
									ComputerName = this.Name,
									VirtualDiskId = virtualDiskId
								};
			DiskDiscoverIndexInstallResult result = discoverAction.Execute();
			index = result.DiskIndex;

			return result.SystemName;
		}
	}
}
