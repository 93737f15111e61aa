/*
 * Lists virtual disks that are not primordial, whose first host is a server of the local group,
 * and whose status is not Healthy. Each is returned by id and alias. State becomes Successful only
 * when that list is empty.
 */
using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public class VirtualDiskData
    {
        public string Id { get; set; }
        public string Alias { get; set; }
    }
    public class MirroredDiskHealthResult
        : ExecutivePrerequisiteResult
    {
        public System.Collections.Generic.IList<VirtualDiskData> UnhealthyDisks { get; set; }
    }
    public class MirroredDiskHealthPrerequisite : ExecutivePrerequisite<MirroredDiskHealthResult>
    {
        public override MirroredDiskHealthResult Execute()
        {
            MirroredDiskHealthResult result = base.Execute() ?? new MirroredDiskHealthResult();
            try
            {
                var svc = ServiceProxy.Connect(
                        this.ComputerName,
                        this.Credential).
                    StorageProxy;
                var ourGroup = svc.GetServerGroups().First(g => g.OurGroup);
                var ourServers = svc.GetServers().Where(s => s.GroupId.Equals(ourGroup.Id));
                // ourServers is a deferred query, so the group filter runs again for each disk
                // tested. Disks whose FirstHostId is outside the group are left out.
                var disksToWaitFor = svc.GetVirtualDisks().
                        Where(d => d.Type != VirtualDiskType.Primordial &&
                                   ourServers.Select(s => s.Id).Contains(d.FirstHostId));
                result.UnhealthyDisks =
                    disksToWaitFor.Where(d =>
                    d.DiskStatus != DiskStatus.Healthy).Select(d =>
                    new VirtualDiskData { Id = d.Id, Alias = d.Alias }).
                    ToArray();
                // Any status other than Healthy is counted, so disks in every other state also
                // keep the check from succeeding.
                if (result.UnhealthyDisks.Count == 0)
                {
                    result.State = ResultState.Successful;
                }
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
