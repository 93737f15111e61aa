/*
 * Checks only that the virtualization management service on ComputerName can be reached with
 * Credential; no CPU data is read. A successful connection sets Success, and any connection error
 * is logged and rethrown rather than returned as a failed result.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class ValidateHypervCpuResult : ManagementActionResult
    {

    }


    public class ValidateHypervCpu : ManagementAction<ValidateHypervCpuResult>
    {
        public override ValidateHypervCpuResult Execute()
        {
            var result = base.Execute() ?? new ValidateHypervCpuResult();
            try
            {
                VirtualizationManagementProxy.Connect(ComputerName,Credential);
                result.State = ResultState.Success;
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
