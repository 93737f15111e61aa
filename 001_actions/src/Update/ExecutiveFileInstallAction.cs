/*
 * Adds the rule that File must be a relative path. The file is resolved against the install path
 * reported by a Validation.ExecutivePrerequisite run on the same computer with the same
 * credentials. For a remote computer, the combined path is turned into a UNC path through the
 * drive's administrative share. An empty install path raises DirectoryNotFoundException.
 */
using System;
using System.IO;
using EvveVex.SmartDeployment.Actions.Validation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Update
{
    public abstract class ExecutiveFileInstallAction<T>
        : FileInstallAction<T> where T : IRemoteActionResult
    {
        public override bool ValidateParameters()
        {
            bool result = base.ValidateParameters();
            try
            {
                if (Path.IsPathRooted(this.File))
                {

                    throw new ActionParameterException("Parameter: FilePath");
                }
            }
            catch (Exception ex)
            {
                Common.Logging.DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }

        public string GetFullFilePath()
        {
            if (Path.IsPathRooted(this.File))
            {
                throw new InvalidOperationException();
            }
            ExecutiveResult info = new Validation.ExecutivePrerequisite
            {
                ComputerName = this.ComputerName,
                Credential = this.Credential,
                Version = new Version(),
                BuildNumber = new Version()
            }.Execute();
            if (String.IsNullOrWhiteSpace(info.InstallPath))
            {
                throw new DirectoryNotFoundException();
            }
            String output = Path.Combine(
                    info.InstallPath,
                    this.File);
            if (!this.IsLocal())
            {
                // Example: host srv1 and C:\App\x.dll give \\srv1\C$\App\x.dll. Every colon in the
                // path is replaced, not only the one after the drive letter.
                output = $@"\\{this.ComputerName}\{output.Replace(':', '$')}";
            }
            return output;
        }
    }
}
