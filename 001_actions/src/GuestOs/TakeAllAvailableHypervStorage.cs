/*
 * Takes every online disk in the virtualization service's available-storage list offline. Each
 * disk is handled on its own. With SkipDiskOnError false, the first failure is rethrown and
 * logged, leaving earlier disks already offline. With it true, failures are collected and written
 * together as a single warning after the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Integrations.Common.Management.root.Microsoft.Windows.Storage;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Actions.Properties;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class TakeAllAvailableHypervStorageResult : ManagementActionResult
    {

    }

    public class TakeAllAvailableHypervStorage : ManagementAction<TakeAllAvailableHypervStorageResult>
    {
        public bool SkipDiskOnError { get; set; }

        public override TakeAllAvailableHypervStorageResult Execute()
        {
            var result = base.Execute() ?? new TakeAllAvailableHypervStorageResult();
            try
            {
                var errors = new List<Exception>();
                var virtualizationManagementService = VirtualizationManagementProxy.Connect(ComputerName, Credential);
                // The query is lazy and runs when the loop enumerates it; disks already offline
                // are passed over.
                var disks = virtualizationManagementService.GetAllAvailableStorage()
                    .Where(d => d.IsOnline);
                foreach (var disk in disks)
                {
                    try
                    {
                        virtualizationManagementService.TakeDiskOffline(disk.DiskIndex);
                    }
                    catch (Exception e)
                    {
                        if (!SkipDiskOnError)
                        {
                            // A bare throw keeps the original stack trace; the outer catch logs it
                            // before it leaves the method.
                            throw;
                        }

                        errors.Add(e);
                    }
                }

                if (errors.Count > 0)
                {
                    // The collected messages are joined with line breaks into one formatted
                    // warning.
                    DeploymentLog.Write(string.Format(Resources.FailedTakeAvailableHypervStorage, string.Join(Environment.NewLine, errors.Select(e => e.Message))), LogEntryType.Warning);
                }
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            // The result state is left as base.Execute or the constructor set it, so skipped disk
            // failures appear only in the log.
            return result;

        }
    }
}
