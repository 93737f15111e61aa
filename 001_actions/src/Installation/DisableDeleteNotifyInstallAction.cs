namespace EvveVex.SmartDeployment.Actions.Installation
{
    using System;

    using EvveVex.SmartDeployment.Actions.Properties;
    using EvveVex.SmartDeployment.Common.Entity;
    using EvveVex.SmartDeployment.Common.Logging;

    /// <summary>
    /// Disable delete notify script executor result.
    /// </summary>
    public class DisableDeleteNotifyInstallResult : RemoteActionResult { }

    /// <summary>
    /// Installation task to disable delete notify (UNMAP) command.
    /// </summary>
    public class DisableDeleteNotifyInstallAction : RemoteAction<DisableDeleteNotifyInstallResult>
    {
        #region Properties

        /// <summary>
        /// Gets or sets whether to disable delete notify.
        /// </summary>
        public bool Disable { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Executes the current instance, setting the delete notify behavior with fsutil.
        /// </summary>
        public override DisableDeleteNotifyInstallResult Execute()
        {
            DisableDeleteNotifyInstallResult result = base.Execute() ?? new DisableDeleteNotifyInstallResult();
            try
            {
                // When Disable is true the command writes 1, and when false it writes 0. The same
                // action can therefore turn delete notifications off or back on.
                var fsUtilSetOperation = new ProcessInstallAction()
                {
                    ComputerName = ComputerName,
                    Credential = Credential,

                    CommandLine = string.Format("fsutil behavior set disabledeletenotify {0}", Disable ? 1 : 0)
                };
                // A child process that does not complete is turned into an exception that names
                // ProcessInstallAction. This keeps the failure from being reported as success.
                if (fsUtilSetOperation.Execute().State != ResultState.Completed)
                {
                    throw new InternalActionException(string.Format(Resources.InternalActionException, fsUtilSetOperation.GetType().Name));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            // Completed is set only when the fsutil run succeeded, because every failure path
            // above throws.
            result.State = ResultState.Completed;
            return result;
        }
        #endregion
    }
}
