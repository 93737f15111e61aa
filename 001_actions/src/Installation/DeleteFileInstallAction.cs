using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.IO;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    ///     Represents the result of a <see cref="DeleteFileInstallAction" /> execution.
    /// </summary>
    public class DeleteFileResult : RemoteActionResult
    {
    }

    /// <summary>
    ///     Represents an action that deletes the specified file.
    /// </summary>
    public class DeleteFileInstallAction : RemoteAction<DistributeFileResult>
    {
        #region Properties
        /// <summary>
        ///     Gets or sets a fully qualified file path.
        /// </summary>
        /// <value>
        ///     A fully qualified file path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets delete directory if empty after removing file.
        /// </summary>
        /// <value>
        ///     An deletion option.
        /// </value>
        public bool DeleteDirectoryIfEmpty { get; set; }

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
                if (string.IsNullOrWhiteSpace(this.Path))
                {
                    throw new ActionParameterException($"Parameter: {nameof(this.Path)}");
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
        public override DistributeFileResult Execute()
        {
            var result = base.Execute() ?? new DistributeFileResult();
            try
            {
                System.Action action = () =>
                {
                    var uri = new Uri(this.Path).ToAdminShare(this.ComputerName);

                    if (File.Exists(uri.LocalPath))
                    {
                        File.Delete(uri.LocalPath);
                    }

                    //Remove directory when it is empty.
                    try
                    {
                        string dir = System.IO.Path.GetDirectoryName(uri.LocalPath);
                        if (dir != null && !Directory.EnumerateFileSystemEntries(dir).Any())
                        {
                            Directory.Delete(dir);
                        }
                    }
                    catch
                    {
                    }
                };

                var run = new ImpersonateRunInstallAction
                {
                    Delegate = action,
                    Credential = this.Credential
                };
                run.Execute();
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
