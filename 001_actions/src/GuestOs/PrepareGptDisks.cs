/*
 * Reinitializes unpartitioned GPT disks on a managed computer: it connects through the management
 * proxy, refreshes the disk list, brings each matching disk online and writable, and switches its
 * partition style to MBR and back to GPT. SkipDiskOnError decides whether a failure on one disk is
 * ignored or ends the run. Any exception that escapes is logged and rethrown, so Success is set
 * only when the loop finishes.
 */
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Hyperv;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class PrepareGptDisks : ManagementAction<PrepareGptDisksResult>
    {
        public bool SkipDiskOnError { get; set; }

        public override PrepareGptDisksResult Execute()
        {
            PrepareGptDisksResult result = base.Execute() ?? new PrepareGptDisksResult();

            try
            {
                IEvveVexManagementService service = ManagementProxy.Connect(ComputerName, Credential);
                service.RefreshDisks();

                // ToArray runs the filter, including every IsDiskPartitioned call, before any disk
                // is modified.
                foreach (var disk in service.GetDisks().Where(d => d.PartitionStyle == DiskPartitionStyle.GPT 
                    && !service.IsDiskPartitioned(d.DiskIndex)).ToArray())
                {
                    try
                    {
                        if (disk.IsOffline)
                            service.BringDiskOnline(disk.DiskIndex);
                        if (disk.IsReadOnly)
                            service.SetDiskReadOnlyAttribute(disk.DiskIndex, false);

                        // This runs after the online and read-only changes above, and the second
                        // call leaves the disk in GPT style.
                        service.SetDiskPartitionStyle(disk.DiskIndex, DiskPartitionStyle.MBR);
                        service.SetDiskPartitionStyle(disk.DiskIndex, DiskPartitionStyle.GPT);
                    }
                    catch (Exception)
                    {
                        if (!this.SkipDiskOnError)
                            throw;
                    }                    
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
