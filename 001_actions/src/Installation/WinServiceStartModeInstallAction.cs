/*
 * Changes the start mode of a named Windows service on a computer through the IHostService side of
 * a management proxy. ValidateParameters rejects a blank service name. Execute connects and calls
 * ChangeWinServiceStartMode with the given mode. A failure to connect or change is logged and
 * rethrown, so State is set to Success only after the call returns.
 */
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

#pragma warning disable 1591

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class WinServiceStartModeInstallResult : ManagementActionResult
    {

    }

    public class WinServiceStartModeInstallAction : ManagementAction<WinServiceStartModeInstallResult>
    {
        public string ServiceName { get; set; }

        /// <summary>
        /// A System.ServiceProcess.ServiceStartMode value, such as Automatic, Manual or Disabled,
        /// passed unchanged to the host.
        /// </summary>
        public System.ServiceProcess.ServiceStartMode StartMode { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(ServiceName))
                {
                    throw new ActionParameterException("Parameter: ServiceName");
                }
            }
            catch (System.Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override WinServiceStartModeInstallResult Execute()
        {
            var result = base.Execute() ?? new WinServiceStartModeInstallResult();

            try
            {
                var proxy = ManagementProxy.Connect(ComputerName, Credential);
                ((IHostService)proxy).ChangeWinServiceStartMode(ServiceName, StartMode);
            }
            catch (System.Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;
            return result;
        }
    }
}
