using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents the result of a <see cref="ConnectToIscsiTargetAction" /> execution.
    /// </summary>
    public class ConnectToIscsiTargetResult : ManagementActionResult
    {
    }

    /// <summary>
    ///     Represents an action that connects iSCSI Target.
    /// </summary>
    public class ConnectToIscsiTargetAction : ManagementAction<ConnectToIscsiTargetResult>
    {
        #region Properties
        /// <summary>
        ///     Gets or sets the array of iSCSI Target IQNs.
        /// </summary>
        /// <value>
        ///     An array of iSCSI Target IQNs.
        /// </value>
        public string[] IscsiTargets { get; set; }
        #endregion

        #region ActionBase Implementation
        /// <summary>
        ///     Validates the configured parameters and throws an exception if the configuration is invalid;
        ///     otherwise, passes.
        /// </summary>
        /// <returns>A Boolean identifying whether the operation occurred as expected.</returns>
        /// <exception cref="ActionParameterException">Thrown when the action has missing or invalid configuration.</exception>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                // Null or blank entries are rejected. An empty array passes validation, and
                // Execute then connects nothing and still reports Passed.
                if (this.IscsiTargets == null || this.IscsiTargets.Any(string.IsNullOrWhiteSpace))
                {
                    throw new ActionParameterException($"Parameter: {nameof(this.IscsiTargets)}");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        ///     Executes the action using the configured parameters.
        /// </summary>
        /// <returns>The execution result.</returns>
        public override ConnectToIscsiTargetResult Execute()
        {
            // A fresh result is used when the base returns null. Its State is set to Passed only
            // when no exception is thrown.
            var result = base.Execute() ?? new ConnectToIscsiTargetResult();
            try
            {
                var proxy = ManagementProxy.Connect(this.ComputerName, this.Credential);
                // Targets are connected in array order. The first failure stops the loop and
                // leaves earlier targets connected; the error is logged and rethrown.
                foreach (var target in this.IscsiTargets)
                {
                    proxy.QuikIscsiConnect(target);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Passed;
            return result;
        }
        #endregion
    }
}
