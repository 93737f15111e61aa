using System;

using EvveVex.Executive;
using EvveVex.Executive.Scsi;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// This interface has no members. It exists so that the generic constraint on
    /// DiskAssignLoopInstallAction can require this result type.
    /// </summary>
    public interface IDiskAssignLoopInstallResult : IExecutiveActionResult
    {

    }

    /// <summary>
    /// Executive disk assignment result.
    /// </summary>
    public class DiskAssignLoopInstallResult : ExecutiveActionResult, IDiskAssignLoopInstallResult
    {
    }

    /// <summary>
    /// Task for executive disk assignment.
    /// </summary>
    public interface IDiskAssignLoopInstallAction<T> : IExecutiveAction<T> where T : IDiskAssignLoopInstallResult
    {
        #region Properties

        /// <summary>
        /// Gets or sets the disk id.
        /// </summary>
        string DiskId { get; set; }

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        string ServerName { get; set; }
        #endregion
    }

    /// <summary>
    /// Task for executive disk assignment.
    /// </summary>
    public abstract class DiskAssignLoopInstallAction<T> : ExecutiveAction<T>, IDiskAssignLoopInstallAction<T> where T : IDiskAssignLoopInstallResult
    {

        #region Properties

        /// <summary>
        /// Gets or sets the disk id.
        /// </summary>
        public string DiskId { get; set; }

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        public string ServerName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the current instance.
        /// </summary>
        public override bool ValidateParameters()
        {
            var valid = base.ValidateParameters();
            try
            {
                // DiskId must not be null or whitespace. ServerName is not checked here.
                if (string.IsNullOrWhiteSpace(DiskId))
                {
                    throw new Common.ActionParameterException("Parameter: DiskId");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            // Returns the base verdict unchanged. A missing DiskId throws instead of returning
            // false.
            return valid;
        }
        #endregion
    }

    /// <summary>
    /// Adds no members. It gives the iSCSI variant a distinct result type.
    /// </summary>
    public class DiskiSCSIAssignLoopInstallResult : DiskAssignLoopInstallResult
    {
    }
}
