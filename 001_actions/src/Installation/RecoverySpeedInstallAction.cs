using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class RecoverySpeedInstallResult : ExecutiveActionResult
    {
    }

    /// <summary>
    /// Sets recovery speed
    /// </summary>
    public class RecoverySpeedInstallAction : ExecutiveAction<RecoverySpeedInstallResult>
    {
        /// <summary>
        /// 480 seconds is 8 minutes. It is written as the self-healing delay whenever the speed
        /// changes, replacing the group's current value.
        /// </summary>
        public const int SelfHealingDelaySeconds = 480;

        /// <summary>
        /// Get or sets a recovery speed
        /// </summary>
        public uint Speed { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();

            try
            {
                // Speed is unsigned, so 0 is the only value rejected.
                if (Speed < 1)
                {
                    throw new ActionParameterException("Parameter: Speed");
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
        public override RecoverySpeedInstallResult Execute()
        {
            RecoverySpeedInstallResult result = base.Execute() ?? new RecoverySpeedInstallResult();

            try
            {
                // First throws InvalidOperationException if no server group has OurGroup set.
                ServiceProxy service = ServiceProxy.Connect(ComputerName, Credential).StorageProxy;

                // get server group
                var serverGroup = service.GetServerGroups().First(g => g.OurGroup);

                // recovery speed difference
                if (serverGroup.RecoverySpeed != Speed)
                {
                    // When the speed already matches, nothing is sent and the action still reports
                    // Success. The other arguments are copied from the current group, so only
                    // speed, delay and telemetry can change.
                    var telemetrySetting = global::EvveVex.Executive.TelemetrySetting.Off;
                    
                    // convert telemetry value
                    // causes telemetry update request on the server
                    // which is not expected to succeed because DSME just upgraded
                    if (Enum.TryParse(serverGroup.Telemetry, out telemetrySetting) == false)
                    {
                        // TryParse leaves the default enum value on failure, so Off is assigned
                        // explicitly instead.
                        telemetrySetting = global::EvveVex.Executive.TelemetrySetting.Off;
                        DeploymentLog.Write(string.Format(Properties.Resources.CannotConvertTelemetryValue, serverGroup.Telemetry), LogEntryType.Warning);
                    }

                    // satisfy required inputs, hardcode missing values
                    service.SetServerGroupPropertiesEx(
                        serverGroup.Id,
                        serverGroup.Alias,
                        serverGroup.Description,
                        Speed,
                        serverGroup.SupportBundleRelayAddress,
                        SelfHealingDelaySeconds,
                        telemetrySetting,
                        serverGroup.CrashRecoveryCount,
                        serverGroup.CyberResiliencyModeEnabled,
                        serverGroup.DefaultServerLocalityId);
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            result.State = ResultState.Success;

            return result;
        }
    }
}
