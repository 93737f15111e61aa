/*
 * Checks, over a remote management connection, whether the dcsvasa Windows service on ComputerName
 * is running. If the service reports a pending state, Execute waits TimeOutSeconds once and reads
 * the state again. Only a Running state marks the result Passed; otherwise the state from the base
 * result is left as it was.
 */
using System;
using System.Threading;
using System.ServiceProcess;
using System.Management;

using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.VasaProvider
{
    public class VasaProviderIsRunningPrerequisite : RemotePrerequisite<RemotePrerequisiteResult>
    {
        private const int DefaultTimeOut = 60;

        private const string ServiceName = "dcsvasa";

        public int TimeOutSeconds { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            // parameters validation implementation
            if (TimeOutSeconds <= 0)
            {
                // Zero or negative values fall back to 60 seconds, so once validation has run,
                // Execute waits a positive time.
                TimeOutSeconds = DefaultTimeOut;
            }
            return result;
        }

        public override RemotePrerequisiteResult Execute()
        {
            var result = base.Execute() ?? new RemotePrerequisiteResult();

            var managementService = ManagementProxy.Connect(ComputerName, Credential);

            var s = managementService.GetWinService(ServiceName);
            if(s.InPendingSate)
            {
                // This is a single fixed wait, not a poll: a service that is still pending
                // afterwards is not Running, and the check does not pass.
                Thread.Sleep(TimeSpan.FromSeconds(TimeOutSeconds));
                s = managementService.GetWinService(ServiceName);
            }

            if (s.State == ServiceControllerStatus.Running)
            {
                result.State = ResultState.Passed;
            }

            return result;
        }
    }
}
