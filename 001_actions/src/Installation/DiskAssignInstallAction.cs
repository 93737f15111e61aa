/*
 * Serves one virtual disk to one host through the storage service on ComputerName.
 * ValidateParameters rejects a null, empty or whitespace DiskId or HostId. Execute then connects a
 * ServiceProxy with Credential and calls ServeVirtualDisksToHost with just that disk and
 * redundancy requested. Exceptions from either method are logged and rethrown, so the result
 * reaches Completed only when the serve call returns.
 */
using System;
using System.Management;

using EvveVex.Executive;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Executive;

using EvveVex.Executive.Scsi;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Executive disk assignment result.
    /// </summary>
    public class DiskAssignInstallResult : ExecutiveActionResult
    {
    }

    /// <summary>
    /// Task for executive disk assignment.
    /// </summary>
    public class DiskAssignInstallAction : ExecutiveAction<DiskAssignInstallResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the disk id.
        /// </summary>
        public string DiskId { get; set; }

        /// <summary>
        /// Gets or sets the host id.
        /// </summary>
        public string HostId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the current instance.
        /// </summary>
        public override bool ValidateParameters()
        {
            // The base result is returned unchanged, and the checks below signal failure by
            // throwing rather than by returning false.
            var valid = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(DiskId))
                {
                    throw new Common.ActionParameterException("Parameter: DiskId");
                }
                if (string.IsNullOrWhiteSpace(HostId))
                {
                    throw new Common.ActionParameterException("Parameter: HostId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return valid;
        }

        /// <summary>
        /// Executes the current instance.
        /// </summary>
        public override DiskAssignInstallResult Execute()
        {
            DiskAssignInstallResult result = base.Execute() ?? new DiskAssignInstallResult();

            try
            {
                var proxy = ServiceProxy.Connect(ComputerName, Credential);
                // The single disk is wrapped in a one-element array, and startingLun is passed as
                // null, so this action supplies no starting LUN.
                proxy.StorageProxy.ServeVirtualDisksToHost(HostId, new string[] { DiskId }, addRedundancy: true, startingLun: null);
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            // Reached only when connecting and serving both returned without throwing.
            result.State = ResultState.Completed;
            return result;
        }
        #endregion
    }
}
