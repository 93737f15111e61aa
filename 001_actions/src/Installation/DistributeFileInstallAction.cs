using System;
using System.IO;
using EvveVex.Integrations.Common.Core;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    /// <summary>
    /// Distributes a file to the specified locations of hosts within a deployment scenario
    /// </summary>
    public class DistributeFileInstallAction : RemoteAction<DistributeFileResult>
    {
        /// <summary>
        /// Gets and sets the file-system path of the file to distribute
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets and sets the file-system path of the destination file
        /// </summary>
        public string DestinationPath { get; set; }

        /// <summary>
        /// Gets and sets whether to skip file copy if a file with the same name already exists
        /// False by default.
        /// </summary>
        public bool SkipIfExists { get; set; }

        /// <summary>
        /// Passed to File.Copy as its overwrite flag. When false, an existing destination that is
        /// not skipped makes the copy throw IOException.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Specifies whether the install action parameters are valid.
        /// </summary>
        /// <returns >True if the action parameters are valid, false otherwise.</returns>
        public override bool ValidateParameters()
        {
            // The checks below only throw and never clear this flag, so the value returned is
            // always the base result.
            bool isValid = base.ValidateParameters();

            try
            {
                // Check if source and destination are not null
                if (!File.Exists(SourcePath))
                {
                    // File.Exists is false for a null or empty path, so this also rejects a
                    // missing SourcePath. The file must exist on the machine running the action.
                    throw new ActionParameterException("Parameter: SourcePath");
                }

                if (string.IsNullOrWhiteSpace(DestinationPath))
                {
                    throw new ActionParameterException("Parameter: DestinationPath");
                }
            }
            catch (ActionParameterException ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return isValid;
        }

        /// <summary>
        ///  Executes the action.
        /// </summary>
        /// <returns name="result">Result of the action execution.</returns>
        public override DistributeFileResult Execute()
        {
            // The base may return null; a fresh result lets State be set below.
            DistributeFileResult result = base.Execute() ?? new DistributeFileResult();

            try
            {
                // The file work runs inside the impersonation action, so it uses Credential when
                // one is set.
                var runner = new ImpersonateRunInstallAction
                {
                    Delegate = new System.Action(() =>
                    {
                        // The destination is mapped through ToAdminShare for ComputerName. Its
                        // LocalPath is used for every file operation below.
                        var dstUri = new Uri(DestinationPath).ToAdminShare(ComputerName);
                        var fileDir = Path.GetDirectoryName(dstUri.LocalPath);
                        var dirCreated = false;
                        // GetDirectoryName returns null for a root path, and
                        // Directory.Exists(null) is false. The null test is what keeps
                        // CreateDirectory from getting null.
                        if (!Directory.Exists(fileDir) && fileDir != null)
                        {
                            Directory.CreateDirectory(fileDir);
                            dirCreated = true; // new folder created, this knowledge will be used later on error
                        }

                        // Returning here still lets Execute report Success for a skipped copy.
                        if (File.Exists(dstUri.LocalPath) && SkipIfExists)
                        {
                            DeploymentLog.Write("File " + dstUri.LocalPath + " already exists, copying skipped.");
                            return; // skip copy
                        }

                        try
                        {
                            File.Copy(SourcePath, dstUri.LocalPath, Overwrite);
                        }
                        catch
                        {
                            try
                            {
                                // Only the innermost directory is removed, and only if this call
                                // created it. A failed delete is swallowed so the copy error is
                                // the one rethrown.
                                if (dirCreated) Directory.Delete(fileDir); // remove new folder if it was created
                            }
                            catch
                            {
                                // ignore
                            }
                            throw;
                        }
                    }),
                    Credential = Credential
                };

                // Errors from the delegate reach the catch below, so they are logged here as well
                // as by the runner.
                runner.Execute();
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
