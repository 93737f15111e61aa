using System;
using System.IO;
using System.Net;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Installation
{
    public class InstallMsiPackageInstallResult : RemoteActionResult
    {
    }

    /// <summary>
    /// Defines an action to install a MSI package.
    /// </summary>
    public class InstallMsiPackageInstallAction : RemoteAction<InstallMsiPackageInstallResult>
    {
        /// <summary>
        /// Gets or sets the file path of a Windows Installer (MSI) package .
        /// </summary>
        public string MsiPackage { get; set; }
        /// <summary>
        /// Gets or sets the installation options.
        /// </summary>
        public string Options { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to install for all users.
        /// </summary>
        public bool AllUsers { get; set; }
        /// <summary>
        /// When implemented in a derived class, test the supplied parameters to determine whether they are valid and are within range.D
        /// </summary>
        /// <returns>
        /// true if all parameters are considered valid; otherwise, false.
        /// </returns>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (!File.Exists(MsiPackage))
                {
                    throw new ActionParameterException("Parameter: MsiPackage");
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
        /// When overridden by a derived class, represents the entry method for performing the operation.
        /// </summary>
        /// <returns>
        /// The overridden <see cref="ExecResult{T}"/> method may return an instance of the<see cref="ExecResult{T}" />, or <B>null</B> if no result is available.
        /// </returns>
        public override InstallMsiPackageInstallResult Execute()
        {
            var result = base.Execute() ?? new InstallMsiPackageInstallResult();

            try
            {
                var distributedFileInfo = Distribute();
                try
                {
                    Install(distributedFileInfo);
                }
                finally
                {
                    try
                    {
                        Cleanup(distributedFileInfo);
                    }
                    catch (Exception ex)
                    {
                        DeploymentLog.Write(ex);
                    }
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

        private FileInfo Distribute()
        {
            var proxy = ManagementProxy.Connect(ComputerName, Credential);
            var fileInfo = new FileInfo($"{((IHostService) proxy).SystemDrive[0]}:\\{Guid.NewGuid()}\\{Path.GetFileName(MsiPackage)}");
            var remoteFileInfo = new FileInfo($"\\\\{ComputerName}\\{fileInfo.FullName.Replace(':', '$')}");
            Exec(() =>
            {
                remoteFileInfo.Directory.Create();
                try
                {
                    remoteFileInfo.Directory.Attributes |= FileAttributes.Hidden;
                    File.Copy(MsiPackage, remoteFileInfo.FullName, true);
                }
                catch
                {
                    try
                    {
                        remoteFileInfo.Directory.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        DeploymentLog.Write(ex);
                    }

                    throw;
                }
            }, Credential);
            return fileInfo;
        }

        private void Cleanup(FileInfo fileInfo)
        {
            var remoteFileInfo = new FileInfo($"\\\\{ComputerName}\\{fileInfo.FullName.Replace(':', '$')}");
            Exec(() => { remoteFileInfo.Directory.Delete(true); }, Credential);
        }

        private void Install(FileInfo fileInfo)
        {
            var proxy = ManagementProxy.Connect(ComputerName, Credential);
            ((IProductService)proxy).InstallMsiPackage(fileInfo.FullName, Options, AllUsers);
        }

        private static void Exec(System.Action action, NetworkCredential credential)
        {
            new ImpersonateRunInstallAction {Delegate = action, Credential = credential}.Execute();
        }
    }
}
