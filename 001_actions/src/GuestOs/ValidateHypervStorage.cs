/*
 * Asks the virtualization management service for available storage and returns the disks in
 * AvailableStorage. The query is copied to an array once, so the reported list and the count
 * match. Zero disks give Warning, and one or more give Success. Connection or query errors are
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveVex.Integrations.Common.Management.root.virtualization.v2;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class ValidateHypervStorageResult : ManagementActionResult
    {
        public IEnumerable<Msvm_DiskDrive> AvailableStorage { get; set; }
    }

    public class ValidateHypervStorage : ManagementAction<ValidateHypervStorageResult>
    {
        public override ValidateHypervStorageResult Execute()
        {
            var result = base.Execute() ?? new ValidateHypervStorageResult();
            try
            {
                var storage = VirtualizationManagementProxy.Connect(ComputerName,Credential)
                    .GetAvailableStorage().ToArray();
                result.AvailableStorage = storage;
                result.State = storage.Length < 1 ? ResultState.Warning : ResultState.Success;
            }
            catch (Exception e)
            {
                DeploymentLog.Write(e);
                throw;
            }
            return result;

        }
    }
}
