using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Server port
    /// </summary>
    public class ServerPortNameInstallResult : ServerPortInstallResult
    {
    }

    /// <summary>
    /// Sets server port name
    /// </summary>
    public class ServerPortNameInstallAction : ServerPortInstallAction<ServerPortNameInstallResult>
    {
        /// <summary>
        /// Gets or sets port alias
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets port description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            // Only Alias is required; Description may be empty and is sent as given.
            bool result = base.ValidateParameters();

            try
            {
                // check if Alias not empty
                if (string.IsNullOrWhiteSpace(Alias))
                {
                    throw new ActionParameterException("Parameter: Alias");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns >Result of the action execution.</returns>
        public override ServerPortNameInstallResult Execute()
        {
            ServerPortNameInstallResult result = base.Execute() ?? new ServerPortNameInstallResult();

            try
            {
                var service = ServiceProxy.Connect(ComputerName, Credential);

                // get port data
                var scsiPort = GetPort(service, PhysicalName);

                // The comparison ignores case under the current culture. A change of case alone,
                // or a new Description with the same Alias, is not sent.
                if (Alias.Equals(scsiPort.Alias, StringComparison.CurrentCultureIgnoreCase) == false)
                {
                    // Alias and Description are written together in one call.
                    service.StorageProxy.SetPortProperties(scsiPort.Id, Alias, Description);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            // all tests passed - return success state
            result.State = ResultState.Success;

            return result;
        }
    }
}
