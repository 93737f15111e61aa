/*
 * Checks only that the virtualization management service on ComputerName can be reached with
 * Credential; no memory data is read. Reaching it sets Success, and any connection error is logged
 * and rethrown, never returned as a failure state.
 */
using System;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.GuestOs
{
    public class ValidateHypervRamResult : ManagementActionResult
    {

    }


    public class ValidateHypervRam : ManagementAction<ValidateHypervRamResult>
    {
        public override ValidateHypervRamResult Execute()
        {
            var result = base.Execute() ?? new ValidateHypervRamResult();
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
