/*
 * Waits for the Dcsx service on a remote machine to reach Running, and reports Error if it does
 * not get there within TimeOut seconds.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    class ExecutiveIsRunningPrerequisite : RemotePrerequisite<RemotePrerequisiteResult>
    {
        /// <summary>
        /// 600 seconds, applied by ValidateParameters when TimeOut is zero or negative; Execute
        /// relies on that call having run first.
        /// </summary>
        private readonly int DefaultTimeOut = 600;
        private readonly string Dcsx = "Dcsx";

        public int TimeOut { get; set; }

        public override bool ValidateParameters()
        {
            var res = base.ValidateParameters();

            try
            {
                if (TimeOut <= 0)
                {
                    TimeOut = DefaultTimeOut;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }

        public override RemotePrerequisiteResult Execute()
        {
            var res = base.Execute() ?? new RemotePrerequisiteResult();

            // First throws if the machine has no service named Dcsx; this happens outside the try,
            // so the exception reaches the caller.
            var service = ServiceController.GetServices(ComputerName)
                .First(s => s.ServiceName.Equals(Dcsx, StringComparison.OrdinalIgnoreCase));

            try
            {
                // A service that is already running is Ok at once. Otherwise WaitForStatus polls
                // until Running or throws TimeoutException after TimeOut seconds, and that is the
                // only exception turned into Error.
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(TimeOut));
                }
                res.State = ResultState.Ok;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                res.State = ResultState.Error;
            }

            return res;
        }
    }
}
