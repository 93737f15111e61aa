/*
 * Snapshot of one host's dedup state: the constructor copies both sequences into arrays, running
 * any lazy query once, and exposes them alongside the host name.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public class DedupHost
    {
        public DedupHost(string name, IEnumerable<DedupJobSchedule> jobSchedules, IEnumerable<DedupVolume> volumes)
        {
            Name = name;
            Volumes = volumes.ToArray();
            JobSchedules = jobSchedules.ToArray();
        }

        public string Name { get; private set; }

        public DedupVolume[] Volumes { get; private set; }

        public DedupJobSchedule[] JobSchedules { get; private set; }
    }
}
